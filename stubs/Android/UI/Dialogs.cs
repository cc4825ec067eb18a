// Stand-in for Android.App.Dialog/AlertDialog, AndroidX.AppCompat.App.AlertDialog and Android.Content.DialogClickEventArgs: dialogs show on the console screen.
using System;
using Android.Content;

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
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        internal static readonly object Lock = new object();
        internal string Title, Message;
        internal bool Cancelable = true;
        internal string[] ButtonText = new string[3];
        internal EventHandler<DialogClickEventArgs>[] ButtonHandler = new EventHandler<DialogClickEventArgs>[3];
        Activity owner;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public void Show()
        {
            // A context that is not an activity falls back to the top activity in this stub,
            // whereas Android throws a BadTokenException for it.
            owner = owner ?? Context as Activity ?? Host.HostEnvironment.TopActivity ?? throw new InvalidOperationException("Unable to add window -- token null is not valid; is your activity running?");
            lock (Lock)
                if (!owner.Dialogs.Contains(this))
                    owner.Dialogs.Add(this);
            PrintOffMain();
        }

        public void Dismiss()
        {
            lock (Lock)
                owner?.Dialogs.Remove(this);
            PrintOffMain();
        }

        // a dialog of another looper thread (e.g. a wait dialog while the main one is busy) is drawn at once
        static void PrintOffMain()
        {
            if (!OS.Looper.MainLooper.IsCurrentThread)
                Host.Screen.PrintIfChanged();
        }

        public void Cancel() => Dismiss();

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetTitle(string title) => Title = title;

        internal void PerformClick(int i)
        {
            ButtonHandler[i]?.Invoke(this, new DialogClickEventArgs(-i - 1));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;

            public Builder(Context context) : this(new AlertDialog(context))
            {
            }

            protected Builder(AlertDialog prototype)
            {
                d = prototype;
            }

            public Context Context => d.Context;

            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { d.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(0, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(1, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(2, text, handler);
            public AlertDialog Create() => (AlertDialog)d.MemberwiseClone();

            Builder SetButton(int i, string text, EventHandler<DialogClickEventArgs> handler)
            {
                d.ButtonText[i] = text;
                d.ButtonHandler[i] = handler;
                return this;
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AlertDialog : Android.App.AlertDialog
    {
        AlertDialog(Context context) : base(context)
        {
        }

        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(new AlertDialog(context))
            {
            }

            public new AlertDialog Create() => (AlertDialog)base.Create();
        }
    }
}
