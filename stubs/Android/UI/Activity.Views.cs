// Stand-in for the views half of Android.App.Activity (content view, window, dialogs, keys, menu); the lifecycle half is Core/App.cs.
using System.Collections.Generic;
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        internal readonly List<Dialog> Dialogs = new List<Dialog>();

        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new Display();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        internal View ContentView { get; private set; }

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);

        public void SetContentView(View view) => ContentView = view;

        public T FindViewById<T>(int id) where T : View => (T)ContentView?.FindViewById(id);

        /// <summary>
        /// Unlike Android, no view, window or OnKeyDown/OnKeyUp sees the event here: only an
        /// uncanceled Back release calls OnBackPressed, and only Back reports handled.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up && !e.IsCanceled)
                OnBackPressed();
            return e.KeyCode == Keycode.Back;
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
