using Android.App;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.AppBar;

namespace Alnotor.CompactForms.ActionBar
{
    /// <summary>The toolbar of the main activity: title, logo, progress animation, visibility, drawer toggle.</summary>
    public class ActionBarManager
    {
        private readonly Activity _activity;
        private MaterialToolbar _toolbar;
        private ActionBarDrawerToggle _drawerToggle;
        private string _title;
        private Drawable _logo;
        private bool _visible = true;

        public ActionBarManager(Activity activity)
        {
            _activity = activity;
        }

        public int SearchSrcText { get; set; }
        public int SearchMagIcon { get; set; }
        public int SearchCloseBtn { get; set; }
        public int IcSearch { get; set; }
        public int OverflowIcon { get; set; }
        public int IcBack { get; set; }
        public int IcMenuSave { get; set; }

        public bool IsInLandscapeMode { get; private set; }

        public ActionBarTheme Theme { get; private set; } = ActionBarTheme.Light;

        public string Title => _title;

        public void StartAnimate()
        {
            Log.Write("ActionBar: animation started", Log.LogType.FullDebug);
        }

        public void StopAnimate()
        {
            Log.Write("ActionBar: animation stopped", Log.LogType.FullDebug);
        }

        public void InitializeActionBarDrawerToggle(DrawerLayout drawer, MaterialToolbar toolbar, bool landscape)
        {
            _toolbar = toolbar;
            IsInLandscapeMode = landscape;
            if (_drawerToggle != null && drawer != null)
                drawer.RemoveDrawerListener(_drawerToggle);
            _drawerToggle = null;
            if (drawer != null && !landscape && toolbar != null)
            {
                _drawerToggle = new ActionBarDrawerToggle(_activity, drawer, toolbar, 0, 0);
                drawer.AddDrawerListener(_drawerToggle);
                _drawerToggle.SyncState();
            }
            Apply();
        }

        public ActionBarDrawerToggle GetActionBarDrawerToggle()
        {
            return _drawerToggle;
        }

        public void SetActionBarVisibility(bool visible)
        {
            _visible = visible;
            FormStack.InvokeIfNeeded(ApplyVisibility, false);
        }

        public void SetTitle(string title)
        {
            _title = title;
            FormStack.InvokeIfNeeded(Apply, false);
        }

        public void RefreshTitle()
        {
            FormStack.InvokeIfNeeded(Apply, false);
        }

        public void SetLogo(Drawable logo)
        {
            _logo = logo;
            FormStack.InvokeIfNeeded(Apply, false);
        }

        public void UpdateTheme(ActionBarTheme theme)
        {
            Theme = theme;
        }

        public void Apply()
        {
            if (_toolbar == null)
                return;
            _toolbar.Title = _title ?? string.Empty;
            if (_logo != null)
                _toolbar.Logo = _logo;
            ApplyVisibility();
        }

        private void ApplyVisibility()
        {
            var bar = (_activity as AppCompatActivity)?.SupportActionBar;
            if (bar == null)
                return;
            if (_visible)
                bar.Show();
            else
                bar.Hide();
        }
    }
}
