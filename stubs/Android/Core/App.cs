// Stand-in for Android.App of Mono.Android (activity lifecycle half, Application, Service, alarms, attributes, DevicePolicyManager) and AppCompatActivity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.App
{
    public partial class Activity : Context
    {
        internal enum LifeState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal LifeState State;
        bool attached;

        public Intent Intent { get; set; }
        public Application Application => HostEnvironment.Application;
        public bool IsFinishing { get; internal set; }
        ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

        // the display turns when an activity asks for another orientation
        public virtual ScreenOrientation RequestedOrientation
        {
            get => requestedOrientation;
            set
            {
                if (value != requestedOrientation)
                    HostEnvironment.Output("(orientation) " + value);
                requestedOrientation = value;
            }
        }
        public Android.Media.Stream VolumeControlStream { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        public virtual void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState) => OnRestoreInstanceState(savedInstanceState);

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnDetachedFromWindow()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void RequestPermissions(string[] permissions, int requestCode) => ActivityHost.RequestPermissions(this, permissions, requestCode);

        public virtual void Finish()
        {
            if (!IsFinishing)
                HostEnvironment.RunOnMain(() => ActivityHost.Finish(this));
            IsFinishing = true;
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                HostEnvironment.RunOnMain(action);
        }

        internal bool Create(Bundle state)
        {
            State = LifeState.Created;
            OnCreate(state);
            if (IsFinishing)
                return false;
            State = LifeState.Started;
            OnStart();
            if (state != null)
                OnRestoreInstanceState(state);
            OnPostCreate(state);
            return !IsFinishing;
        }

        internal void Resume()
        {
            if (State == LifeState.Stopped)
                OnStart();
            State = LifeState.Resumed;
            OnResume();
            if (!attached)
            {
                attached = true;
                OnAttachedToWindow();
            }
        }

        internal void Pause()
        {
            if (State != LifeState.Resumed)
                return;
            State = LifeState.Paused;
            OnPause();
        }

        internal void Stop()
        {
            Pause();
            if (State != LifeState.Started && State != LifeState.Paused)
                return;
            State = LifeState.Stopped;
            OnStop();
        }

        internal void Destroy(Bundle saveTo = null)
        {
            Stop();
            if (State == LifeState.Destroyed)
                return;
            State = LifeState.Destroyed;
            if (saveTo != null)
                OnSaveInstanceState(saveTo);
            if (attached)
            {
                attached = false;
                OnDetachedFromWindow();
            }
            OnDestroy();
        }
    }

    public class Application : Context
    {
        public static Context Context => HostEnvironment.Application;
    }

    public enum StartCommandResult { Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1 }

    public abstract class Service : Context
    {
        internal bool Started;

        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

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
        public string Theme { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions => actions;
        public string[] Categories { get; set; } = [];
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute(string name) : Attribute
    {
        public string Name => name;
        public string Value { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;

        /// <summary>
        /// Ignores requestCode and flags and only copies the intent; in Android these decide
        /// whether a matching PendingIntent is reused and whether it can fire once only.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = new Intent(intent) };
    }

    public enum AlarmType { Rtc = 1 }

    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly List<PendingIntent> Pending = new List<PendingIntent>();

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        /// <summary>
        /// Ignores the alarm type and just starts the intent as an activity on the main thread
        /// after the delay. In Android the alarm is kept by the system and can fire after the app's
        /// process has ended.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (Pending)
                Pending.Add(operation);
            HostEnvironment.RunOnMain(() =>
            {
                lock (Pending)
                    Pending.Remove(operation);
                HostEnvironment.Application.StartActivity(operation.Intent);
            }, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
        }
    }
}

namespace Android.App.Admin
{
    public class DevicePolicyManager : Java.Lang.Object
    {
        /// <summary>
        /// Reads a comma-separated host property instead of the lock-task package list that Android
        /// gets from the device owner.
        /// </summary>
        public bool IsLockTaskPermitted(string packageName) => HostEnvironment.SystemProperties.GetValueOrDefault("lock_task_packages", "").Split(',').Contains(packageName);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }
}
