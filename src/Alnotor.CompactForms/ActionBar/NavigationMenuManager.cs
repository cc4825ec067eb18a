using Android.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;

namespace Alnotor.CompactForms.ActionBar
{
    /// <summary>The side menu: its NavigationView and, in portrait, the drawer that holds it.</summary>
    public class NavigationMenuManager
    {
        public NavigationMenuManager(Activity activity, NavigationView navigationView, int menuId)
        {
            NavigationView = navigationView;
            MenuId = menuId;
        }

        public NavigationView NavigationView { get; }

        public int MenuId { get; }

        public DrawerLayout Drawer { get; set; }
    }
}
