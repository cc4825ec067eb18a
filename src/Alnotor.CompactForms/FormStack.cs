/*
 * Keeps the open forms in a list whose last entry is on screen, and does every view change on the
 * Android main thread. Show and Close change the list at once under a lock. The display step is
 * posted through InvokeIfNeeded without waiting, so callers on any thread return right away.
 * Display swaps the shown form's Content into the owner's form container. It also sets the toolbar
 * title and action-bar visibility, and shows or hides the floating scan button. Opened and Closed
 * fire on the UI thread after the swap. ShowAndWait builds a blocking call out of Show and Closed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>Stack of forms shown one at a time in the owner's form area, on the UI thread.</summary>
    public static class FormStack
    {
        /// <summary>
        /// Locked on every access, since forms are shown and closed from worker threads as well as
        /// the UI thread.
        /// </summary>
        private static readonly List<Form> _forms = new List<Form>();
        /// <summary>
        /// The form whose Content is currently attached, which can briefly differ from Current
        /// while a display step is still queued.
        /// </summary>
        private static Form _displayed;
        private static Handler _handler;

        public static event EventHandler Opened;
        public static event EventHandler Closed;

        public static FormSession Session { get; } = new FormSession();

        public static MainActivity OwnerForm { get; set; }

        public static Form Current
        {
            get
            {
                lock (_forms)
                    return _forms.Count > 0 ? _forms[_forms.Count - 1] : null;
            }
        }

        public static int StackCount
        {
            get
            {
                lock (_forms)
                    return _forms.Count;
            }
        }

        public static bool IsUIThread => Looper.MyLooper() == Looper.MainLooper;

        public static void InvokeIfNeeded(ThreadStart action, bool wait = true)
        {
            if (action == null)
                return;
            // On the UI thread the action runs inline, whatever wait says, and any exception it
            // throws reaches the caller unchanged.
            if (IsUIThread)
            {
                action();
                return;
            }
            if (_handler == null)
                _handler = new Handler(Looper.MainLooper);
            // A fire-and-forget post: Run logs any exception instead of letting it reach the main
            // looper.
            if (!wait)
            {
                _handler.Post(() => Run(action));
                return;
            }
            // The caller blocks until the UI thread has run the action. The exception is kept so
            // it can be rethrown on the calling thread.
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                _handler.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            // The UI-thread exception comes back wrapped, with the original as InnerException.
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
        }

        public static void Invoke(ThreadStart action, bool wait = true)
        {
            InvokeIfNeeded(action, wait);
        }

        private static void Run(ThreadStart action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Write("FormStack: error on the UI thread", ex, Log.LogType.Error);
            }
        }

        public static Form Show(Type formType)
        {
            // The form type needs a public parameterless constructor and must derive from Form, or
            // this throws.
            var form = (Form)Activator.CreateInstance(formType);
            lock (_forms)
                _forms.Add(form);
            Log.Write("FormStack: show " + formType.Name, Log.LogType.Info);
            InvokeIfNeeded(() =>
            {
                // If another Show ran before this post executed, only the newest top form is
                // displayed. This one waits its turn until the forms above it close.
                if (Current != form)
                    return;
                Display(form);
                Opened?.Invoke(form, EventArgs.Empty);
            }, false);
            return form;
        }

        /// <summary>Shows the form and blocks (off the UI thread) until it is closed.</summary>
        public static Form ShowAndWait(Type formType)
        {
            Form form = null;
            using (var closed = new ManualResetEventSlim())
            {
                // Subscribed before Show so a close that happens quickly is still seen. Sender
                // matching ignores closes of other forms.
                EventHandler handler = (sender, e) =>
                {
                    if (sender == form)
                        closed.Set();
                };
                Closed += handler;
                try
                {
                    form = Show(formType);
                    closed.Wait();
                }
                finally
                {
                    Closed -= handler;
                }
            }
            return form;
        }

        internal static void Close(Form form)
        {
            bool wasTop;
            lock (_forms)
            {
                // Closing a form that is not on the stack, including a second Close, does nothing
                // and raises no event.
                if (!_forms.Contains(form))
                    return;
                // Recorded before removal. With [A, B, C], closing C makes B current and
                // redisplays it, while closing B leaves C on screen.
                wasTop = _forms[_forms.Count - 1] == form;
                _forms.Remove(form);
            }
            Log.Write("FormStack: close " + form.GetType().Name, Log.LogType.Info);
            InvokeIfNeeded(() =>
            {
                // A form closed below the top is not shown and leaves the screen untouched.
                // Closing the last form displays null, which clears the form area.
                if (wasTop || _displayed == form)
                    Display(Current);
                Closed?.Invoke(form, EventArgs.Empty);
            }, false);
        }

        public static void ClearFormStack()
        {
            // Forms cleared this way get no Closed event, so a ShowAndWait caller waiting on one
            // of them stays blocked.
            lock (_forms)
                _forms.Clear();
            InvokeIfNeeded(() => Display(null), false);
        }

        private static void Display(Form form)
        {
            ViewGroup container = OwnerForm?.FormContainer;
            // The previous form's view is detached from whatever parent holds it, so the same
            // Content can be added again later without a parent conflict.
            if (_displayed != null && _displayed.Content.Parent is ViewGroup parent)
                parent.RemoveView(_displayed.Content);
            _displayed = form;
            if (form == null)
                return;
            // Load comes before the view is attached, so OnLoad can fill Content before it
            // appears.
            form.Load();
            if (container != null)
            {
                container.AddView(form.Content, new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            }
            else
            {
                OwnerForm?.SetContentView(form.Content);
            }
            // a brand name stays the title; each form shows the action bar as configured
            if (!Rebranding.HasBrandNameApplied && form.Text != null)
                OwnerForm?.ActionBarManager?.SetTitle(form.Text);
            OwnerForm?.ActionBarManager?.SetActionBarVisibility(OwnerForm.ActionBarShowDefault);
            // without a hardware scanner the floating button scans with the camera
            if (OwnerForm?.IsHardScannerPresent == true)
                OwnerForm.HideFloatingButton();
            else
                OwnerForm?.ShowFloatingButton();
        }

        public static void UpdateDisplayMetricsParams()
        {
        }

        public static void DefferedInvalidateAllViews(int times, int intervalMs)
        {
            var handler = _handler ?? (_handler = new Handler(Looper.MainLooper));
            // With times=3 and intervalMs=200, invalidation runs at 200, 400 and 600 ms. It
            // targets whichever form is displayed at each moment. A times of 0 or less posts
            // nothing.
            for (int i = 1; i <= times; i++)
                handler.PostDelayed(() => _displayed?.Content.Invalidate(), (long)i * intervalMs);
        }
    }
}
