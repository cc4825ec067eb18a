using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Alnotor.CompactForms
{
    /// <summary>A wait dialog shown on the calling (looper) thread, e.g. from a UIThread while the main thread is blocked.</summary>
    public class MyCustomProgressDialog
    {
        private AlertDialog _dialog;

        /// <summary>
        /// Shown at once on the calling thread, which needs a looper. It cannot be cancelled, so
        /// only Dismiss closes it.
        /// </summary>
        public static MyCustomProgressDialog ShowDialog(string message, int style)
        {
            var result = new MyCustomProgressDialog();
            var builder = new AlertDialog.Builder(FormStack.OwnerForm ?? Common.ActiveContext);
            builder.SetMessage(message);
            builder.SetCancelable(false);
            result._dialog = builder.Create();
            result._dialog.Show();
            return result;
        }

        public void Dismiss()
        {
            // A second call does nothing.
            _dialog?.Dismiss();
            _dialog = null;
        }
    }
}
