// Stand-in for Android.OS of Mono.Android: Bundle, Build, Looper/Handler (the host's message queues), Process, Environment.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Android.Host;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public void PutString(string key, string value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public string GetString(string key, string defaultValue = null) => Values.GetValueOrDefault(key)?.ToString() ?? defaultValue;
        public long GetLong(string key) => Get(key, 0L);
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);

        /// <summary>
        /// A stored value of another type is converted from its text, so a string "5" read with
        /// GetLong gives 5; Android returns the default on a type mismatch.
        /// </summary>
        T Get<T>(string key, T defaultValue)
        {
            try
            {
                var v = Values.GetValueOrDefault(key);
                return v is T t ? t : v == null ? defaultValue : (T)Convert.ChangeType(v.ToString().Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (SystemException)
            {
                return defaultValue;
            }
        }
    }

    public class PersistableBundle : Bundle
    {
    }

    public enum BuildVersionCodes { JellyBean = 16, LollipopMr1 = 22, R = 30, Tiramisu = 33 }

    public static class Build
    {
        public static string Manufacturer { get; set; } = "unknown";
        public static string Model { get; set; } = "Android SDK built for x86_64";
        public static string Display { get; set; } = "sdk_gphone_x86_64-userdebug";
        public static string Serial { get; set; } = "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;

            public static string Release => (int)SdkInt >= 29 ? ((int)SdkInt - 19).ToString()
                : (int)SdkInt >= 21 ? new[] { "5.0", "5.1.1", "6.0", "7.0", "7.1.2", "8.0.0", "8.1.0", "9" }[(int)SdkInt - 21] : "4.4";
        }
    }

    public class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        static Looper mine;
        readonly List<(long Due, Action Work)> queue = new List<(long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
        long lastRun;
        bool busy, quit;

        public static Looper MainLooper { get; private set; }
        public Java.Lang.Thread Thread { get; } = Java.Lang.Thread.CurrentThread();
        internal bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;
        public static Looper MyLooper() => mine;
        public static void Prepare() => mine ??= new Looper();
        long Now => clock.ElapsedMilliseconds;

        internal static void PrepareMainLooper()
        {
            MainLooper = mine = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
        }

        // as on Android, an exception thrown by the work ends Loop(); run on the main looper, it is a nested loop (a modal dialog)
        public static void Loop()
        {
            var looper = mine;
            while (!looper.quit)
            {
                looper.busy = false;
                if (looper == MainLooper && !looper.HasDueWork)
                    HostRunner.PrintScreen();
                looper.RunNext(1000, true);
            }
        }

        /// <summary>
        /// The quit is queued behind earlier-due work, which still runs first; Android's quit ends
        /// the loop without handling pending messages.
        /// </summary>
        public void Quit() => Enqueue(() => quit = true);

        internal void Enqueue(Action work, long delayMillis = 0)
        {
            lock (queue)
            {
                long due = Now + Math.Max(0, delayMillis);
                queue.Insert(queue.FindLastIndex(i => i.Due <= due) + 1, (due, work));
                Monitor.PulseAll(queue);
            }
        }

        internal bool RunNext(int waitMillis, bool propagate = false)
        {
            Action work;
            lock (queue)
            {
                long deadline = Now + waitMillis;
                while (!HasDueWork)
                {
                    long until = queue.Count > 0 ? Math.Min(deadline, queue[0].Due) : deadline;
                    if (until <= Now)
                        return false;
                    Monitor.Wait(queue, (int)(until - Now));
                }
                work = queue[0].Work;
                queue.RemoveAt(0);
                busy = true;
            }
            try
            {
                work();
            }
            catch (Exception e) when (!propagate)
            {
                Java.Lang.Thread.DispatchUncaught(Thread, e);
            }
            finally
            {
                lastRun = Now;
                busy = false;
            }
            return true;
        }

        internal bool IsIdle(int settleMillis, int soonMillis)
        {
            lock (queue)
                return !busy && Now - lastRun >= settleMillis && (queue.Count == 0 || queue[0].Due > Now + soonMillis);
        }

        internal bool HasDueWork
        {
            get
            {
                lock (queue)
                    return queue.Count > 0 && queue[0].Due <= Now;
            }
        }
    }

    class LooperContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Looper.MainLooper.Enqueue(() => d(state));
    }

    public class Handler(Looper looper) : Java.Lang.Object
    {
        /// <summary>
        /// With no looper prepared on this thread the handler holds null and fails only when
        /// posting, where Android throws at construction.
        /// </summary>
        public Handler() : this(Looper.MyLooper())
        {
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Enqueue(action, delayMillis);
            return true;
        }
    }

    public interface IBinder : Java.Lang.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class SystemClock
    {
        static readonly Stopwatch boot = Stopwatch.StartNew();

        public static long UptimeMillis() => boot.ElapsedMilliseconds;
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                HostEnvironment.Exit(0);
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(HostEnvironment.StorageDir);
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(HostEnvironment.StorageDir, type));
    }
}

namespace android.os
{
    // the hidden Java class that apps reach through reflection (Class.ForName("android.os.SystemProperties"))
    public static class SystemProperties
    {
        public static string get(Java.Lang.String key) => HostEnvironment.SystemProperties.GetValueOrDefault(key.ToString(), "");
    }
}
