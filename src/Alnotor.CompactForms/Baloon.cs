/*
 * Logs the text, then shows it as a toast on the form owner or the active context. Durations over
 * 2000 ms use the long toast length and others the short one.
 */
using Android.Content;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>Short pop-up messages (toasts).</summary>
    public static class Baloon
    {
        public static void ShowErrorAnyway(string text, int durationMs)
        {
            Log.Write("Baloon: " + text, Log.LogType.Info);
            FormStack.InvokeIfNeeded(() =>
            {
                Context context = FormStack.OwnerForm ?? Common.ActiveContext;
                if (context != null)
                    Toast.MakeText(context, text, durationMs > 2000 ? ToastLength.Long : ToastLength.Short).Show();
            }, false);
        }
    }
}
