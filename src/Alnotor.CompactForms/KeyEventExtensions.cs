/*
 * Copy helpers that produce changed key events without altering the original event.
 */
using Android.Views;

namespace Alnotor.CompactForms
{
    public static class KeyEventExtensions
    {
        public static KeyEvent WithKeyAction(this KeyEvent e, KeyEventActions action)
        {
            return KeyEvent.ChangeAction(e, action);
        }

        public static KeyEvent WithEventTime(this KeyEvent e, long eventTime)
        {
            // The repeat count is taken from the source event, so only the event time changes.
            return KeyEvent.ChangeTimeRepeat(e, eventTime, e.RepeatCount);
        }
    }
}
