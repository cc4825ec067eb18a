/*
 * Button sets a message box can offer; YesNoAlways adds an Always answer, matching
 * DialogResult.Always.
 */
namespace Alnotor.CompactForms
{
    public enum MessageBoxButtons
    {
        OK,
        OKCancel,
        YesNo,
        YesNoAlways
    }
}
