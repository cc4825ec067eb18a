/*
 * Android service that records in a static flag whether it is running, and logs on each start
 * request whether the caller marked the start as following a crash. Start passes that mark as a
 * boolean extra under ExtraRestarted, OnStartCommand reads it, and OnDestroy clears IsRunning.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Alnotor.Warehouse.Compact.Services
{
    /// <summary>
    /// Kiosk watchdog: keeps running beside the app (started when kiosk mode and autorun are on).
    /// </summary>
    [Service]
    public class MSMonitorService : Service
    {
        public const string ExtraRestarted = "RESTART";

        /// <summary>
        /// Set only by OnStartCommand, not by Start, so it stays false if the start request fails
        /// or has not yet been delivered.
        /// </summary>
        public static bool IsRunning { get; private set; }

        public static void Start(Context context, bool isRestartedWithNativeCrash)
        {
            try
            {
                var intent = new Intent(context, typeof(MSMonitorService));
                intent.PutExtra(ExtraRestarted, isRestartedWithNativeCrash);
                context.StartService(intent);
            }
            catch (Exception ex)
            {
                Log.Write("MSMonitorService.Start", ex);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            IsRunning = true;
            // A null intent, as from a sticky restart, or a missing extra counts as a normal
            // start.
            if (intent != null && intent.GetBooleanExtra(ExtraRestarted, false))
                Log.Write("MSMonitorService: the app was restarted after a crash", Log.LogType.SYSTEM);
            else
                Log.Write("MSMonitorService started", Log.LogType.Info);
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            // Cleared before the base teardown, so the flag is false once the service is being
            // destroyed.
            IsRunning = false;
            base.OnDestroy();
        }
    }
}
