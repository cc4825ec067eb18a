using Android.App;
using Android.Views;

namespace Alnotor.CompactForms
{
    public static class SystemUIHelper
    {
        /// <summary>Full-screen mode: hides the status and navigation bars (and the action bar when asked).</summary>
        public static void HideSystemUI(Activity activity, bool actionBar)
        {
            if (activity?.Window == null)
                return;
            activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
            if (actionBar)
                (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar?.Hide();
        }
    }
}
