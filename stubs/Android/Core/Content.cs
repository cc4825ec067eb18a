// Stand-in for Android.Content of Mono.Android: Context (core half), ContextWrapper, Intent, IntentFilter, receivers, preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000,
        GrantReadUriPermission = 0x00000001, GrantWriteUriPermission = 0x00000002
    }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum Bind { None = 0, AutoCreate = 1 }

    // Core half of Context; the resources half (Resources, GetString, theme) is in UI/Context.Resources.cs.
    public abstract partial class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string DevicePolicyService = "device_policy";
        public const string InputMethodService = "input_method";
        public const string WifiService = "wifi";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual Looper MainLooper => Looper.MainLooper;
        public virtual string PackageName => HostEnvironment.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public virtual Java.Lang.Object GetSystemService(string name) => HostEnvironment.GetSystemService(name);
        public virtual void StartActivity(Intent intent) => ActivityHost.StartActivity(this, intent);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => ActivityHost.UnregisterReceiver(receiver);
        public virtual void SendBroadcast(Intent intent) => ActivityHost.SendBroadcast(this, intent);
        public virtual void SendBroadcast(Intent intent, string receiverPermission) => ActivityHost.SendBroadcast(this, intent);
        public virtual ComponentName StartService(Intent service) => ActivityHost.StartService(this, service);
        public virtual ComponentName StartForegroundService(Intent service) => ActivityHost.StartService(this, service);
        public virtual bool StopService(Intent service) => ActivityHost.StopService(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => ActivityHost.BindService(this, service, conn);
        public virtual void UnbindService(IServiceConnection conn) => ActivityHost.UnbindService(conn);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            ActivityHost.RegisterReceiver(this, receiver, filter);
            return null;
        }

        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            HostEnvironment.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context context, Type type) : this(context?.PackageName ?? HostEnvironment.PackageName, ActivityHost.JavaName(type))
        {
            Type = type;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
        public string FlattenToString() => PackageName + "/" + ClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
        public override bool Equals(object obj) => obj is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
        public override int GetHashCode() => FlattenToString().GetHashCode();
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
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
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            Package = o.Package;
            Component = o.Component;
            Flags = o.Flags;
            categories.AddRange(o.categories);
            if (o.Extras != null)
                Extras = new Bundle(o.Extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; set; }
        public string Package { get; private set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories => categories.Count == 0 ? null : categories;
        public Bundle Extras { get; private set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
            return this;
        }

        Intent Put(string name, object value)
        {
            (Extras ??= new Bundle()).Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
        public bool HasExtra(string name) => Extras != null && Extras.ContainsKey(name);
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras == null ? defaultValue : Extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);

        // The console form of an intent: action, data, type, target, extras.
        public override string ToString()
        {
            var parts = new List<string> { Action ?? "(no action)" };
            if (Data != null)
                parts.Add(Data.ToString());
            if (Type != null)
                parts.Add("type=" + Type);
            if (Component != null)
                parts.Add("component=" + Component.FlattenToString());
            else if (Package != null)
                parts.Add("package=" + Package);
            if (Extras != null)
                parts.AddRange(Extras.Values.Select(p => p.Key + "=" + p.Value));
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            if (action != null && !actions.Contains(action))
                actions.Add(action);
        }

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
        public bool Enabled { get; set; } = true;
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
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Java.Lang.IJavaObject
    {
        ISharedPreferencesEditor Clear();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    // One XML file per name under <data>/shared_prefs, in Android's own format, so values survive a restart.
    class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly string file;

        SharedPreferences(string name)
        {
            file = Path.Combine(HostEnvironment.DataDir, "shared_prefs", name + ".xml");
            if (!File.Exists(file))
                return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                string v = (string)e.Attribute("value");
                values[(string)e.Attribute("name")] = e.Name.LocalName switch
                {
                    "boolean" => bool.Parse(v),
                    "int" => int.Parse(v, CultureInfo.InvariantCulture),
                    "long" => long.Parse(v, CultureInfo.InvariantCulture),
                    _ => e.Value
                };
            }
        }

        internal static SharedPreferences Get(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out var p))
                    open[name] = p = new SharedPreferences(name);
                return p;
            }
        }

        public bool Contains(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v))
                    return defValue;
                return v is T t ? t : throw new InvalidCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
            }
        }

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write(bool clear, Dictionary<string, object> changes)
        {
            lock (values)
            {
                if (clear)
                    values.Clear();
                foreach (var c in changes)
                {
                    if (c.Value == null)
                        values.Remove(c.Key);
                    else
                        values[c.Key] = c.Value;
                }
                var root = new XElement("map", values.Select(p => p.Value switch
                {
                    bool b => new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", b ? "true" : "false")),
                    int i => new XElement("int", new XAttribute("name", p.Key), new XAttribute("value", i)),
                    long l => new XElement("long", new XAttribute("name", p.Key), new XAttribute("value", l)),
                    _ => new XElement("string", new XAttribute("name", p.Key), p.Value.ToString())
                }));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(file);
            }
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                lock (changes)
                    changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public void Apply() => Commit();

            public bool Commit()
            {
                Dictionary<string, object> copy;
                lock (changes)
                {
                    copy = new Dictionary<string, object>(changes);
                    changes.Clear();
                }
                prefs.Write(clear, copy);
                clear = false;
                return true;
            }
        }
    }
}
