// Stand-in for Android.OS of Mono.Android: Bundle, Build, Looper/Handler (the host's message queues), Process, Environment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public ICollection<string> KeySet() => Values.Keys.ToList();
        public void Remove(string key) => Values.Remove(key);
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public string GetString(string key) => Get(key)?.ToString();
        public string GetString(string key, string defaultValue) => Get(key)?.ToString() ?? defaultValue;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Convert(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public long GetLong(string key) => GetLong(key, 0L);
        public long GetLong(string key, long defaultValue) => Convert(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Convert(key, defaultValue, bool.Parse);

        // Values from the console (intent extras) are strings; the typed getters parse them.
        T Convert<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var v = Get(key);
            if (v is T t)
                return t;
            try
            {
                if (v is string s)
                    return parse(s.Trim());
                if (v is IConvertible c)
                    return (T)System.Convert.ChangeType(c, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
            }
            return defaultValue;
        }

        public override string ToString() => "Bundle[{" + string.Join(", ", Values.Select(p => p.Key + "=" + p.Value)) + "}]";
    }

    public class Bundle : BaseBundle
    {
        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
                PutAll(other);
        }

        public void PutAll(Bundle other)
        {
            foreach (var p in other.Values)
                Values[p.Key] = p.Value;
        }
    }

    public class PersistableBundle : BaseBundle
    {
    }

    public enum BuildVersionCodes
    {
        Base = 1, Base11, Cupcake, Donut, Eclair, Eclair01, EclairMr1, Froyo, Gingerbread, GingerbreadMr1, Honeycomb,
        HoneycombMr1, HoneycombMr2, IceCreamSandwich, IceCreamSandwichMr1, JellyBean, JellyBeanMr1, JellyBeanMr2, Kitkat,
        KitkatWatch, Lollipop, LollipopMr1, M, N, NMr1, O, OMr1, P, Q, R, S, SV2, Tiramisu, UpsideDownCake, VanillaIceCream,
        CurDevelopment = 10000
    }

    // Device identity; the host runner and tests set these.
    public static class Build
    {
        public static string Manufacturer { get; set; } = "unknown";
        public static string Model { get; set; } = "Android SDK built for x86_64";
        public static string Display { get; set; } = "sdk_gphone_x86_64-userdebug";
        public static string Brand { get; set; } = "generic";
        public static string Device { get; set; } = "generic_x86_64";
        public static string Product { get; set; } = "sdk_gphone_x86_64";
        public static string Hardware { get; set; } = "ranchu";
        public static string Serial { get; set; } = "unknown";
        public static string Id { get; set; } = "RSR1.201013.001";

        public static class VERSION
        {
            static string release;

            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;

            public static string Release
            {
                get => release ?? ((int)SdkInt >= 29 ? ((int)SdkInt - 19).ToString(CultureInfo.InvariantCulture)
                    : (int)SdkInt >= 21 ? new[] { "5.0", "5.1.1", "6.0", "7.0", "7.1.2", "8.0.0", "8.1.0", "9" }[(int)SdkInt - 21] : "4.4");
                set => release = value;
            }
        }
    }

    // A message queue bound to one thread: the main looper runs on the host runner's thread, others after Prepare()/Loop().
    public class Looper : Java.Lang.Object
    {
        class Item
        {
            public long Due;
            public long Seq;
            public Action Work;
            public object Owner;
            public object Token;
        }

        [ThreadStatic]
        static Looper mine;
        static Looper main;
        static long seq;
        readonly List<Item> queue = new List<Item>();
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        long lastRun;
        volatile bool busy;
        bool quit;

        Looper()
        {
            Thread = Java.Lang.Thread.CurrentThread();
            ManagedThread = System.Threading.Thread.CurrentThread;
        }

        public static Looper MainLooper => main;

        public Java.Lang.Thread Thread { get; }
        internal System.Threading.Thread ManagedThread { get; }
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == ManagedThread;
        public static Looper MyLooper() => mine;
        long Now => clock.ElapsedMilliseconds;

        public static void Prepare()
        {
            if (mine != null)
                throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
            mine = new Looper();
        }

        public static void PrepareMainLooper()
        {
            Prepare();
            main = mine;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(main));
        }

        public static void Loop()
        {
            var looper = mine ?? throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            while (looper.RunNext(Timeout.Infinite) >= 0)
            {
            }
        }

        public void Quit()
        {
            lock (queue)
            {
                quit = true;
                Monitor.PulseAll(queue);
            }
        }

        internal void Enqueue(Action work, long delayMillis, object owner, object token)
        {
            lock (queue)
            {
                queue.Add(new Item { Due = Now + Math.Max(0, delayMillis), Seq = Interlocked.Increment(ref seq), Work = work, Owner = owner, Token = token });
                Monitor.PulseAll(queue);
            }
        }

        internal void Remove(object owner, object token)
        {
            lock (queue)
                queue.RemoveAll(i => i.Owner == owner && (token == null || Equals(i.Token, token)));
        }

        // Runs the next due item, waiting at most waitMillis (Infinite: until one is due): 1 ran, 0 timed out, -1 after Quit().
        internal int RunNext(int waitMillis)
        {
            Item next = null;
            lock (queue)
            {
                long deadline = waitMillis == Timeout.Infinite ? long.MaxValue : Now + waitMillis;
                while (!quit)
                {
                    long now = Now;
                    Item first = null;
                    foreach (var i in queue)
                        if (first == null || i.Due < first.Due || (i.Due == first.Due && i.Seq < first.Seq))
                            first = i;
                    if (first != null && first.Due <= now)
                    {
                        queue.Remove(first);
                        next = first;
                        busy = true;
                        break;
                    }
                    long until = Math.Min(deadline, first?.Due ?? long.MaxValue);
                    if (until <= now)
                        return 0;
                    Monitor.Wait(queue, (int)Math.Min(until - now, 1000));
                }
                if (quit)
                    return -1;
            }
            try
            {
                next.Work();
            }
            catch (Exception e)
            {
                Java.Lang.Thread.DispatchUncaught(Thread, e);
            }
            finally
            {
                lastRun = Now;
                busy = false;
            }
            return 1;
        }

        // True when nothing is due now or soon and nothing ran during the last settleMillis.
        internal bool IsIdle(int settleMillis, int soonMillis)
        {
            lock (queue)
            {
                long now = Now;
                return !busy && now - lastRun >= settleMillis && !queue.Any(i => i.Due <= now + soonMillis);
            }
        }

        internal bool HasDueWork
        {
            get
            {
                lock (queue)
                {
                    long now = Now;
                    return queue.Any(i => i.Due <= now);
                }
            }
        }

        internal void Wake()
        {
            lock (queue)
                Monitor.PulseAll(queue);
        }

        public override string ToString() => "Looper (" + Thread.Name + ")";
    }

    // Continuations of awaits started on a looper thread come back to that looper, as on Android.
    class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0, this, null);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                looper.Enqueue(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }, 0, this, null);
                done.Wait();
                if (error != null)
                    throw error;
            }
        }

    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? throw new Java.Lang.RuntimeException("Can't create handler inside thread "
            + Java.Lang.Thread.CurrentThread().Name + " that has not called Looper.prepare()"))
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper { get; }
        public bool Post(Action action) => PostDelayed(action, 0);
        public bool Post(Java.Lang.IRunnable r) => PostDelayed(r, 0);
        public void RemoveCallbacks(Action action) => Looper.Remove(this, action);
        public void RemoveCallbacks(Java.Lang.IRunnable r) => Looper.Remove(this, r);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(action, delayMillis, this, action);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
        {
            Looper.Enqueue(r.Run, delayMillis, this, r);
            return true;
        }
    }

    public interface IBinder : Java.Lang.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                Android.Host.HostEnvironment.Exit(0);
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.Host.HostEnvironment.StorageDir);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Path.Combine(Android.Host.HostEnvironment.StorageDir, type ?? ""));
    }
}
