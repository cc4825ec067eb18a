/*
 * Shows and hides one modal dialog that has a text message and no buttons, and a new dialog
 * replaces any earlier one. Show and Hide each raise a shared generation counter under a lock,
 * then post their dialog work through FormStack.InvokeIfNeeded. A posted Show does nothing if
 * another Show or Hide came after it, so a quick Show followed by Hide leaves no dialog.
 */
using Android.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Alnotor.CompactForms
{
    /// <summary>A modal "please wait" message without buttons.</summary>
    public static class WaitMessage
    {
        private static readonly object _lock = new object();
        private static AlertDialog _dialog;
        private static int _generation;

        public static void Show(string text, Activity owner, bool cancelable, bool showProgress)
        {
            int generation;
            lock (_lock)
                generation = ++_generation;
            FormStack.InvokeIfNeeded(() =>
            {
                lock (_lock)
                {
                    // Example: Show takes generation 1, and Hide raises it to 2 before the posted
                    // work runs, so this Show sees 1 ≠ 2 and returns.
                    if (generation != _generation)
                        return;
                    _dialog?.Dismiss();
                    // Without an owner, the dialog is built on FormStack.OwnerForm.
                    var builder = new AlertDialog.Builder(owner ?? FormStack.OwnerForm);
                    builder.SetMessage(text);
                    builder.SetCancelable(cancelable);
                    _dialog = builder.Create();
                    _dialog.Show();
                }
            }, false);
        }

        public static void Hide(Activity owner)
        {
            lock (_lock)
            {
                // The counter is raised even when no dialog exists yet, which cancels a Show that
                // is still waiting to run.
                _generation++;
                if (_dialog == null)
                    return;
            }
            FormStack.InvokeIfNeeded(() =>
            {
                lock (_lock)
                {
                    _dialog?.Dismiss();
                    _dialog = null;
                }
            }, false);
        }
    }
}
