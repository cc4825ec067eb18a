using Android.Views;

namespace Alnotor.CompactForms
{
    /// <summary>Markup rendering state of the forms (the CSS folder of the opened database).</summary>
    public static class TextMarkup
    {
        public static bool HasMarkuper => FormStack.OwnerForm != null;

        public static string CssStyleFolderDB { get; set; }

        public static void OnGlobalTouchEvent(MotionEvent e)
        {
        }
    }
}
