/*
 * Static holder of the current MobileComputer that logs the type of each non-null one assigned. It
 * also reads a device id and releases the scanner and the camera.
 */
using System;
using Android.OS;
using Android.Provider;

namespace Alnotor.Warehouse.Compact
{
    public static class CommonDevice
    {
        private static MobileComputer _current;

        public static MobileComputer Current
        {
            get { return _current; }
            set
            {
                _current = value;
                if (value != null)
                    Log.Write("Device: " + value.GetType().Name);
            }
        }

        public static string GetDeviceId()
        {
            string id = null;
            try
            {
                id = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
            }
            catch (Exception e)
            {
                Log.Write("Android ID is not available", e);
            }
            // Falls back to Build.Serial when the Android ID is null, empty or its lookup throws.
            return string.IsNullOrEmpty(id) ? Build.Serial : id;
        }

        // Releases the scanner and the camera; Current stays for ExitLockMode, a second call does nothing.
        public static void DisposeAll()
        {
            Current?.Dispose();

            // The camera is hidden and turned off but stays as Camera.Device.Current, so
            // InitGlobalCameraScanner reuses it instead of creating another.
            var camera = Camera.Device.Current;
            if (camera != null)
            {
                camera.HideCameraPreviewUI();
                camera.TurnOff();
            }
        }
    }
}
