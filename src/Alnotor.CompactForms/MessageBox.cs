/*
 * Builds AlertDialogs for messages and questions and reports the clicked button as a DialogResult.
 * Every public overload ends in the private Show. It logs the text, picks the context (owner, then
 * OwnerForm, then ActiveContext), strips HTML through PlainText, and adds one, two or three
 * buttons according to MessageBoxButtons. The dialogs cannot be cancelled, so they close only
 * through a button and its callback. ShowOK is the variant that returns only after the click.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Alnotor.CompactForms
{
    /// <summary>Message dialogs; shown on the UI thread, the callback runs after a button is clicked.</summary>
    public static class MessageBox
    {
        public static void Show(string text)
        {
            Show(null, text, null, MessageBoxButtons.OK, null, null);
        }

        public static void Show(string text, string caption)
        {
            Show(null, text, caption, MessageBoxButtons.OK, null, null);
        }

        /// <summary>Returns once OK is clicked; on the UI thread the looper runs on meanwhile.</summary>
        public static void ShowOK(string text, string caption)
        {
            // On the UI thread, waiting on the event would stall the looper that must draw the
            // dialog and deliver the click, so there the method runs a nested Looper.Loop instead.
            bool modal = FormStack.IsUIThread;
            using (var closed = new ManualResetEventSlim(false))
            {
                // on the activity in front (the Splash until the first form)
                Show(Common.ActiveContext, text, caption, MessageBoxButtons.OK, null, r =>
                {
                    closed.Set();
                    if (modal)
                        new Handler(Looper.MainLooper).Post(() => throw new Java.Lang.RuntimeException("OK"));
                });
                if (!modal)
                {
                    // Off the UI thread, the caller simply blocks until the click sets the event.
                    closed.Wait();
                    return;
                }
                try
                {
                    Looper.Loop();
                }
                catch (Java.Lang.RuntimeException)
                {
                }
            }
        }

        public static void Show(Context owner, string text, string caption)
        {
            Show(owner, text, caption, MessageBoxButtons.OK, null, null);
        }

        public static void Show(Activity owner, string text, string caption, MessageBoxButtons buttons, Action<bool> onResult)
        {
            // Maps Yes, OK and Always to true, and No and Cancel to false.
            Show(owner, text, caption, buttons, null,
                r => onResult?.Invoke(r == DialogResult.Yes || r == DialogResult.OK || r == DialogResult.Always));
        }

        public static void Show(Activity owner, string text, string caption, MessageBoxButtons buttons, Action<DialogResult> onResult)
        {
            Show(owner, text, caption, buttons, null, onResult);
        }

        public static void Show(string text, string caption, MessageBoxButtons buttons, string[] buttonTexts, Action<DialogResult> onResult)
        {
            Show(null, text, caption, buttons, buttonTexts, onResult);
        }

        private static void Show(Context owner, string text, string caption, MessageBoxButtons buttons, string[] buttonTexts, Action<DialogResult> onResult)
        {
            Log.Write("MessageBox: " + caption + ": " + text, Log.LogType.Info);
            FormStack.InvokeIfNeeded(() =>
            {
                Context context = owner ?? FormStack.OwnerForm ?? Common.ActiveContext;
                var builder = new AlertDialog.Builder(context);
                if (!string.IsNullOrEmpty(caption))
                    builder.SetTitle(caption);
                builder.SetMessage(PlainText(text));
                builder.SetCancelable(false);
                // Custom texts are taken by index: 0 for positive, 1 for negative, 2 for neutral.
                // A missing or empty entry falls back to the localized default; for example,
                // {"Send", ""} gives Send and No for YesNo.
                string ButtonText(int index, string defaultText) =>
                    buttonTexts != null && buttonTexts.Length > index && !string.IsNullOrEmpty(buttonTexts[index]) ? buttonTexts[index] : defaultText;
                switch (buttons)
                {
                    case MessageBoxButtons.YesNo:
                        builder.SetPositiveButton(ButtonText(0, LR.Get("Yes")), (s, e) => onResult?.Invoke(DialogResult.Yes));
                        builder.SetNegativeButton(ButtonText(1, LR.Get("No")), (s, e) => onResult?.Invoke(DialogResult.No));
                        break;
                    case MessageBoxButtons.YesNoAlways:
                        builder.SetPositiveButton(ButtonText(0, LR.Get("Yes")), (s, e) => onResult?.Invoke(DialogResult.Yes));
                        builder.SetNegativeButton(ButtonText(1, LR.Get("No")), (s, e) => onResult?.Invoke(DialogResult.No));
                        builder.SetNeutralButton(ButtonText(2, LR.Get("Always")), (s, e) => onResult?.Invoke(DialogResult.Always));
                        break;
                    case MessageBoxButtons.OKCancel:
                        builder.SetPositiveButton(ButtonText(0, LR.Get("OK")), (s, e) => onResult?.Invoke(DialogResult.OK));
                        builder.SetNegativeButton(ButtonText(1, LR.Get("Cancel")), (s, e) => onResult?.Invoke(DialogResult.Cancel));
                        break;
                    // Any other MessageBoxButtons value gets a single OK button.
                    default:
                        builder.SetPositiveButton(ButtonText(0, LR.Get("OK")), (s, e) => onResult?.Invoke(DialogResult.OK));
                        break;
                }
                builder.Create().Show();
            }, false);
        }

        /// <summary>Texts may hold HTML links: shows "link text (address)".</summary>
        internal static string PlainText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;
            // Example: 'See <a href="x">docs</a>' becomes 'See docs (x)'; case is ignored, and a
            // backslash before = is also accepted.
            text = Regex.Replace(text, "<a\\s+href\\s*\\\\?=\\s*\"([^\"]*)\"\\s*>(.*?)</a>", "$2 ($1)", RegexOptions.IgnoreCase);
            // Every remaining tag is then dropped and CRLF becomes LF; null or empty input returns
            // empty without parsing.
            return Regex.Replace(text, "<[^>]+>", string.Empty).Replace("\r\n", "\n");
        }
    }
}
