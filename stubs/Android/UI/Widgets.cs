// Stand-in for Android.Widget, Android.Text input types and Android.Views.InputMethods of Mono.Android: widgets as plain objects, toasts go to the console screen.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, TextVariationPassword = 128 }
}

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum ToastLength { Short = 0, Long = 1 }

    public enum LayoutRules { Above = 2, AlignParentLeft = 9, AlignParentRight = 11, AlignParentBottom = 12 }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get => text; set => text = value ?? ""; }
        public string Hint { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public float TextSize { get; private set; } = 14;
        public Typeface Typeface { get; private set; }

        /// <summary>
        /// The unit is ignored and the size stored as given, while Android converts it to pixels,
        /// so TextSize here can differ from Android's value.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;

        /// <summary>
        /// The style is ignored, while Android applies it to the typeface.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetSingleLine()
        {
        }

        public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs { ActionId = actionCode });

        public class EditorActionEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public ImeAction ActionId { get; internal set; }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Does nothing and keeps no image, unlike Android.
        /// </summary>
        public void SetImageBitmap(Bitmap bm)
        {
        }

        public void SetImageResource(int resId)
        {
        }

        public void SetImageDrawable(Drawable drawable)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, float weight = 0) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb, int subject = -1)
            {
            }
        }
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Host.Screen.AddToast(text);
    }
}
