// Stand-in for the views half of Android.App.Activity (content view, window, dialogs, keys, menu); the lifecycle half is A1's Core file.
using System.Collections.Generic;
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        static readonly IWindowManager windowManager = new WindowManagerImpl();
        readonly List<Dialog> dialogs = new List<Dialog>();
        View contentView;
        Window window;

        public Window Window => window ?? (window = new Window(this));

        public IWindowManager WindowManager => windowManager;

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        internal View ContentView => contentView;

        internal IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                    return dialogs.ToArray();
            }
        }

        internal void AddDialog(Dialog d)
        {
            lock (dialogs)
                if (!dialogs.Contains(d))
                    dialogs.Add(d);
        }

        internal void RemoveDialog(Dialog d)
        {
            lock (dialogs)
                dialogs.Remove(d);
        }

        public virtual void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null));
        }

        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            contentView = view;
            if (view != null)
                decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            SetContentView(view);
            if (view != null && @params != null)
                view.LayoutParameters = @params;
        }

        public View FindViewById(int id) => contentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down)
                return OnKeyDown(e.KeyCode, e);
            if (e.Action == KeyEventActions.Up)
                return OnKeyUp(e.KeyCode, e);
            return false;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back || e.IsCanceled)
                return false;
            OnBackPressed();
            return true;
        }

        public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }
}
