/*
 * Base activity for the app's activity. It holds the form area and chrome fields that the subclass
 * fills, routes permission requests to per-request callbacks, and turns key input into scans or
 * form escapes. Key events pass from DispatchKeyEvent to RemapKey to keyEventInternal, which
 * buffers printable characters until Enter so typed characters arrive as one scan. A permission
 * request stores its callbacks under a fresh request code, which OnRequestPermissionsResult looks
 * up and removes. Device, scanner and chrome behavior come from abstract members that the app's
 * activity supplies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alnotor.CompactForms.ActionBar;
using Alnotor.CompactForms.CrashDetect;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Google.Android.Material.Navigation;

namespace Alnotor.CompactForms
{
    /// <summary>Base activity of the app: form area, permissions, key handling; the app's activity fills in the device and chrome parts.</summary>
    public abstract class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Static, so codes keep counting up across activity instances; the first request gets 100.
        /// </summary>
        private static int _nextRequestCode = 100;
        /// <summary>
        /// Callbacks waiting for a permission answer, keyed by request code; an entry is removed
        /// when its answer arrives.
        /// </summary>
        private readonly Dictionary<int, (Action Granted, Action Denied)> _pendingPermissions = new Dictionary<int, (Action, Action)>();
        /// <summary>
        /// Printable characters typed since the last Enter, Escape or Back key-down.
        /// </summary>
        private readonly StringBuilder _keyBuffer = new StringBuilder();
        /// <summary>
        /// Whether the last Enter key-down delivered a scan; the matching key-up returns the same
        /// value, so both halves are either consumed or passed on.
        /// </summary>
        private bool _enterHandled;

        protected ActionBarManager _actionBarManager;
        protected BottomBar bottomBar;
        protected bool showQuickActionsMenu;
        protected RelativeLayout _layoutMain;
        protected RelativeLayout _layout;
        protected NavigationView _navigationView;
        protected NavigationMenuManager _navigationMenuManager;
        protected Label _mainMenuTitle;
        protected Label _mainMenuSubtitle;
        protected View contentLayout;
        protected IMenu menu;

        protected int _resBatteryRunOut, _resCell, _resError, _resIncoming, _resBarcode, _resRfid, _resMessage;
        protected int _resScan, _resCheckList, _resCamera, _resBtnDefault, _resBtnFocused, _resBtnPressed;
        protected int DemoTextShape;

        public static bool IntentShutdown { get; set; } = true;

        public ActionBarManager ActionBarManager => _actionBarManager;

        /// <summary>
        /// A diagonal of 7 inches or more counts as a tablet; the 5-inch fallback of GetScreenSize
        /// counts as a phone.
        /// </summary>
        public bool IsTablet => GetScreenSize() >= 7.0;

        internal ViewGroup FormContainer => _layout;

        #region Members the app's activity provides

        public abstract bool HasCamera { get; }
        public abstract void GlobalCameraClick();
        public abstract void InitGlobalCameraScannerIfNeed();
        public abstract bool IsHardScannerPresent { get; }
        public abstract void TurnOnScanner();
        public abstract void TurnOffScanner();
        public abstract bool IsTurnedOnScanner { get; }
        public abstract bool IsBluetoothScannerEnabled { get; }
        public abstract ScreenOrientation ScreenOrientationDefault { get; }
        public abstract void UpdateScreenOrientation();
        public abstract void UpdateLeftMenuConfig();
        public abstract bool LeftMenuLandscapeShowDefault { get; }
        public abstract bool? ActionBarHidingConfigured { get; }
        public abstract bool ActionBarShowDefault { get; }
        public abstract bool ActionBarHidingHardwareForced { get; }
        public abstract bool? BottomBarHidingConfigured { get; }
        public abstract ViewStates BottomBarVisibility { get; }
        public abstract string CurrentAppId { get; }
        public abstract void ShowFloatingButton();
        public abstract void HideFloatingButton();
        public abstract Drawable FloatingButtonDrawable { get; set; }
        protected abstract void RaiseFloatingButtonClickEvent();
        /// <summary>
        /// OnBackPressed calls this first; true means Back was taken here and goes no further.
        /// </summary>
        public abstract bool RaiseFloatingButtonClickIfScannerActive();
        public abstract void RestartApplication(int errorCode = 0, bool crash = false);
        public abstract void FinishApplication(int errorCode = 0);
        public abstract bool IsDebugging { get; }
        public abstract Alnotor.Barcoding.Hardware.IBarcodeSender BarcodeSender { get; }
        public abstract (string PluginName, string FileName) GetMobileComputerPluginInfoIfAvailable();
        public abstract object CreateDefaultMobileComputer();
        public abstract void ProcessLogin();
        /// <summary>
        /// CrashDetector calls this before it collects logcat.log for sending.
        /// </summary>
        public abstract void DumpLogcat();

        #endregion

        /// <summary>
        /// Restores the list, normal, bigger and large fonts of the current style to their
        /// defaults; nothing happens when no style is set.
        /// </summary>
        public virtual void ResetFonts(bool defaults = false)
        {
            FormStyle style = FormStyle.CurrentStyle;
            if (style == null)
                return;
            style.ListFont = style.DefaultListFont;
            style.NormalFont = style.DefaultNormalFont;
            style.BiggerFont = style.DefaultBiggerFont;
            style.LargeFont = style.DefaultLargeFont;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Set on every resume, so dialogs and toasts without an owner attach to the activity
            // in front.
            Common.ActiveContext = this;
            // Rewrites the running marker once the app context exists. Until OnApplicationClosing
            // deletes it, a killed process leaves the marker for the next start to find.
            if (Common.Context != null)
                CrashDetector.OnApplicationRunning(this);
        }

        #region Permissions

        public bool CheckHavePermission(string permission)
        {
            // WRITE_EXTERNAL_STORAGE can no longer be granted on Android 13+: files are reachable without it
            if (permission == Android.Manifest.Permission.WriteExternalStorage && Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                return true;
            return ContextCompat.CheckSelfPermission(this, permission) == Permission.Granted;
        }

        /// <summary>Requests the permissions; deniedCallback (slot 2) runs when they are granted, denyForeverCallback (slot 3) when not.</summary>
        public void CheckAndRequestPermissions(string[] permissions, Action deniedCallback, Action denyForeverCallback, bool flag)
        {
            // Only missing permissions are requested. If all are already held, the slot-2 callback
            // runs at once on the calling thread and no request is made.
            var missing = new List<string>();
            foreach (string permission in permissions)
            {
                if (!CheckHavePermission(permission))
                    missing.Add(permission);
            }
            if (missing.Count == 0)
            {
                deniedCallback?.Invoke();
                return;
            }
            int requestCode;
            // The callbacks are stored before the request is posted, so the answer can find them.
            lock (_pendingPermissions)
            {
                requestCode = _nextRequestCode++;
                _pendingPermissions[requestCode] = (deniedCallback, denyForeverCallback);
            }
            Log.Write("Requesting permissions: " + string.Join(", ", missing), Log.LogType.Info);
            // RequestPermissions runs on the UI thread; the answer comes back through
            // OnRequestPermissionsResult with this code.
            RunOnUiThread(() => RequestPermissions(missing.ToArray(), requestCode));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            (Action Granted, Action Denied) callbacks;
            lock (_pendingPermissions)
            {
                // Codes not issued here, or already answered, go to the base class only.
                if (!_pendingPermissions.TryGetValue(requestCode, out callbacks))
                    return;
                _pendingPermissions.Remove(requestCode);
            }
            // Granted only if there is at least one result and every result is Granted; an empty
            // array counts as denied. Example: {Granted, Denied} runs the Denied callback.
            bool granted = grantResults != null && grantResults.Length > 0;
            if (grantResults != null)
            {
                foreach (Permission result in grantResults)
                {
                    if (result != Permission.Granted)
                        granted = false;
                }
            }
            Log.Write("Permissions " + string.Join(", ", permissions ?? new string[0]) + (granted ? " granted" : " denied"), Log.LogType.Info);
            if (granted)
                callbacks.Granted?.Invoke();
            else
                callbacks.Denied?.Invoke();
        }

        /// <summary>
        /// Shows a non-cancelable dialog with one OK button on the owner's UI thread; onOk runs
        /// only when OK is clicked.
        /// </summary>
        public static void ShowMessagePermission(Activity owner, string message, Action onOk)
        {
            owner.RunOnUiThread(() =>
            {
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(owner);
                builder.SetTitle(LR.Get("Permission required"));
                builder.SetMessage(message);
                builder.SetCancelable(false);
                builder.SetPositiveButton(LR.Get("OK"), (s, e) => onOk?.Invoke());
                builder.Create().Show();
            });
        }

        public void LaunchApp(Intent intent)
        {
            try
            {
                // A failed start, such as no activity matching the intent, is logged instead of
                // thrown.
                StartActivity(intent);
            }
            catch (Exception e)
            {
                Log.Write("LaunchApp", e, Log.LogType.Error);
            }
        }

        #endregion

        #region Keys

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // The remapped event drives the form logic, while base dispatch still gets the
            // original event when the forms do not consume it.
            if (keyEventInternal(RemapKey(e)))
                return true;
            return base.DispatchKeyEvent(e);
        }

        public override void OnBackPressed()
        {
            // A Back that is not taken here goes to the current form's OnEscape; with no form, it
            // gets the default behavior, which finishes the activity.
            if (RaiseFloatingButtonClickIfScannerActive())
                return;
            Form form = FormStack.Current;
            if (form != null)
                form.OnEscape();
            else
                base.OnBackPressed();
        }

        /// <summary>True when the key event was cancelled (such events go through the keyboard strategy).</summary>
        protected bool NeedIgnoreCancelledKey(KeyEvent e)
        {
            return e.IsCanceled;
        }

        /// <summary>Maps the device's Enter/Escape keys (FormOptions) to Keycode.Enter/Keycode.Escape.</summary>
        protected KeyEvent RemapKey(KeyEvent e)
        {
            // Only a configured key that differs from the standard one is rewritten: its down and
            // up events become Enter or Escape events with the same times, action and repeat
            // count.
            if (e.KeyCode == FormOptions.EnterKey && e.KeyCode != Keycode.Enter)
                return new KeyEvent(e.DownTime, e.EventTime, e.Action, Keycode.Enter, e.RepeatCount);
            if (e.KeyCode == FormOptions.EscapeKey && e.KeyCode != Keycode.Escape)
                return new KeyEvent(e.DownTime, e.EventTime, e.Action, Keycode.Escape, e.RepeatCount);
            return e;
        }

        /// <summary>Collects printable keys; Enter hands the collected text over as a scan, Escape/Back go to the current form.</summary>
        protected bool keyEventInternal(KeyEvent e)
        {
            // Example: key-downs for 1, 2, 3 fill the buffer; Enter down hands "123" over as a
            // scan and clears the buffer, and Enter up returns true as well. An Enter with an
            // empty buffer returns false, so the focused view handles it.
            if (e.KeyCode == Keycode.Enter)
            {
                if (e.Action != KeyEventActions.Down)
                    return _enterHandled;
                string data = _keyBuffer.ToString();
                _keyBuffer.Clear();
                _enterHandled = data.Length > 0;
                if (!_enterHandled)
                    return false;
                // With a current device, the scan goes through the device; otherwise it goes
                // straight to the current form.
                var device = Alnotor.Warehouse.Compact.CommonDevice.Current;
                if (device != null)
                    device.RaiseScan(data);
                else
                    FormStack.InvokeIfNeeded(() => FormStack.Current?.OnBarcodeScan(data), false);
                return true;
            }
            // Escape and Back are consumed, down and up, whenever a form is open; only the down
            // acts, and it first clears any half-typed input.
            if (e.KeyCode == Keycode.Escape || e.KeyCode == Keycode.Back)
            {
                Form form = FormStack.Current;
                if (form == null)
                    return false;
                if (e.Action == KeyEventActions.Down)
                {
                    _keyBuffer.Clear();
                    if (e.KeyCode == Keycode.Back)
                        OnBackPressed();
                    else
                        form.OnEscape();
                }
                return true;
            }
            // Tab and keys without a character fall through to normal dispatch. Every other
            // key-down adds its character and is consumed, so it never reaches the focused view.
            if (e.Action == KeyEventActions.Down && e.UnicodeChar != 0 && e.KeyCode != Keycode.Tab)
            {
                _keyBuffer.Append((char)e.UnicodeChar);
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Screen diagonal in inches, from the pixel size divided by the dpi on each axis. Example:
        /// 1080×1920 at 480 dpi gives 2.25 and 4.0, so √(5.0625+16) ≈ 4.59. Missing metrics or a
        /// zero dpi give 5.0.
        /// </summary>
        public double GetScreenSize()
        {
            var metrics = Resources.DisplayMetrics;
            if (metrics == null || metrics.Xdpi <= 0 || metrics.Ydpi <= 0)
                return 5.0;
            double width = metrics.WidthPixels / metrics.Xdpi;
            double height = metrics.HeightPixels / metrics.Ydpi;
            return Math.Sqrt(width * width + height * height);
        }
    }
}
