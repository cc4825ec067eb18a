/*
 * Show puts the message in a static slot and asks FormStack to show the form by type. The
 * constructor copies the message from that slot, and the lock serializes concurrent Show calls.
 */
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>Shows an error message until closed.</summary>
    public class ShowErrorForm : Form
    {
        private static readonly object _lock = new object();
        private static string _pendingMessage;
        private readonly string _message;

        public ShowErrorForm()
        {
            _message = _pendingMessage;
        }

        public static void Show(string message)
        {
            lock (_lock)
            {
                _pendingMessage = message;
                FormStack.Show(typeof(ShowErrorForm));
            }
        }

        protected override void OnLoad()
        {
            Text = LR.Get("Error");
            // Shows an empty label when no message was pending.
            AddLabel(_message ?? "");
            AddButton(LR.Get("Close"), Close);
        }

        public override void OnEscape()
        {
            Close();
        }
    }
}
