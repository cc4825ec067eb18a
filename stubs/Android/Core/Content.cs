// Stand-in for Android.Content of Mono.Android: Context (core half), Intent, IntentFilter, receivers, preferences, the package manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum Bind { None = 0, AutoCreate = 1 }

    public abstract partial class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string DevicePolicyService = "device_policy";
        public const string WifiService = "wifi";
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [AlarmService] = new Android.App.AlarmManager(),
            [DevicePolicyService] = new Android.App.Admin.DevicePolicyManager(),
            [WifiService] = new Android.Net.Wifi.WifiManager()
        };

        public Context ApplicationContext => HostEnvironment.Application;
        public Looper MainLooper => Looper.MainLooper;
        /// <summary>
        /// ContentResolver is always null in this stub, whereas Android returns the app's content
        /// resolver.
        /// </summary>
        public ContentResolver ContentResolver => null;
        public string PackageName => HostEnvironment.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        /// <summary>
        /// Only the alarm, device policy and Wi-Fi managers exist here; any other service name
        /// gives null, even names Android provides a manager for.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => services.GetValueOrDefault(name);
        public void StartActivity(Intent intent) => ActivityHost.StartActivity(intent);
        public void SendBroadcast(Intent intent) => ActivityHost.SendBroadcast(intent);
        /// <summary>
        /// The receiver permission is ignored here, so every matching receiver gets the broadcast;
        /// Android delivers it only to receivers holding that permission.
        /// </summary>
        public void SendBroadcast(Intent intent, string receiverPermission) => ActivityHost.SendBroadcast(intent);
        public ComponentName StartService(Intent service) => ActivityHost.StartService(service);
        public ComponentName StartForegroundService(Intent service) => ActivityHost.StartService(service);
        public bool StopService(Intent service) => ActivityHost.StopService(service);
        /// <summary>
        /// The flags are ignored here; on Android, a bind without AutoCreate does not start a
        /// service that is not already running.
        /// </summary>
        public bool BindService(Intent service, IServiceConnection conn, Bind flags) => ActivityHost.BindService(service, conn);
        public void UnbindService(IServiceConnection conn) => ActivityHost.UnbindService(conn);
        public Permission CheckSelfPermission(string permission) => HostEnvironment.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (ActivityHost.Receivers)
                ActivityHost.Receivers.Add((this, receiver, filter));
            // Always returns null in this stub; Android returns the current sticky broadcast
            // matching the filter when there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (ActivityHost.Receivers)
                if (ActivityHost.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class ComponentName(string pkg, string cls) : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) : this(HostEnvironment.PackageName, ActivityHost.JavaName(type))
        {
        }

        public string PackageName => pkg;
        public string ClassName => cls;
        public string FlattenToString() => pkg + "/" + cls;
        public override bool Equals(object obj) => obj is ComponentName c && c.FlattenToString() == FlattenToString();
        public override int GetHashCode() => FlattenToString().GetHashCode();
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        internal List<string> Categories = new List<string>();

        public Intent(string action = null, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent o)
        {
            (Action, Data, Type, Package, Component, Flags, Categories) = (o.Action, o.Data, o.Type, o.Package, o.Component, o.Flags, o.Categories.ToList());
            foreach (var p in o.Extras?.Values ?? [])
                Put(p.Key, p.Value);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; set; }
        public string Package { get; private set; }
        public ComponentName Component { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; private set; }
        public Intent SetData(Android.Net.Uri data) => SetDataAndType(data, null);
        public bool HasExtra(string name) => Extras?.ContainsKey(name) == true;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras == null ? defaultValue : Extras.GetBoolean(name, defaultValue);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value);
        public Intent AddCategory(string category) => With(() => Categories.Add(category));
        public Intent AddFlags(ActivityFlags flags) => With(() => Flags |= flags);
        public Intent SetComponent(ComponentName component) => With(() => Component = component);
        public Intent SetPackage(string packageName) => With(() => Package = packageName);
        public Intent SetDataAndType(Android.Net.Uri data, string type) => With(() => (Data, Type) = (data, type));

        Intent Put(string name, object value) => With(() => (Extras ??= new Bundle()).Values[name] = value);

        Intent With(Action change)
        {
            change();
            return this;
        }

        public override string ToString()
        {
            var parts = new List<string> { Action ?? "(no action)", Data?.ToString(), Type == null ? null : "type=" + Type,
                Component != null ? "component=" + Component.FlattenToString() : Package == null ? null : "package=" + Package, Flags == 0 ? null : "flags=" + Flags };
            parts.AddRange(Extras?.Values.Select(p => p.Key + "=" + (p.Value is IEnumerable<IParcelable> l ? string.Join(",", l) : p.Value)) ?? Enumerable.Empty<string>());
            return string.Join(" ", parts.Where(s => s != null));
        }
    }

    public class IntentFilter(string action = null) : Java.Lang.Object
    {
        readonly List<string> actions = new List<string> { action };

        public void AddAction(string action) => actions.Add(action);
        /// <summary>
        /// Matches on the action alone; Android also requires the intent's categories and data to
        /// fit the filter.
        /// </summary>
        internal bool Matches(Intent intent) => intent.Action != null && actions.Contains(intent.Action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool DirectBootAware { get; set; }
        public bool Exported { get; set; }
    }

    public interface IServiceConnection : Java.Lang.IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface ISharedPreferences : Java.Lang.IJavaObject
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Java.Lang.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
        void Apply();
    }

    class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly string file;

        SharedPreferences(string name)
        {
            file = Path.Combine(HostEnvironment.DataDir, "shared_prefs", name + ".xml");
            if (File.Exists(file))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    values[(string)e.Attribute("name")] = e.Name.LocalName == "boolean" ? (bool)e.Attribute("value") : e.Name.LocalName == "int" ? (int)e.Attribute("value") : e.Value;
        }

        internal static SharedPreferences Get(string name)
        {
            lock (open)
                return open.TryGetValue(name, out var p) ? p : open[name] = new SharedPreferences(name);
        }

        public bool Contains(string key) => Read<object>(key, null) != null;
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        /// <summary>
        /// Edit returns the preferences object itself, so a Put is visible to reads at once, before
        /// Commit; Android keeps edits in a separate editor until Commit or Apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        /// <summary>
        /// Apply writes the file synchronously here, while on Android it writes to disk in the
        /// background.
        /// </summary>
        public void Apply() => Commit();

        /// <summary>
        /// A stored value of another type throws InvalidCastException here, where Android throws
        /// ClassCastException.
        /// </summary>
        T Read<T>(string key, T defValue)
        {
            lock (values)
                return !values.TryGetValue(key, out var v) || v == null ? defValue : v is T t ? t : throw new InvalidCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
        }

        ISharedPreferencesEditor Put(string key, object value)
        {
            lock (values)
                values[key] = value;
            return this;
        }

        public bool Commit()
        {
            lock (values)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("map", values.Where(p => p.Value != null).Select(p => p.Value is string
                    ? new XElement("string", new XAttribute("name", p.Key), p.Value)
                    : new XElement(p.Value is bool ? "boolean" : "int", new XAttribute("name", p.Key), new XAttribute("value", p.Value))))).Save(file);
            }
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum PackageInfoFlags { Receivers = 2, Services = 4, Permissions = 4096 }

    [Flags]
    public enum ConfigChanges { Keyboard = 16, KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, SensorLandscape = 6, ReverseLandscape = 8 }

    public class ServiceInfo : Java.Lang.Object
    {
        public string Name { get; init; }
        public string PackageName { get; init; }
    }

    public class ActivityInfo : ServiceInfo
    {
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ServiceInfo ServiceInfo { get; init; }
        public ActivityInfo ActivityInfo { get; init; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; init; }
        public IList<string> RequestedPermissions { get; init; }
        public IList<ServiceInfo> Services { get; init; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored: services and requested permissions are always filled here, while
        /// Android fills them only when the flags ask for them. Other packages get a fixed version
        /// name, and an unknown package throws a plain Throwable rather than
        /// PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == HostEnvironment.PackageName
            ? new PackageInfo
            {
                VersionName = HostEnvironment.VersionName,
                RequestedPermissions = HostEnvironment.RequestedPermissions,
                Services = ActivityHost.AppTypes<Android.App.ServiceAttribute>().Select(t => new ServiceInfo { Name = ActivityHost.JavaName(t), PackageName = packageName }).ToList()
            }
            : HostEnvironment.InstalledPackages.TryGetValue(packageName, out var actions)
            ? new PackageInfo { VersionName = "1.0", RequestedPermissions = [], Services = actions.Select(a => new ServiceInfo { Name = a, PackageName = packageName }).ToList() }
            : throw new Java.Lang.Throwable("NameNotFoundException: " + packageName);

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) =>
            HostEnvironment.InstalledPackages.Keys.Prepend(HostEnvironment.PackageName).Select(p => GetPackageInfo(p, flags)).ToList();

        public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags) =>
            Resolve<Android.App.ServiceAttribute>(intent).Select(c => new ResolveInfo { ServiceInfo = new ServiceInfo { Name = c.ClassName, PackageName = c.PackageName } }).ToList();

        public IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, PackageInfoFlags flags) =>
            Resolve<BroadcastReceiverAttribute>(intent).Select(c => new ResolveInfo { ActivityInfo = new ActivityInfo { Name = c.ClassName, PackageName = c.PackageName } }).ToList();

        static IEnumerable<ComponentName> Resolve<TAttr>(Intent intent) where TAttr : Attribute =>
            ActivityHost.Find<TAttr>(intent).Select(t => new ComponentName(HostEnvironment.PackageName, ActivityHost.JavaName(t))).Concat(ActivityHost.Foreign(intent, true));

        /// <summary>
        /// The returned intent names only the package, while Android's names the package's launcher
        /// activity as its component.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) => HostEnvironment.InstalledPackages.ContainsKey(packageName)
            ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName) : null;
    }
}
