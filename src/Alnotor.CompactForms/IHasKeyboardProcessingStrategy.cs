using System.Collections.Generic;
using Android.Views;

namespace Alnotor.CompactForms
{
    /// <summary>Turns one incoming key event into the events the forms should process.</summary>
    public interface IHasKeyboardProcessingStrategy
    {
        IEnumerable<KeyEvent> GetActualEvents(KeyEvent e);
    }
}
