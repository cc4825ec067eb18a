// Stand-in for Android.Views of Mono.Android: View, ViewGroup, LayoutInflater, Window, display; views are plain objects.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, FillHorizontal = 7, CenterVertical = 16, Center = 17,
        Top = 48, Bottom = 80, FillVertical = 112, Fill = 119, Start = 8388611, End = 8388613
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public const int NoId = -1;
        static WeakReference<View> focused;
        IOnClickListener clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public virtual int Id { get; set; } = NoId;
        public virtual ViewStates Visibility { get; set; }
        public string ContentDescription { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public Drawable Background { get; set; }
        public Animation Animation { get; private set; }

        public event EventHandler Click;

        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent is View p)
                    v = p;
                return v;
            }
        }

        public bool HasOnClickListeners => Click != null || clickListener != null;

        public void SetOnClickListener(IOnClickListener l)
        {
            clickListener = l;
            Clickable = true;
        }

        public virtual bool PerformClick()
        {
            if (!HasOnClickListeners)
                return false;
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public virtual View FindViewById(int id) => id == Id && id != NoId ? this : null;

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        internal static View Find(View v, Predicate<View> match)
        {
            if (match(v))
                return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                {
                    var r = Find(g.GetChildAt(i), match);
                    if (r != null)
                        return r;
                }
            return null;
        }

        public bool IsFocused => focused != null && focused.TryGetTarget(out var f) && f == this;

        public bool RequestFocus()
        {
            focused = new WeakReference<View>(this);
            return true;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackgroundResource(int resId)
        {
            Background = new BitmapDrawable(Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888));
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetFitsSystemWindows(bool fit)
        {
        }

        public void StartAnimation(Animation animation)
        {
            Animation = animation;
        }

        public void Invalidate()
        {
        }

        public bool Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        IViewParent IViewParent.Parent => Parent;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            AddView(child, -1, child.LayoutParameters);
        }

        public void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null)
                child.LayoutParameters = @params;
            else if (child.LayoutParameters == null)
                child.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
                c.Parent = null;
            children.Clear();
        }

        public override View FindViewById(int id) => id == NoId ? null : Find(this, v => v.Id == id);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5,
        AdjustUnspecified = 0, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128, Fullscreen = 1024, ShowWhenLocked = 524288, TurnScreenOn = 2097152, DismissKeyguard = 4194304,
        TranslucentStatus = 67108864, DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public class Window : Java.Lang.Object
    {
        readonly Android.App.Activity activity;
        View decor;

        internal Window(Android.App.Activity activity)
        {
            this.activity = activity;
        }

        internal WindowManagerFlags Flags { get; private set; }
        public View DecorView => decor ?? (decor = new Android.Widget.FrameLayout(activity));

        public void SetSoftInputMode(SoftInput mode)
        {
        }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void SetStatusBarColor(Color color)
        {
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(Android.Content.Res.Resources.System.DisplayMetrics);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Android.Content.Res.LayoutLoader.Inflate(Context, resource, root, attachToRoot);
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; }
    }
}
