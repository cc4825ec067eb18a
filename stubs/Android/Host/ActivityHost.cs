// Stand-in for Android's activity, broadcast and service managers: the activity stack, receivers, services and permission prompts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Host
{
    static class ActivityHost
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly List<(IServiceConnection Conn, Type Type, Intent Intent)> bindings = new List<(IServiceConnection, Type, Intent)>();
        internal static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static int startId;

        internal static List<Activity> Stack
        {
            get
            {
                lock (stack)
                    return stack.ToList();
            }
        }

        internal static Activity Top => Stack.LastOrDefault();

        internal static IEnumerable<Type> AppTypes<TAttr>() where TAttr : Attribute =>
            HostEnvironment.AppAssembly.GetTypes().Where(t => !t.IsAbstract && t.GetCustomAttribute<TAttr>() != null);

        internal static string JavaName(Type t) => t.GetCustomAttribute<ActivityAttribute>()?.Name
            ?? t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name ?? t.Namespace?.ToLowerInvariant() + "." + t.Name;

        static bool IsOwn(string package) => package == null || package == HostEnvironment.PackageName;

        internal static IEnumerable<Type> Find<TAttr>(Intent intent, params string[] categories) where TAttr : Attribute
        {
            var c = intent.Component;
            if (!IsOwn(c?.PackageName ?? intent.Package))
                return [];
            return AppTypes<TAttr>().Where(t => c != null ? c.ClassName.Equals(JavaName(t), StringComparison.OrdinalIgnoreCase) || c.ClassName == t.FullName
                : intent.Action != null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                    && intent.Categories.Concat(categories).All(f.Categories.Contains) && f.DataScheme == intent.Data?.Scheme));
        }

        internal static IEnumerable<ComponentName> Foreign(Intent intent, bool query = false) =>
            from p in HostEnvironment.InstalledPackages
            where (intent.Component?.PackageName ?? intent.Package ?? p.Key) == p.Key
            from a in p.Value
            where intent.Component == null ? a == intent.Action : !query || a == intent.Component.ClassName
            select intent.Component ?? new ComponentName(p.Key, a);

        internal static void StartActivity(Intent intent)
        {
            // When no activity of the app matches, the intent is only printed, where Android
            // throws ActivityNotFoundException.
            var type = Find<ActivityAttribute>(intent, Intent.CategoryDefault).FirstOrDefault();
            var copy = new Intent(intent);
            if (type == null)
                HostEnvironment.Output("(intent) " + intent);
            else
                HostEnvironment.RunOnMain(() => Launch(type, copy));
        }

        // the saved state the first activity is re-created from (--state), as after a process kill
        internal static Bundle LaunchState;

        static void Launch(Type type, Intent intent)
        {
            var top = Top;
            top?.Pause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            lock (stack)
                stack.Add(activity);
            var state = LaunchState;
            LaunchState = null;
            if (activity.Create(state) && activity == Top)
                activity.Resume();
            top?.Stop();
        }

        internal static void Finish(Activity a)
        {
            a.Pause();
            bool wasTop = a == Top;
            lock (stack)
                if (!stack.Remove(a))
                    return;
            var next = Top;
            if (wasTop && next != null && next.State != Activity.LifeState.Resumed && !next.IsFinishing)
                next.Resume();
            a.Destroy();
        }

        internal static void Recreate(Activity a)
        {
            int index = Stack.IndexOf(a);
            if (index < 0 || a.IsFinishing)
                return;
            bool wasResumed = a.State == Activity.LifeState.Resumed;
            var state = new Bundle();
            a.Destroy(state);
            var fresh = (Activity)Activator.CreateInstance(a.GetType());
            fresh.Intent = a.Intent;
            lock (stack)
                stack[index] = fresh;
            if (!fresh.Create(state))
                return;
            if (wasResumed && fresh == Top)
                fresh.Resume();
            else
                fresh.Stop();
        }

        internal static void Rotate()
        {
            var config = Android.Content.Res.Resources.System.Configuration;
            config.Orientation = config.Orientation == Android.Content.Res.Orientation.Landscape ? Android.Content.Res.Orientation.Portrait : Android.Content.Res.Orientation.Landscape;
            foreach (var a in Stack)
            {
                if ((a.GetType().GetCustomAttribute<ActivityAttribute>()?.ConfigurationChanges ?? 0).HasFlag(ConfigChanges.Orientation))
                    a.OnConfigurationChanged(new Android.Content.Res.Configuration(config));
                else
                    Recreate(a);
            }
        }

        internal static void Quit()
        {
            foreach (var a in Enumerable.Reverse(Stack))
            {
                a.IsFinishing = true;
                foreach (var step in new Action[] { a.Pause, a.Stop, () => a.Destroy() })
                {
                    try
                    {
                        step();
                    }
                    catch (Exception e)
                    {
                        HostEnvironment.Logcat("E/AndroidRuntime: " + a.GetType().Name + ": " + e);
                    }
                }
                lock (stack)
                    stack.Remove(a);
            }
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            HostEnvironment.RunOnMain(() => Ask(activity, permissions, requestCode, 0));

        static void Ask(Activity activity, string[] permissions, int requestCode, int from)
        {
            var results = permissions.Select(p => HostEnvironment.IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
            int i = Array.IndexOf(results, Permission.Denied, from);
            if (i < 0)
            {
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
                return;
            }
            string p = permissions[i];
            new AlertDialog.Builder(activity)
                .SetTitle("Allow " + HostEnvironment.PackageName + " to use " + p.Substring(p.LastIndexOf('.') + 1) + "?")
                .SetCancelable(false)
                .SetPositiveButton("Allow", (s, e) =>
                {
                    HostEnvironment.Grant(p);
                    Ask(activity, permissions, requestCode, i + 1);
                })
                .SetNegativeButton("Deny", (s, e) => Ask(activity, permissions, requestCode, i + 1))
                .Create().Show();
        }

        internal static void SendBroadcast(Intent intent)
        {
            var copy = new Intent(intent);
            if (copy.Component == null && IsOwn(copy.Package))
            {
                lock (Receivers)
                    foreach (var r in Receivers.Where(r => r.Filter.Matches(copy)))
                        HostEnvironment.RunOnMain(() =>
                        {
                            lock (Receivers)
                                if (!Receivers.Contains(r))
                                    return;
                            r.Receiver.OnReceive(r.Context, copy);
                        });
            }
            foreach (var t in Find<BroadcastReceiverAttribute>(copy))
                HostEnvironment.RunOnMain(() => ((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(HostEnvironment.Application, copy));
            if (Foreign(copy).Any())
                HostEnvironment.Output("(broadcast) " + copy);
        }

        static Service Running(Type type)
        {
            if (!services.TryGetValue(type, out var s))
            {
                services[type] = s = (Service)Activator.CreateInstance(type);
                s.OnCreate();
            }
            return s;
        }

        static void Release(Type type)
        {
            lock (bindings)
                if (bindings.Any(b => b.Type == type))
                    return;
            if (services.TryGetValue(type, out var s) && !s.Started && services.Remove(type))
                s.OnDestroy();
        }

        static (Type Own, ComponentName Name) Resolve(Intent intent, string verb)
        {
            var type = Find<ServiceAttribute>(intent).FirstOrDefault();
            var foreign = type == null ? Foreign(intent).FirstOrDefault() : null;
            if (foreign != null)
                HostEnvironment.Output("(service) " + verb + " " + intent);
            return (type, type != null ? new ComponentName(HostEnvironment.PackageName, JavaName(type)) : foreign);
        }

        /// <summary>
        /// An implicit intent is accepted at any SDK level, unlike Android, which throws for it
        /// from API 21 on, as BindService does here.
        /// </summary>
        internal static ComponentName StartService(Intent intent)
        {
            var copy = new Intent(intent);
            var (type, name) = Resolve(copy, "start");
            if (type != null)
                HostEnvironment.RunOnMain(() =>
                {
                    var s = Running(type);
                    s.Started = true;
                    s.OnStartCommand(copy, 0, ++startId);
                });
            return name;
        }

        internal static bool StopService(Intent intent)
        {
            var (type, name) = Resolve(intent, "stop");
            if (type != null)
                HostEnvironment.RunOnMain(() =>
                {
                    if (services.TryGetValue(type, out var s))
                        s.Started = false;
                    Release(type);
                });
            // True whenever the intent resolves, even if the service was not running; Android
            // returns true only when a matching service was running.
            return name != null;
        }

        internal static bool BindService(Intent intent, IServiceConnection conn)
        {
            if (intent.Component == null && intent.Package == null && (int)Android.OS.Build.VERSION.SdkInt >= 21)
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            var copy = new Intent(intent);
            var (type, name) = Resolve(copy, "bind");
            if (name == null)
                return false;
            lock (bindings)
                bindings.Add((conn, type, copy));
            if (type == null && HostEnvironment.NoConnect.Contains(name.PackageName))
                return true;
            HostEnvironment.RunOnMain(() => conn.OnServiceConnected(name, type == null ? new Android.OS.Binder() : Running(type).OnBind(copy)));
            return true;
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            List<(IServiceConnection Conn, Type Type, Intent Intent)> gone;
            lock (bindings)
            {
                gone = bindings.Where(b => b.Conn == conn).ToList();
                bindings.RemoveAll(b => b.Conn == conn);
            }
            if (gone.Count == 0)
                throw new Java.Lang.IllegalArgumentException("Service not registered: " + conn);
            foreach (var b in gone)
            {
                if (b.Type == null)
                    HostEnvironment.Output("(service) unbind " + b.Intent);
                else
                    HostEnvironment.RunOnMain(() => Release(b.Type));
            }
        }
    }
}
