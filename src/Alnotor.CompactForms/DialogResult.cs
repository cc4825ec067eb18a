/*
 * Outcome of a dialog, with None and Always besides the usual answers.
 */
namespace Alnotor.CompactForms
{
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
        Always
    }
}
