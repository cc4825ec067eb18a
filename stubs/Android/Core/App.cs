// Stand-in for Android.App of Mono.Android (activity lifecycle half, Application, Service, alarms, attributes, DevicePolicyManager) and AppCompatActivity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.Views
{
    public partial class ContextThemeWrapper : ContextWrapper
    {
    }
}

namespace Android.App
{
    // Lifecycle half of Activity: state, intents, results, permissions, RunOnUiThread. The view half is UI/Activity.Views.cs.
    public partial class Activity : Android.Views.ContextThemeWrapper
    {
        internal enum LifeState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal LifeState State = LifeState.New;
        internal bool SuperCalled;
        internal bool AttachedToWindow;

        public Intent Intent { get; set; }

        public Application Application => HostEnvironment.Application;

        public bool IsFinishing { get; internal set; }

        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Android.Media.Stream VolumeControlStream { get; set; }

        void Mark() => SuperCalled = true;

        protected virtual void OnCreate(Bundle savedInstanceState) => Mark();
        protected virtual void OnStart() => Mark();
        protected virtual void OnRestart() => Mark();
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        public virtual void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState) => OnRestoreInstanceState(savedInstanceState);

        protected virtual void OnPostCreate(Bundle savedInstanceState) => Mark();
        protected virtual void OnResume() => Mark();
        protected virtual void OnPostResume() => Mark();
        protected virtual void OnPause() => Mark();
        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnStop() => Mark();
        protected virtual void OnDestroy() => Mark();
        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnDetachedFromWindow()
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        // The host calls the protected callbacks through these.
        internal void CallCreate(Bundle b) => Checked(() => OnCreate(b), "onCreate");
        internal void CallStart() => Checked(OnStart, "onStart");
        internal void CallRestart() => Checked(OnRestart, "onRestart");
        internal void CallRestoreInstanceState(Bundle b) => OnRestoreInstanceState(b);
        internal void CallPostCreate(Bundle b) => Checked(() => OnPostCreate(b), "onPostCreate");
        internal void CallResume() => Checked(OnResume, "onResume");
        internal void CallPostResume() => Checked(OnPostResume, "onPostResume");
        internal void CallPause() => Checked(OnPause, "onPause");
        internal void CallSaveInstanceState(Bundle b) => OnSaveInstanceState(b);
        internal void CallStop() => Checked(OnStop, "onStop");
        internal void CallDestroy() => Checked(OnDestroy, "onDestroy");

        void Checked(Action callback, string name)
        {
            SuperCalled = false;
            callback();
            if (!SuperCalled)
                throw new SuperNotCalledException("Activity " + GetType().FullName + " did not call through to super." + name + "()");
        }

        public override void StartActivity(Intent intent) => ActivityHost.StartActivity(this, intent);

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            HostEnvironment.RunOnMain(() => ActivityHost.Finish(this));
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                HostEnvironment.RunOnMain(action);
        }

        // Shows the system permission dialog for each permission not granted yet, then reports all answers.
        public void RequestPermissions(string[] permissions, int requestCode) => ActivityHost.RequestPermissions(this, permissions, requestCode);

        public bool ShouldShowRequestPermissionRationale(string permission) => HostEnvironment.ShouldShowRationale(permission);

    }

    public class SuperNotCalledException : Java.Lang.Throwable
    {
        public SuperNotCalledException(string message) : base(message)
        {
        }
    }

    public class Application : ContextWrapper
    {
        public static Context Context => HostEnvironment.Application;

        public virtual void OnCreate()
        {
        }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public Application Application => HostEnvironment.Application;
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual bool OnUnbind(Intent intent) => false;
        public void StopSelf() => HostEnvironment.RunOnMain(() => ActivityHost.StopService(this));

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
        public bool HardwareAccelerated { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public string Theme { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool DirectBootAware { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions ?? new string[0];
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Value { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        internal int RequestCode;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = new Intent(intent), RequestCode = requestCode };

        public void Send() => HostEnvironment.Application.StartActivity(Intent);

        public override bool Equals(object obj) => obj is PendingIntent p && p.RequestCode == RequestCode && p.Intent.Action == Intent.Action
            && Equals(p.Intent.Component, Intent.Component);

        public override int GetHashCode() => RequestCode;
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    // Alarms fire in this host: the pending intent is sent on the main looper when the time comes.
    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();
        readonly List<PendingIntent> pending = new List<PendingIntent>();

        internal IReadOnlyList<PendingIntent> Pending
        {
            get
            {
                lock (pending)
                    return pending.ToList();
            }
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            long now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? Java.Lang.JavaSystem.CurrentTimeMillis() : SystemClock.ElapsedRealtime();
            lock (pending)
                pending.Add(operation);
            HostEnvironment.RunOnMain(() =>
            {
                lock (pending)
                {
                    if (!pending.Remove(operation))
                        return;
                }
                operation.Send();
            }, Math.Max(0, triggerAtMillis - now));
        }

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (pending)
                pending.RemoveAll(p => p.Equals(operation));
        }
    }
}

namespace Android.App.Admin
{
    // Not a device owner: lock task mode is permitted only for packages named by the "lock_task_packages" system property.
    public class DevicePolicyManager : Java.Lang.Object
    {
        public bool IsLockTaskPermitted(string packageName) =>
            Android.Host.HostEnvironment.SystemProperties.TryGetValue("lock_task_packages", out var list) && list.Split(',').Contains(packageName);

        public bool IsDeviceOwnerApp(string packageName) => false;
    }
}

namespace Android.OS
{
    public static class SystemClock
    {
        static readonly System.Diagnostics.Stopwatch boot = System.Diagnostics.Stopwatch.StartNew();

        public static long ElapsedRealtime() => boot.ElapsedMilliseconds;
        public static long UptimeMillis() => boot.ElapsedMilliseconds;
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : Android.App.Activity
    {
        ActionBar supportActionBar;

        public ActionBar SupportActionBar => supportActionBar;

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => supportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }
}
