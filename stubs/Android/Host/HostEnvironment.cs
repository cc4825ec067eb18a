// Stand-in for the device itself: the host's state shared by the Android stand-in (dirs, package, permissions, logcat, output).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

namespace Android.Host
{
    public static class HostEnvironment
    {
        static readonly object outputLock = new object();
        static readonly List<string> logcat = new List<string>();
        static readonly HashSet<string> granted = new HashSet<string>();
        static readonly Dictionary<string, int> denials = new Dictionary<string, int>();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public static Assembly AppAssembly { get; internal set; }

        public static string BaseDir { get; internal set; } = AppContext.BaseDirectory;

        public static string PackageName { get; internal set; } = "com.example.app";

        public static string VersionName { get; internal set; } = "1.0";

        public static int VersionCode { get; internal set; } = 1;

        public static IReadOnlyCollection<string> RequestedPermissions { get; internal set; } = new string[0];

        internal static bool HasManifest { get; set; }

        internal static List<string> ProviderAuthorities { get; } = new List<string>();

        public static Type LauncherType { get; internal set; }

        public static Application Application { get; internal set; }

        public static string StorageDir { get; internal set; } = System.IO.Path.GetFullPath("storage");

        public static string DataDir { get; internal set; } = System.IO.Path.GetFullPath("data");

        public static Dictionary<string, string> SystemProperties { get; } = new Dictionary<string, string>();

        // Installed packages (besides the app) and the actions their services and receivers answer.
        public static Dictionary<string, IList<string>> InstalledPackages { get; } = new Dictionary<string, IList<string>>();

        public static Activity TopActivity => ActivityHost.Top;

        public static IReadOnlyList<Activity> Activities => ActivityHost.Stack;

        public static void Output(string line)
        {
            lock (outputLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public static void Logcat(string line)
        {
            lock (logcat)
            {
                logcat.Add(line);
                if (logcat.Count > 20000)
                    logcat.RemoveRange(0, 5000);
            }
            lock (outputLock)
                Console.Error.WriteLine(line);
        }

        public static IReadOnlyList<string> LogcatLines()
        {
            lock (logcat)
                return logcat.ToList();
        }

        internal static string FullPermission(string name) => name.Contains('.') ? name : "android.permission." + name;

        public static bool IsGranted(string permission)
        {
            lock (granted)
                return permission != null && granted.Contains(permission);
        }

        public static void Grant(string permission)
        {
            lock (granted)
                granted.Add(FullPermission(permission));
        }

        internal static void Deny(string permission)
        {
            lock (granted)
                denials[permission] = denials.TryGetValue(permission, out var n) ? n + 1 : 1;
        }

        // As on Android 11: after one denial the app should explain; after the second the system stops asking.
        internal static int Denials(string permission)
        {
            lock (granted)
                return denials.TryGetValue(permission, out var n) ? n : 0;
        }

        internal static bool ShouldShowRationale(string permission) => !IsGranted(permission) && Denials(permission) == 1;

        public static void RunOnMain(Action action, long delayMillis = 0) => Looper.MainLooper.Enqueue(action, delayMillis, null, null);

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (services.TryGetValue(name ?? "", out var s))
                    return s;
                s = name switch
                {
                    "alarm" => AlarmManager.Instance,
                    "device_policy" => new Android.App.Admin.DevicePolicyManager(),
                    "wifi" => new Android.Net.Wifi.WifiManager(),
                    _ => CreateService(name)
                };
                if (s != null)
                    services[name] = s;
                return s;
            }
        }

        // Services whose classes live in the UI half of the stand-in are found by their Xamarin type names.
        static Java.Lang.Object CreateService(string name)
        {
            string typeName = name switch
            {
                "input_method" => "Android.Views.InputMethods.InputMethodManager",
                "window" => "Android.Views.WindowManagerImpl",
                "vibrator" => "Android.OS.Vibrator",
                "power" => "Android.OS.PowerManager",
                "audio" => "Android.Media.AudioManager",
                "clipboard" => "Android.Content.ClipboardManager",
                _ => null
            };
            var type = typeName == null ? null : typeof(HostEnvironment).Assembly.GetType(typeName);
            return type == null || type.IsAbstract ? null : (Java.Lang.Object)Activator.CreateInstance(type, true);
        }

        // Ends the process as Android would; alarms still pending would have restarted the app, so they are printed.
        public static void Exit(int code)
        {
            foreach (var p in AlarmManager.Instance.Pending)
                Output("(alarm) " + p.Intent);
            lock (outputLock)
            {
                Console.Out.Flush();
                Console.Error.Flush();
            }
            System.Environment.Exit(code);
        }
    }
}
