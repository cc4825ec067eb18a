// Stand-in for Android.Views (View, ViewGroup, LayoutInflater, Window, display, menus) and Android.Views.Animations of Mono.Android: views are plain objects, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Java.Lang;

namespace Android.Views.Animations
{
    public enum RepeatMode { Reverse = 2 }

    public class LinearInterpolator : Java.Lang.Object
    {
    }

    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public Java.Lang.Object Interpolator { get; set; }
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum GravityFlags { Start = 8388611 }

    [Flags]
    public enum SoftInput { StateAlwaysHidden = 3, AdjustResize = 16, AdjustPan = 32 }

    public enum WindowManagerFlags { Fullscreen = 1024 }

    public enum ShowAsAction { Always = 2 }

    public class View : Java.Lang.Object
    {
        static View focused;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public string ContentDescription { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public View RootView => Parent?.RootView ?? this;
        public bool HasOnClickListeners => Click != null;
        public bool IsFocused => focused == this;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual View FindViewById(int id) => id == Id && id != -1 ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public bool RequestFocus()
        {
            // Focus is one static field shared by every view, and this call always takes it and
            // returns true, while Android returns false for a view that cannot take focus and
            // tracks focus per window.
            focused = this;
            return true;
        }

        public void SetFitsSystemWindows(bool fit)
        {
        }

        /// <summary>
        /// Does nothing, unlike Android, which runs the animation on the view.
        /// </summary>
        public void StartAnimation(Animations.Animation animation)
        {
        }

        public void Invalidate()
        {
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children.ElementAtOrDefault(index);

        public void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public void AddView(View child, int index, LayoutParams @params)
        {
            // Android throws Java.Lang.IllegalStateException in this case, while this stub throws
            // InvalidOperationException.
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            children.ForEach(c => c.Parent = null);
            children.Clear();
        }

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        public void SetSoftInputMode(SoftInput mode)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => this;

        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(Content.Res.Resources.System.DisplayMetrics);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Builds a new inflater on each call, while Android hands back the inflater service of the
        /// context.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Content.Res.LayoutLoader.Inflate(context, resource, root, attachToRoot);
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);
    }

    public interface IMenuItem
    {
        int GroupId { get; }
        int ItemId { get; }
        int Order { get; }
        ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        bool IsVisible { get; }
        bool HasSubMenu { get; }
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetVisible(bool visible);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public int Size() => Items.Count;

        public IMenuItem GetItem(int index) => Items[index];

        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title)
        {
            var item = new MenuItem { GroupId = groupId, ItemId = itemId, Order = order, Title = title?.ToString() };
            Items.Insert(Items.FindLastIndex(i => i.Order <= order) + 1, item);
            return item;
        }
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Title;
        public int GroupId { get; set; }
        public int ItemId { get; set; }
        public int Order { get; set; }
        public ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
        public Drawable Icon { get; private set; }
        public bool IsVisible { get; private set; } = true;
        /// <summary>
        /// Always false because this stub has no submenus, while Android reports true once a
        /// submenu is attached.
        /// </summary>
        public bool HasSubMenu => false;
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
        }
    }
}
