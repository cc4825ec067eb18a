using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Java.Lang;
using System;

namespace MobileSMARTS
{
    /// <summary>
    /// Ресивер включения/отключения экрана.
    /// </summary>
    public class ScreenLockReceiver : BroadcastReceiver
    {
        /// <summary>
        /// было ли экран заблокирован.
        /// </summary>
        public static bool ScreenLockedReceived { get; set; } = false;

        /// <summary>
        /// Событие: экран заблокирован.
        /// </summary>
        public event EventHandler ScreenLocked;

        /// <summary>
        /// Устройство проснулось или заснуло.
        /// </summary>
        /// <param name="context">контекст запуска.</param>
        /// <param name="intent">Параметры события.</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Actions other than screen off and screen on leave the flag unchanged.
            if (intent.Action == Intent.ActionScreenOff)
            {
                ScreenLockedReceived = true;
                Alnotor.Log.Write("Screen Off!", Alnotor.Log.LogType.info);
                return;
            }

            if (intent.Action == Intent.ActionScreenOn)
            {
                ScreenLockedReceived = false;
                Alnotor.Log.Write("Screen On!", Alnotor.Log.LogType.info);
            } 
            
        }
    }

    /// <summary>
    /// Ресивер USB.
    /// </summary>
    public class UsbBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// время последней проверки обновления (чтоб не грузило).
        /// </summary>
        private static DateTime LastUsbCheck;

        /// <summary>
        /// USB подключено и надо проверить новую версию еще раз.
        /// </summary>
        /// <param name="context">контекст.</param>
        /// <param name="intent">Доп. параметры.</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Any failure, such as missing extras, ends up in the empty catch. The connection flag
            // may then stay unchanged, and nothing is logged.
            try
            {
                Alnotor.Common.IsUsbConnected = intent.Extras.GetBoolean("connected");

                if (Alnotor.Common.IsUsbConnected)
                {
                    var nowTime = DateTime.Now;

                    // LastUsbCheck starts at DateTime.MinValue, so the first connection always
                    // notifies. After that, notifications are at least 30 seconds apart. For
                    // example, a connect at 10:00:00 notifies, one at 10:00:20 is skipped, and one
                    // at 10:00:31 notifies.
                    if (nowTime - LastUsbCheck > usbCheckTimeDiff)
                    {
                        // The time is stored before notifying, so a throw from NotifyDirChanged
                        // still suppresses retries for 30 seconds.
                        LastUsbCheck = nowTime;
                        Alnotor.LaunchDirectoryHelper.NotifyDirChanged(Alnotor.Warehouse.PathConfiguration.MainPath);
                    }
                }

                Alnotor.Log.Write("usbConnected " + Alnotor.Common.IsUsbConnected.ToString(), Alnotor.Log.LogType.info);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Время отсроки. (чтоб не грузило).
        /// </summary>
        private static TimeSpan usbCheckTimeDiff = TimeSpan.FromSeconds(30);
    }
}
