/*
 * Device variant that reports no hardware scanner. Its static helpers lazily create one shared
 * camera device and toggle its preview on and off.
 */
namespace Alnotor.Warehouse.Compact
{
    // A plain Android device: no hardware scanner, barcodes come from the camera or a keyboard-wedge scanner.
    public class AndroidMobileComputer : MobileComputer
    {
        public override bool IsHardwareScanner => false;

        public static MobileComputer CreateAndroidMobile()
        {
            return new AndroidMobileComputer();
        }

        public static void InitGlobalCameraScanner()
        {
            // Creates the device only when none exists; later calls reuse it.
            if (Camera.Device.Current == null)
                Camera.Device.Current = new Camera.Device();
        }

        public static void GlobalCameraClick()
        {
            InitGlobalCameraScanner();
            var camera = Camera.Device.Current;
            // Toggles: a showing preview is hidden and the camera turned off; otherwise the camera
            // is turned on and the preview shown.
            if (camera.IsShowing)
            {
                camera.HideCameraPreviewUI();
                camera.TurnOff();
            }
            else
            {
                camera.TurnOn();
                camera.ShowCameraPreviewUI(true);
            }
        }
    }
}
