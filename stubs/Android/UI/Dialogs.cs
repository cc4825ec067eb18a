// Stand-in for Android.App.Dialog/AlertDialog, AndroidX.AppCompat.App.AlertDialog and the Android.Content dialog interfaces: dialogs show on the console screen.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface : Java.Lang.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : Java.Lang.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }
}

namespace Android.App
{
    // what an alert dialog shows: title, message, custom view and up to three buttons (0 positive, 1 negative, 2 neutral = which -1, -2, -3)
    internal class AlertSpec
    {
        public string Title;
        public string Message;
        public View View;
        public bool Cancelable = true;
        public readonly string[] ButtonText = new string[3];
        public readonly EventHandler<DialogClickEventArgs>[] ButtonHandler = new EventHandler<DialogClickEventArgs>[3];

        public void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            ButtonText[-which - 1] = text;
            ButtonHandler[-which - 1] = handler;
        }

        public static EventHandler<DialogClickEventArgs> Wrap(IDialogInterfaceOnClickListener l) =>
            l == null ? null : (EventHandler<DialogClickEventArgs>)((s, e) => l.OnClick((IDialogInterface)s, e.Which));

        public AlertSpec Copy() => (AlertSpec)MemberwiseClone();
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool created;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        internal AlertSpec Alert { get; set; }
        internal string Title { get; private set; }
        internal View Content { get; private set; }
        internal bool Cancelable { get; private set; } = true;

        public Context Context { get; }
        public bool IsShowing { get; private set; }

        // the activity whose screen shows the dialog
        public Activity OwnerActivity => Context as Activity ?? Android.Host.HostEnvironment.TopActivity;

        public event EventHandler DismissEvent;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            var owner = OwnerActivity ?? throw new InvalidOperationException("Unable to add window -- token null is not valid; is your activity running?");
            IsShowing = true;
            owner.AddDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            OwnerActivity?.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel() => Dismiss();

        public virtual void OnBackPressed()
        {
            if (Cancelable)
                Cancel();
        }

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetTitle(string title)
        {
            Title = title;
            if (Alert != null)
                Alert.Title = title;
        }

        public void SetContentView(View view) => Content = view;

        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(Context).Inflate(layoutResID, null);

        // the console screen's click on a button: its handler runs, then the dialog goes
        internal void PerformClick(int which)
        {
            Alert.ButtonHandler[-which - 1]?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context, AlertSpec spec) : base(context)
        {
            Alert = spec;
            SetCancelable(spec.Cancelable);
        }

        public void SetMessage(string message) => Alert.Message = message;

        public void SetView(View view) => Alert.View = view;

        public class Builder : Java.Lang.Object
        {
            readonly AlertSpec spec = new AlertSpec();

            public Builder(Context context)
            {
                Context = context;
            }

            public Context Context { get; }

            public Builder SetTitle(string title) { spec.Title = title; return this; }
            public Builder SetTitle(int titleId) { spec.Title = Context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { spec.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { spec.Cancelable = cancelable; return this; }
            public Builder SetView(View view) { spec.View = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.SetButton(-1, text, handler); return this; }
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, AlertSpec.Wrap(listener));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.SetButton(-2, text, handler); return this; }
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, AlertSpec.Wrap(listener));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.SetButton(-3, text, handler); return this; }
            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, AlertSpec.Wrap(listener));
            public AlertDialog Create() => new AlertDialog(Context, spec.Copy());

            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AlertDialog : Android.App.Dialog
    {
        internal AlertDialog(Context context, Android.App.AlertSpec spec) : base(context)
        {
            Alert = spec;
            SetCancelable(spec.Cancelable);
        }

        public void SetMessage(string message) => Alert.Message = message;

        public void SetView(View view) => Alert.View = view;

        public class Builder : Java.Lang.Object
        {
            readonly Android.App.AlertSpec spec = new Android.App.AlertSpec();

            public Builder(Context context)
            {
                Context = context;
            }

            public Context Context { get; }

            public Builder SetTitle(string title) { spec.Title = title; return this; }
            public Builder SetTitle(int titleId) { spec.Title = Context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { spec.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { spec.Cancelable = cancelable; return this; }
            public Builder SetView(View view) { spec.View = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.SetButton(-1, text, handler); return this; }
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, Android.App.AlertSpec.Wrap(listener));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.SetButton(-2, text, handler); return this; }
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, Android.App.AlertSpec.Wrap(listener));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.SetButton(-3, text, handler); return this; }
            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, Android.App.AlertSpec.Wrap(listener));
            public AlertDialog Create() => new AlertDialog(Context, spec.Copy());

            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }
}
