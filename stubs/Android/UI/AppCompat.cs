// Stand-in for AndroidX AppCompat (Toolbar, ActionBar, ActionBarDrawerToggle), AndroidX DrawerLayout and Material (MaterialToolbar, NavigationView).
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }
        public IMenu Menu { get; } = new Android.Views.Menu();
        public Drawable Logo { get; set; }
    }
}

namespace Google.Android.Material.AppBar
{
    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        readonly AndroidX.AppCompat.Widget.Toolbar toolbar;

        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
            if (toolbar.Context is global::Android.App.Activity activity)
                new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() =>
                {
                    if (activity.OnCreateOptionsMenu(toolbar.Menu))
                        activity.OnPrepareOptionsMenu(toolbar.Menu);
                });
        }

        public bool IsShowing => toolbar.Visibility == ViewStates.Visible;

        public void Show() => toolbar.Visibility = ViewStates.Visible;

        public void Hide() => toolbar.Visibility = ViewStates.Gone;
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// Every member of this toggle is empty in this stub, so unlike AndroidX no navigation icon
        /// is put on the toolbar and nothing opens or closes the drawer.
        /// </summary>
        public ActionBarDrawerToggle(global::Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
        }

        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        public interface IDrawerListener
        {
        }

        /// <summary>
        /// The listener is ignored in this stub, so drawer open and close callbacks never come,
        /// unlike AndroidX.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener)
        {
        }

        public void RemoveDrawerListener(IDrawerListener listener)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, int gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public int Gravity { get; }
        }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : ViewGroup
    {
        public NavigationView(Context context) : base(context)
        {
        }

        public ColorStateList ItemTextColor { get; set; }
        public ColorStateList ItemIconTintList { get; set; }

        public View InflateHeaderView(int res)
        {
            var v = LayoutInflater.From(Context).Inflate(res, this, false);
            AddView(v);
            return v;
        }

        public View GetHeaderView(int index) => GetChildAt(index);
    }
}
