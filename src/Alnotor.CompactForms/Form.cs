/*
 * Base for the screens that FormStack shows one at a time. Each form owns a vertical LinearLayout,
 * Content, built on first access with the owner activity as its context. FormStack adds that
 * layout to the form area and calls Load. Load runs OnLoad just once per form instance, on its
 * first display. Subclasses add widgets through AddButton and AddLabel, which apply the current
 * style's normal font.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>Base of every form: a vertical view with a title, shown by FormStack.</summary>
    public class Form
    {
        private LinearLayout _content;
        private string _text;

        public Form()
        {
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Only the form on top of the stack updates the toolbar title, and not while a
                // brand name is applied. Other forms keep the text until FormStack displays them.
                if (FormStack.Current == this && !Rebranding.HasBrandNameApplied)
                    FormStack.InvokeIfNeeded(() => FormStack.OwnerForm?.ActionBarManager?.SetTitle(_text), false);
            }
        }

        protected Context Context => FormStack.OwnerForm;

        public LinearLayout Content
        {
            get
            {
                // Created lazily with FormStack.OwnerForm as context, so the owner activity has to
                // be set before Content is first used.
                if (_content == null)
                {
                    _content = new LinearLayout(FormStack.OwnerForm);
                    _content.Orientation = Orientation.Vertical;
                    _content.ContentDescription = GetType().Name;
                }
                return _content;
            }
        }

        internal bool Loaded { get; set; }

        internal void Load()
        {
            // Redisplaying a form after the form above it closes does not run OnLoad again.
            if (Loaded)
                return;
            Loaded = true;
            OnLoad();
        }

        protected virtual void OnLoad()
        {
        }

        public virtual void OnBarcodeScan(string barcode)
        {
        }

        public virtual void OnEscape()
        {
        }

        public void Close()
        {
            FormStack.Close(this);
        }

        protected Button AddButton(string text, Action onClick)
        {
            var button = new Button(Context);
            button.Text = text;
            SetFont(button);
            if (onClick != null)
                button.Click += (s, e) => onClick();
            Content.AddView(button);
            return button;
        }

        protected TextView AddLabel(string text)
        {
            var label = new TextView(Context);
            TextBlock.SetText(label, text);
            SetFont(label);
            Content.AddView(label);
            return label;
        }

        /// <summary>Size and style of the current style's normal font.</summary>
        protected static void SetFont(TextView view)
        {
            var font = FormStyle.CurrentStyle?.NormalFont;
            // With no current style or no normal font, the view keeps its platform default font.
            if (font == null)
                return;
            view.SetTextSize(font.Unit, font.Size);
            view.SetTypeface(Typeface.Create(font.Family, font.Style), font.Style);
        }
    }
}
