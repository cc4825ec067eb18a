using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using Alnotor.CompactForms;
using Alnotor.Infrastructure;
using Alnotor.Warehouse.Compact.Localization;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alnotor.Warehouse.Compact
{
    [Activity(Theme = "@style/AppTheme.NoActionBar", ConfigurationChanges =
          ConfigChanges.ScreenSize |
          ConfigChanges.Orientation)]
    public class Splash : AppCompatActivity
    {
        /// <summary>
        /// Only SetMessage takes this lock; the other static members read _wrf without it.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Weak, so the static holder does not keep a destroyed activity alive. It is null until
        /// the first attach and is reset by Close.
        /// </summary>
        private static WeakReference<Splash> _wrf = null;

        /// <summary>
        /// Assigned in PostInitialize, so it stays null until that runs or if the view is absent.
        /// </summary>
        private TextView infolabel;

        /// <summary>
        /// Test that Activity exist
        /// </summary>
        public static bool IsActive
        {
            get
            {
                // True only when an instance was published and has not been collected.
                if (_wrf == null)
                    return false;
                Splash act = null;
                if (!_wrf.TryGetTarget(out act))
                    return false;
                return act != null;
            }
        }

        /// <summary>
        /// Waiting for instance is created and return it
        /// </summary>
        public static AppCompatActivity WaitForInstance()
        {
            // Has no timeout and returns only once OnAttachedToWindow has published an instance
            // that is still alive, polling every 25 ms.
            while (true)
            {
                if (_wrf != null)
                {
                    Splash act = null;
                    if (_wrf.TryGetTarget(out act))
                        return act;
                }

                System.Threading.Thread.Sleep(25);
            }
        }

        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
        }



        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            SystemUIHelper.HideSystemUI(this, actionBar: true);
            // Publishing here rather than in OnCreate means static callers see the splash only
            // after it has a window.
            _wrf = new WeakReference<Splash>(this);
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            // The base receives null rather than savedInstanceState, so nothing saved earlier is
            // handed to it.
            base.OnCreate(null);

            //try to inherit orientation from previos opened alnotor form
            //(cmomon for activities in alnotor windows stack)
            {
                var owner = FormStack.OwnerForm;
                if (owner != null)
                    RequestedOrientation = owner.RequestedOrientation;

            }

            SetContentView(Resource.Layout.splash_window);

            await PostInitialize();
        }

        public async Task PostInitialize()
        {
            try
            {
                ImageView logoBox = FindViewById<ImageView>(Resource.Id.imageView1);
                if (logoBox != null)
                {
                    Android.Views.Animations.Animation animation = null;
                    var bitmap = (Bitmap)null;

                    // Bitmap loading and animation setup run on a pool thread. Any exception there
                    // is swallowed and leaves nulls that the checks below skip.
                    await Task.Run(() =>
                    {
                        try
                        {
                            bitmap = GetLogoBitmap();
                            animation = GetLogoAnimation();

                        }catch (System.Exception ex) { }

                    });

                    if (bitmap != null)
                    {
                        logoBox.SetImageBitmap(bitmap);
                    }

                    // Localization of the whole root view happens only when the logo view was
                    // found.
                    logoBox.RootView.LocalizeView();

                    if (animation != null)
                    {
                        logoBox.StartAnimation(animation);
                    }

                }

                infolabel = FindViewById<TextView>(Resource.Id.textInfo);

                var labelVersion = FindViewById<TextView>(Resource.Id.label_version);
                if (labelVersion != null)
                    labelVersion.Text = MainApp.ProgramVersion;

                var labelCopy = FindViewById<TextView>(Resource.Id.label_copy);

                if (labelCopy != null)
                    labelCopy.Text =
                            GetString(Resource.String.Splash_Copyright, new Java.Lang.Object[] { DateTime.Now.Year.ToString() });
            }
            catch
            {
                // A failure at any step is only logged; values already set on views stay.
                Alnotor.Log.Write(Alnotor.LR.Get("Splash window error"));
            }
        }

        private Bitmap GetLogoBitmap()
        {
            Bitmap bm = null;

            // Fallback order: the base logo for the app info Id, then the general rebranded logo,
            // then a default chosen from three bundled drawables. HasLogoSplashApplied becomes
            // true only when one of the first two produced a bitmap.
            var appId = MainApp.GetAppInfo();
            if (appId != null)
                bm = Rebranding.GetBaseLogotypeSplash(appId.Id);

            if (bm == null)
                bm = Rebranding.GetLogotypeSplash();

            if (bm == null)
                bm = Rebranding.GetLogotypeSplashDefault(Resources, Resource.Drawable.splash_logo1, Resource.Drawable.splash_logo2, Resource.Drawable.splash_logo3);
            else
                Rebranding.HasLogoSplashApplied = true;

            return bm;
        }

        private Animation GetLogoAnimation()
        {

            // Fades from full to 30% opacity over 1.5 s, then reverses, and repeats indefinitely
            // because RepeatCount is -1.
            var animation1 = new AlphaAnimation(1.0f, 0.3f);
            animation1.Duration = 1500;
            animation1.Interpolator = new LinearInterpolator();
            animation1.RepeatCount = -1;
            animation1.RepeatMode = RepeatMode.Reverse;
            return animation1;
        }

        public static bool SetMessage(string message)
        {
            lock (LockObject)
            {
                // Returns true whenever a live instance exists, even if infolabel is still null
                // and no text changes. The update is posted to the UI thread, so any thread may
                // call this.
                if (_wrf != null)
                {
                    Splash act = null;
                    if (_wrf.TryGetTarget(out act))
                    {
                        if (act != null && act.infolabel != null)
                        {
                            act.RunOnUiThread(() =>
                            {
                                if (act != null && act.infolabel != null)
                                    act.infolabel.Text = message;
                            });
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Left empty so the back button cannot dismiss the splash.
        /// </summary>
        public override void OnBackPressed()
        {
            //do nothing
        }

        protected override void OnResume()
        {
            Alnotor.Common.ActiveContext = this;
            base.OnResume();
        }

        protected override void OnPause()
        {
            // The check keeps a newer activity that has already claimed ActiveContext from being
            // cleared.
            if (this == Alnotor.Common.ActiveContext)
                Alnotor.Common.ActiveContext = null;
            base.OnPause();
        }

        protected override void OnStop()
        {
            if (this == Alnotor.Common.ActiveContext)
                Alnotor.Common.ActiveContext = null;
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            if (this == Alnotor.Common.ActiveContext)
                Alnotor.Common.ActiveContext = null;
            base.OnDestroy();
        }

        int oldFlagsSustemUI = -1;

        public static void Close(bool appCloses = false)
        {
            // The reference is cleared first, so IsActive and SetMessage report no splash at once.
            var sp = _wrf;
            _wrf = null;
            Splash act = null;
            if (sp == null || !sp.TryGetTarget(out act))
                return;
            if (act == null)
                return;

            try
            {
                if (appCloses)
                {
                    // Runs on a pool thread: it blocks for 2 s, then finishes the splash through a
                    // normal Close.
                    void res(object o)
                    {
                        System.Threading.Tasks.Task.Delay(2000).Wait();
                        try
                        {
                            Splash.Close(false);
                        }
                        catch { }
                    }

                    // The reference is restored so the splash stays visible and reachable during
                    // the delay.
                    _wrf = sp;
                    ThreadPool.QueueUserWorkItem((o) => res(o));

                    return;
                }

                // Exceptions from Finish or from queuing the delayed close are ignored.
                act.Finish();

            }
            catch { }

        }

    }
}
