using Android.Views;

namespace Alnotor.CompactForms
{
    /// <summary>Framework-wide options: the keys that mean Enter/Escape and kiosk mode.</summary>
    public static class FormOptions
    {
        public static Keycode EnterKey { get; set; } = Keycode.Enter;

        public static Keycode EscapeKey { get; set; } = Keycode.Escape;

        public static bool Kiosk { get; set; }

        public static bool KioskModeLockNeeded { get; set; }
    }
}
