/*
 * Small state objects carry a form, a saved bundle and granted/denied callbacks through the form's
 * CheckAndRequestPermissions calls. PermissionRequest and PermissionStarter fill in default
 * callbacks only when none are set, then hand their rights array to the owning form. In
 * PhoneStateRequestContext, both the granted and the denied continuation register the device id
 * and resume startup through StartAfterRequestPermissions with the stored bundle, so either
 * outcome takes the same path. PhoneStateFlow starts the logger and asks for phone-state
 * permission when granted. When denied, it checks write-storage access, and FinishFlow then either
 * retries phone-state or ends the application after a one-second delay.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using static Android.Manifest.Permission;

namespace Alnotor.Warehouse.Compact
{
    public partial class BaseForm : CompactForms.MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        private sealed partial class PhoneStateRequestContext
        {
            internal async void StartOperationAsync()
            {
                MainApp.RegisterDeviceId();

                await Owner.StartAfterRequestPermissions(bundle);
            }

            internal async void StartSecondOperationAsync()
            {
                MainApp.RegisterDeviceId();

                await Owner.StartAfterRequestPermissions(bundle);
            }
        }

        private sealed partial class PhoneStateRequestContext
        {
            /// <summary>
            /// Owner and bundle must be set before a request runs, because both continuations read
            /// them without null checks.
            /// </summary>
            internal BaseForm Owner;
            internal Android.OS.Bundle bundle;
            internal Action ContinueAction { get; set; }
            internal Action FailureAction { get; set; }
        }

        private sealed class PermissionRequest
        {
            public string[] rights;
            public PhoneStateRequestContext Flow;

            internal void Request()
            {
                BaseForm owner = Flow.Owner;

                // Defaults are assigned only when unset, so a caller-supplied continuation is kept
                // and a repeated Request reuses the same delegates.
                if (Flow.ContinueAction == null)
                    Flow.ContinueAction = Flow.StartOperationAsync;

                if (Flow.FailureAction == null)
                    Flow.FailureAction = Flow.StartSecondOperationAsync;

                owner.CheckAndRequestPermissions(rights, Flow.ContinueAction, Flow.FailureAction, true);
            }
        }

        private sealed class PhoneStateFlow
        {
            public BaseForm Form;
            public Android.OS.Bundle bundle;
            public bool first;
            public Action OnGranted;
            public Action OnDenied;

            /// <summary>
            /// Granted path: the logger is initialized with the form before phone-state permission
            /// is requested.
            /// </summary>
            internal async void RunPhoneStateFlow()
            {
                MainApp.InitLogger(Form);

                await Form.CheckAndRequestPhoneStatePermission(bundle);
            }

            internal void CheckStorageAccess()
            {
                var finish = new FinishFlow();
                finish.Flow = this;
                finish.start = true;

                // Denied path: without write-storage access a toast is shown and finish.start is
                // cleared, so the delayed step ends the app instead of retrying phone-state.
                if (ContextCompat.CheckSelfPermission(Form, WriteExternalStorage) != Permission.Granted)
                {
                    Toast.MakeText(Form, Alnotor.LR.Get("You cannot continue without file access permission!"), ToastLength.Long).Show();
                    finish.start = false;
                }

                // Both outcomes wait 1000 ms on the calling thread's looper, so the toast is
                // already up when the app may finish.
                new Handler().PostDelayed(finish.RunAfterDelay, 1000);
            }
        }

        private sealed class PermissionStarter
        {
            public string[] rights;
            public PhoneStateFlow Flow;

            internal async void RequestPermissionsAsync()
            {
                BaseForm form = Flow.Form;

                if (Flow.OnGranted == null)
                    Flow.OnGranted = Flow.RunPhoneStateFlow;

                if (Flow.OnDenied == null)
                    Flow.OnDenied = Flow.CheckStorageAccess;

                // Passes Flow.first as the final flag, whereas PermissionRequest always passes
                // true.
                form.CheckAndRequestPermissions(rights, Flow.OnGranted, Flow.OnDenied, Flow.first);
            }
        }

        private sealed class FinishFlow
        {
            public bool start;
            public PhoneStateFlow Flow;

            internal async void RunAfterDelay()
            {
                if (start)
                {
                    await Flow.Form.CheckAndRequestPhoneStatePermission(Flow.bundle);
                }
                else
                {
                    // Reached only when write-storage access was missing at the time of the check.
                    Flow.Form.FinishApplication(0);
                }
            }
        }
    }

}
