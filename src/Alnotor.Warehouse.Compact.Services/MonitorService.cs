/*
 * Keep-alive service: IntentPinger's timer sends MonitorService a start request every Interval,
 * and each request stamps LastPing. Start and Stop share a lock, so at most one timer exists.
 * Start does nothing while a timer runs, and Stop can be called when already stopped.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Alnotor.Warehouse.Compact.Services
{
    /// <summary>
    /// Keep-alive service of the kiosk mode; IntentPinger pings it every minute.
    /// </summary>
    [Service]
    public class MonitorService : Service
    {
        /// <summary>
        /// DateTime.MinValue until the first start command arrives; afterwards it holds local time.
        /// </summary>
        public static DateTime LastPing { get; private set; }

        public static class IntentPinger
        {
            public static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
            private static readonly object _lock = new object();
            private static Timer _timer;

            public static void Start()
            {
                lock (_lock)
                {
                    if (_timer == null)
                        _timer = new Timer(o => Ping(), null, TimeSpan.Zero, Interval);
                }
            }

            public static void Stop()
            {
                lock (_lock)
                {
                    // Logs only when a timer was running, so a second Stop logs nothing.
                    if (_timer != null)
                        Log.Write("IntentPinger stopped", Log.LogType.DEBUG);
                    _timer?.Dispose();
                    _timer = null;
                }
            }

            private static void Ping()
            {
                try
                {
                    var context = Common.Context;
                    // With no context yet the ping is skipped. Errors are logged at debug level
                    // and swallowed, so the timer keeps firing.
                    context?.StartService(new Intent(context, typeof(MonitorService)));
                }
                catch (Exception ex)
                {
                    Log.Write("IntentPinger", ex, Log.LogType.DEBUG);
                }
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Every ping goes through here, because StartService on a running service only
            // delivers another start command.
            LastPing = DateTime.Now;
            Log.Write("MonitorService ping", Log.LogType.DEBUG);
            return StartCommandResult.Sticky;
        }
    }
}
