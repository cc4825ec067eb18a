/*
 * Keeps the verdict of the last connectivity broadcast in a static flag, which is true until a
 * broadcast says otherwise.
 */
using Android.Content;

namespace MobileSMARTS
{
    /// <summary>
    /// Follows network connectivity changes (registered by BaseForm for CONNECTIVITY_ACTION).
    /// </summary>
    public class ConnectivityChangeBroadcastReceiver : BroadcastReceiver
    {
        public static bool IsConnected { get; private set; } = true;

        public override void OnReceive(Context context, Intent intent)
        {
            // A null intent, or one without the no-connectivity extra, counts as connected.
            IsConnected = intent == null || !intent.GetBooleanExtra(Android.Net.ConnectivityManager.ExtraNoConnectivity, false);
            Alnotor.Log.Write("network connected " + IsConnected, Alnotor.Log.LogType.info);
        }
    }
}
