/*
 * Android service with a static IsStarted flag that the first start command sets and OnDestroy
 * clears. Start sends a start request only when a context exists and the flag is clear, and logs
 * failures instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// GPS tracking service, started at start-up when the product configuration asks for it.
    /// </summary>
    [Service]
    public class GeoLocationService : Service
    {
        /// <summary>
        /// Set by OnStartCommand rather than Start. It stays false until Android delivers the start
        /// command, so each Start call made before then sends another request.
        /// </summary>
        public static bool IsStarted { get; private set; }

        public static void Start()
        {
            var context = Common.Context;
            if (context == null || IsStarted)
                return;
            try
            {
                context.StartService(new Intent(context, typeof(GeoLocationService)));
            }
            catch (Exception ex)
            {
                Log.Write("GeoLocationService.Start", ex);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            IsStarted = true;
            Log.Write("GeoLocationService started", Log.LogType.Info);
            // Sticky asks Android to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            IsStarted = false;
            base.OnDestroy();
        }
    }
}
