/*
 * Light or Dark toolbar theme; ActionBarManager starts with Light.
 */
namespace Alnotor.CompactForms.ActionBar
{
    public enum ActionBarTheme
    {
        Light,
        Dark
    }
}
