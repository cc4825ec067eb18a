/*
 * Keeps the toolbar's title, logo and visibility in fields and pushes them onto the toolbar on the
 * UI thread. InitializeActionBarDrawerToggle supplies the toolbar and drawer. Until it runs, Apply
 * does nothing, so titles and logos set earlier are only stored and show up on that first Apply.
 * Setters may be called from any thread, because they hand their work to FormStack.InvokeIfNeeded
 * without waiting. The logo pulse is a chain of delayed posts on a main-looper handler. A
 * generation counter ends the chain, so a later StartAnimate or StopAnimate makes every pending
 * step of an older chain return without drawing.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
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
        private readonly Handler _handler = new Handler(Looper.MainLooper);
        private Drawable _animated;
        private int _animatedAlpha;
        /// <summary>
        /// Generation number of the current pulse: each Start and Stop increments it, and a
        /// scheduled step runs only while its own number still matches.
        /// </summary>
        private int _animation;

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

        /// <summary>The logo pulses on the UI thread until StopAnimate restores it.</summary>
        public void StartAnimate()
        {
            Log.Write("ActionBar: animation started", Log.LogType.FullDebug);
            FormStack.InvokeIfNeeded(() =>
            {
                // A second StartAnimate during a pulse is ignored, and with no logo there is
                // nothing to pulse.
                if (_animated != null || _logo == null)
                    return;
                _animated = _logo;
                _animatedAlpha = _logo.Alpha;
                // The alpha saved in _animatedAlpha is the one StopAnimate puts back.
                Animate(++_animation, 0);
            }, false);
        }

        private void Animate(int animation, int step)
        {
            if (animation != _animation)
                return;
            // The factor runs over a 12-step triangle between 10/10 and 4/10. With alpha 255, step
            // 0 gives 255*10/10=255 and step 6 gives 255*4/10=102. Step 12 is back at 255, so a
            // cycle lasts 1.2 s at 100 ms per step.
            _animated.Alpha = _animatedAlpha * (4 + Math.Abs(step % 12 - 6)) / 10;
            // Each step schedules the next one, so the pulse continues until the generation
            // changes.
            _handler.PostDelayed(() => Animate(animation, step + 1), 100);
        }

        public void StopAnimate()
        {
            Log.Write("ActionBar: animation stopped", Log.LogType.FullDebug);
            FormStack.InvokeIfNeeded(() =>
            {
                // Bumping the generation first makes any already-posted Animate call return
                // without touching the logo.
                _animation++;
                if (_animated != null)
                    _animated.Alpha = _animatedAlpha;
                _animated = null;
            }, false);
        }

        public void InitializeActionBarDrawerToggle(DrawerLayout drawer, MaterialToolbar toolbar, bool landscape)
        {
            _toolbar = toolbar;
            IsInLandscapeMode = landscape;
            // The old toggle is unhooked from the drawer passed in now, so re-initialising with
            // the same drawer does not leave two listeners attached.
            if (_drawerToggle != null && drawer != null)
                drawer.RemoveDrawerListener(_drawerToggle);
            _drawerToggle = null;
            // A hamburger toggle exists only in portrait and with both a drawer and a toolbar.
            // Otherwise GetActionBarDrawerToggle returns null.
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
            // A null title is shown as empty text. A null logo leaves whatever logo the toolbar
            // already has.
            _toolbar.Title = _title ?? string.Empty;
            if (_logo != null)
                _toolbar.Logo = _logo;
            ApplyVisibility();
        }

        private void ApplyVisibility()
        {
            // Visibility goes through the support action bar, not _toolbar. It is skipped when the
            // activity is not an AppCompatActivity or has no support action bar.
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
