// Stand-in for AndroidX AppCompat (Toolbar, ActionBar, ActionBarDrawerToggle), AndroidX DrawerLayout and Material (MaterialToolbar, NavigationView).
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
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
    // the support action bar of an activity is its toolbar
    public class ActionBar : Java.Lang.Object
    {
        // a toolbar set as the action bar gets the activity's options menu on the next turn of the looper
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
            if (toolbar.Context is Android.App.Activity activity)
                toolbar.Post(() =>
                {
                    if (activity.OnCreateOptionsMenu(toolbar.Menu))
                        activity.OnPrepareOptionsMenu(toolbar.Menu);
                });
        }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        public bool IsShowing => Toolbar.Visibility == ViewStates.Visible;

        public void Show() => Toolbar.Visibility = ViewStates.Visible;

        public void Hide() => Toolbar.Visibility = ViewStates.Gone;
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
        }

        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnDrawerOpened(View drawerView)
        {
        }

        public virtual void OnDrawerClosed(View drawerView)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    // children with a start/end layout_gravity are drawers, shown only while open; the others are the main content
    public class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context)
        {
        }

        public interface IDrawerListener
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
        }

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        public void RemoveDrawerListener(IDrawerListener listener) => listeners.Remove(listener);

        internal static bool IsDrawerView(View child) => child.LayoutParameters is LayoutParams lp && (lp.Gravity & 7) != 0;

        View FindDrawer(int gravity)
        {
            for (int i = 0; i < ChildCount; i++)
                if (IsDrawerView(GetChildAt(i)) && (((LayoutParams)GetChildAt(i).LayoutParameters).Gravity & 7) == (gravity & 7))
                    return GetChildAt(i);
            return null;
        }

        public bool IsDrawerOpen(View drawer) => drawer != null && IsDrawerView(drawer) && ((LayoutParams)drawer.LayoutParameters).Open;

        public bool IsDrawerOpen(int gravity) => IsDrawerOpen(FindDrawer(gravity));

        public void OpenDrawer(int gravity) => SetOpen(FindDrawer(gravity), true);

        public void CloseDrawer(int gravity) => SetOpen(FindDrawer(gravity), false);

        void SetOpen(View drawer, bool open)
        {
            if (drawer == null || IsDrawerOpen(drawer) == open)
                return;
            ((LayoutParams)drawer.LayoutParameters).Open = open;
            foreach (var l in listeners.ToArray())
            {
                if (open)
                    l.OnDrawerOpened(drawer);
                else
                    l.OnDrawerClosed(drawer);
            }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height, int gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public int Gravity { get; set; }
            internal bool Open { get; set; }
        }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout
    {
        readonly LinearLayout header;

        public NavigationView(Context context) : base(context)
        {
            header = new LinearLayout(context) { Orientation = global::Android.Widget.Orientation.Vertical };
            AddView(header);
        }

        public ColorStateList ItemTextColor { get; set; }
        public ColorStateList ItemIconTintList { get; set; }

        public View InflateHeaderView(int res)
        {
            var v = LayoutInflater.From(Context).Inflate(res, header, false);
            header.AddView(v);
            return v;
        }

        public View GetHeaderView(int index) => header.GetChildAt(index);
    }
}
