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
        static readonly List<string> logcat = new List<string>();
        static readonly HashSet<string> granted = new HashSet<string>();

        public static Assembly AppAssembly { get; internal set; }
        public static string BaseDir => AppContext.BaseDirectory;
        public static string AssetsDir { get; internal set; } = System.IO.Path.Combine(BaseDir, "Assets");
        public static string PackageName { get; internal set; } = "com.example.app";
        public static string VersionName { get; internal set; } = "1.0";
        public static List<string> RequestedPermissions { get; internal set; } = new List<string>();
        public static Application Application { get; internal set; }
        public static string StorageDir { get; internal set; } = System.IO.Path.GetFullPath("storage");
        public static string DataDir { get; internal set; } = System.IO.Path.GetFullPath("data");
        public static Dictionary<string, string> SystemProperties { get; } = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> InstalledPackages { get; } = new Dictionary<string, List<string>>();
        public static HashSet<string> NoConnect { get; } = new HashSet<string>();
        public static Activity TopActivity => ActivityHost.Top;
        public static void RunOnMain(Action action, long delayMillis = 0) => Looper.MainLooper.Enqueue(action, delayMillis);

        public static void Output(string line)
        {
            lock (logcat)
                if (line != null)
                    Console.Out.WriteLine(line);
        }

        public static void Logcat(string line)
        {
            lock (logcat)
            {
                logcat.Add(line);
                Console.Error.WriteLine(line);
            }
        }

        public static IReadOnlyList<string> LogcatLines()
        {
            lock (logcat)
                return logcat.ToList();
        }

        public static bool IsGranted(string permission)
        {
            lock (granted)
                return granted.Contains(permission);
        }

        public static void Grant(string permission)
        {
            lock (granted)
                granted.Add(permission);
        }

        static int exiting;

        public static void Exit(int code)
        {
            // as Java's Runtime.exit: a second call while the process exits blocks
            if (System.Threading.Interlocked.Exchange(ref exiting, 1) == 1)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            lock (AlarmManager.Pending)
                foreach (var p in AlarmManager.Pending)
                    Output("(alarm) " + p.Intent);
            Console.Out.Flush();
            Console.Error.Flush();
            System.Environment.Exit(code);
        }
    }
}
