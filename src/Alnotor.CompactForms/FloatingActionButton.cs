/*
 * Two shared round buttons placed over the form area, above an anchor view. NewOp and Default are
 * separate instances, each holding its own view, image and visibility. Show, Hide and
 * SetFloatingButtonDrawable may run before Create: they store their value, and Create applies it
 * to the new button. Later changes are posted to the UI thread. A click first goes to
 * FloatingButtonClick subscribers. With none subscribed, the Default button falls back to the
 * owner activity's camera scan.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>Round button over the form area: NewOp (new operation) and Default (camera scan).</summary>
    public class FloatingActionButton
    {
        public static FloatingActionButton NewOp { get; } = new FloatingActionButton();

        public static FloatingActionButton Default { get; } = new FloatingActionButton();

        public static string DbDirectory { get; set; }

        private ImageButton _button;
        private Drawable _drawable;
        private bool _visible;

        public event EventHandler FloatingButtonClick;

        public Color CustomBackgroundColor { get; set; }

        public Drawable FloatingButtonDrawable => _drawable;

        public void Create(Activity activity, RelativeLayout parent, int anchorViewId, int resId, int index)
        {
            try
            {
                // If inflating the layout resource fails it is logged, and a plain ImageButton is
                // used instead, so Create still adds a button.
                _button = LayoutInflater.From(activity).Inflate(resId, null) as ImageButton;
            }
            catch (Exception e)
            {
                Log.Write("FloatingActionButton: layout " + resId, e, Log.LogType.Error);
            }
            if (_button == null)
                _button = new ImageButton(activity);
            _button.ContentDescription = index == 0 ? "+" : "Scan";
            // Applies the visibility last chosen through Show or Hide, even if that call came
            // before the button existed.
            _button.Visibility = _visible ? ViewStates.Visible : ViewStates.Gone;
            _button.Click += (s, e) => RaiseFloatingButtonClickEvent();
            if (_drawable != null)
                _button.SetImageDrawable(_drawable);
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.Above, anchorViewId);
            // Index 0 (the "+" button) is placed at the left edge and any other index at the
            // right, both just above the anchor view.
            layoutParams.AddRule(index == 0 ? LayoutRules.AlignParentLeft : LayoutRules.AlignParentRight);
            parent.AddView(_button, layoutParams);
        }

        public void SetFloatingButtonResorceImage(int drawableId)
        {
            // Unlike SetFloatingButtonDrawable, the resource image is not stored, so it affects
            // only a button that already exists. Before Create this does nothing.
            _button?.SetImageResource(drawableId);
        }

        public void SetFloatingButtonDrawable(Drawable drawable)
        {
            _drawable = drawable;
            // The drawable is stored at once, so a later Create uses it. The button itself is
            // updated on the UI thread.
            FormStack.InvokeIfNeeded(() => _button?.SetImageDrawable(drawable), false);
        }

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            _visible = visible;
            FormStack.InvokeIfNeeded(() =>
            {
                if (_button != null)
                    _button.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }, false);
        }

        public void RaiseFloatingButtonClickEvent()
        {
            // Copying the delegate first means an unsubscribe on another thread cannot leave the
            // null check and the call out of step.
            EventHandler handler = FloatingButtonClick;
            if (handler != null)
                handler(this, EventArgs.Empty);
            else if (this == Default)
                FormStack.OwnerForm?.GlobalCameraClick();
        }
    }
}
