// Stand-in for Android's activity, broadcast and service managers: the activity stack, receivers, services and permission prompts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Host
{
    static class ActivityHost
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly HashSet<Service> started = new HashSet<Service>();
        static readonly List<(IServiceConnection Conn, Service Service, Intent Intent)> bindings = new List<(IServiceConnection, Service, Intent)>();
        static int startId;

        internal static IReadOnlyList<Activity> Stack
        {
            get
            {
                lock (stack)
                    return stack.ToList();
            }
        }

        internal static Activity Top
        {
            get
            {
                lock (stack)
                    return stack.LastOrDefault();
            }
        }

        // ---- app components, as the manifest would declare them from the C# attributes ----

        static IEnumerable<Type> AppTypes<TBase, TAttr>() where TAttr : Attribute =>
            HostEnvironment.AppAssembly == null ? Enumerable.Empty<Type>() : HostEnvironment.AppAssembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(TBase).IsAssignableFrom(t) && t.GetCustomAttribute<TAttr>() != null);

        internal static IEnumerable<Type> AppActivities() => AppTypes<Activity, ActivityAttribute>();

        internal static IEnumerable<Type> AppServices() => AppTypes<Service, ServiceAttribute>();

        internal static IEnumerable<Type> AppReceivers() => AppTypes<BroadcastReceiver, BroadcastReceiverAttribute>();

        internal static IEnumerable<IntentFilterAttribute> Filters(Type t) => t.GetCustomAttributes<IntentFilterAttribute>();

        internal static string JavaName(Type t) =>
            t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.GetCustomAttribute<ServiceAttribute>()?.Name
            ?? t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name ?? (t.Namespace ?? "").ToLowerInvariant() + "." + t.Name;

        internal static bool IsNamed(Type t, ComponentName c) =>
            c.Type == t || string.Equals(c.ClassName, JavaName(t), StringComparison.OrdinalIgnoreCase)
            || string.Equals(c.ClassName, t.FullName, StringComparison.OrdinalIgnoreCase);

        static bool IsOwn(string package) => package == null || package == HostEnvironment.PackageName;

        // The app activity an intent names or whose filter matches it; null when the intent is for another app.
        internal static Type FindActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                if (!IsOwn(intent.Component.PackageName))
                    return null;
                return AppActivities().FirstOrDefault(t => IsNamed(t, intent.Component))
                    ?? throw new ActivityNotFoundException("Unable to find explicit activity class {" + intent.Component.FlattenToString()
                        + "}; have you declared this activity in your AndroidManifest.xml?");
            }
            if (!IsOwn(intent.Package) || intent.Action == null)
                return null;
            var categories = (intent.Categories ?? new string[0]).Append(Intent.CategoryDefault);
            return AppActivities().FirstOrDefault(t => Filters(t).Any(f =>
                f.Actions.Contains(intent.Action)
                && categories.All(c => f.Categories != null && f.Categories.Contains(c))
                && (f.DataScheme == null ? intent.Data == null : intent.Data?.Scheme == f.DataScheme)));
        }

        // ---- activities ----

        internal static void StartActivity(Context from, Intent intent)
        {
            var type = FindActivity(intent);
            if (type == null)
            {
                HostEnvironment.Output("(intent) " + intent);
                return;
            }
            var copy = new Intent(intent);
            HostEnvironment.RunOnMain(() => Launch(type, copy));
        }

        static void Launch(Type type, Intent intent)
        {
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask))
                foreach (var a in Stack)
                    Remove(a);
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.Any(a => a.GetType() == type))
                foreach (var a in Stack.SkipWhile(a => a != Stack.Last(x => x.GetType() == type)).Reverse())
                    Remove(a);
            var top = Top;
            if (top != null && top.State == Activity.LifeState.Resumed)
                Pause(top);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            lock (stack)
                stack.Add(activity);
            if (Create(activity, null) && activity == Top)
                BringToFront(activity);
            if (top != null && top.State == Activity.LifeState.Paused)
                Stop(top);
        }

        static bool Create(Activity a, Bundle state)
        {
            a.CallCreate(state);
            a.State = Activity.LifeState.Created;
            if (a.IsFinishing)
                return false;
            a.CallStart();
            a.State = Activity.LifeState.Started;
            if (state != null)
                a.CallRestoreInstanceState(state);
            a.CallPostCreate(state);
            return !a.IsFinishing;
        }

        static void BringToFront(Activity a)
        {
            if (a.State == Activity.LifeState.Stopped)
            {
                a.CallRestart();
                a.CallStart();
            }
            a.CallResume();
            a.State = Activity.LifeState.Resumed;
            a.CallPostResume();
            if (!a.AttachedToWindow)
            {
                a.AttachedToWindow = true;
                a.OnAttachedToWindow();
            }
        }

        static void Pause(Activity a)
        {
            a.CallPause();
            a.State = Activity.LifeState.Paused;
        }

        static void Stop(Activity a)
        {
            a.CallStop();
            a.State = Activity.LifeState.Stopped;
        }

        // Takes an activity down through the remaining callbacks and out of the stack.
        static void Remove(Activity a)
        {
            lock (stack)
                stack.Remove(a);
            if (a.State == Activity.LifeState.Resumed)
                Pause(a);
            if (a.State != Activity.LifeState.Stopped && a.State != Activity.LifeState.Created && a.State != Activity.LifeState.Destroyed)
                Stop(a);
            if (a.State == Activity.LifeState.Destroyed)
                return;
            if (a.AttachedToWindow)
            {
                a.AttachedToWindow = false;
                a.OnDetachedFromWindow();
            }
            a.CallDestroy();
            a.State = Activity.LifeState.Destroyed;
        }

        internal static void Finish(Activity a)
        {
            if (!Stack.Contains(a))
                return;
            bool wasTop = a == Top;
            if (a.State == Activity.LifeState.Resumed)
                Pause(a);
            lock (stack)
                stack.Remove(a);
            var next = Top;
            if (wasTop && next != null && next.State != Activity.LifeState.Resumed && !next.IsFinishing)
                BringToFront(next);
            Remove(a);
        }

        // Configuration change or process death: save state, destroy, create a new instance from the saved state.
        internal static void Recreate(Activity a)
        {
            int index = Stack.ToList().IndexOf(a);
            if (index < 0 || a.IsFinishing)
                return;
            bool wasResumed = a.State == Activity.LifeState.Resumed;
            if (wasResumed)
                Pause(a);
            if (a.State != Activity.LifeState.Stopped)
                Stop(a);
            var state = new Bundle();
            a.CallSaveInstanceState(state);
            if (a.AttachedToWindow)
            {
                a.AttachedToWindow = false;
                a.OnDetachedFromWindow();
            }
            a.CallDestroy();
            a.State = Activity.LifeState.Destroyed;
            var fresh = (Activity)Activator.CreateInstance(a.GetType());
            fresh.Intent = a.Intent;
            lock (stack)
                stack[index] = fresh;
            if (!Create(fresh, state))
                return;
            if (wasResumed && fresh == Top)
                BringToFront(fresh);
            else
                Stop(fresh);
        }

        internal static void Rotate()
        {
            var config = Android.Content.Res.Resources.System.Configuration;
            config.Orientation = config.Orientation == Android.Content.Res.Orientation.Landscape
                ? Android.Content.Res.Orientation.Portrait : Android.Content.Res.Orientation.Landscape;
            foreach (var a in Stack)
            {
                var handled = a.GetType().GetCustomAttribute<ActivityAttribute>()?.ConfigurationChanges ?? 0;
                if (handled.HasFlag(ConfigChanges.Orientation))
                    a.OnConfigurationChanged(new Android.Content.Res.Configuration(config));
                else
                    Recreate(a);
            }
        }

        // ---- permissions ----

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            HostEnvironment.RunOnMain(() =>
            {
                var results = new Permission[permissions.Length];
                Ask(activity, permissions, results, 0, () => activity.OnRequestPermissionsResult(requestCode, permissions, results));
            });
        }

        static void Ask(Activity activity, string[] permissions, Permission[] results, int i, Action done)
        {
            for (; i < permissions.Length; i++)
            {
                string p = permissions[i];
                if (HostEnvironment.IsGranted(p))
                {
                    results[i] = Permission.Granted;
                    continue;
                }
                results[i] = Permission.Denied;
                if (HostEnvironment.HasManifest && !HostEnvironment.RequestedPermissions.Contains(p))
                {
                    HostEnvironment.Logcat("W/PermissionController: " + p + " is not requested in the manifest");
                    continue;
                }
                if (HostEnvironment.Denials(p) >= 2)
                    continue;
                int index = i;
                new AlertDialog.Builder(activity)
                    .SetTitle(LRPermission(p))
                    .SetCancelable(false)
                    .SetPositiveButton("Allow", (s, e) =>
                    {
                        HostEnvironment.Grant(p);
                        results[index] = Permission.Granted;
                        Ask(activity, permissions, results, index + 1, done);
                    })
                    .SetNegativeButton("Deny", (s, e) =>
                    {
                        HostEnvironment.Deny(p);
                        Ask(activity, permissions, results, index + 1, done);
                    })
                    .Create().Show();
                return;
            }
            done();
        }

        static string LRPermission(string p) => "Allow " + HostEnvironment.PackageName + " to use " + p.Substring(p.LastIndexOf('.') + 1) + "?";

        // ---- broadcasts ----

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver == null)
                return;
            lock (receivers)
                receivers.Add((context, receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receiver == null || receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        internal static void SendBroadcast(Context from, Intent intent)
        {
            var copy = new Intent(intent);
            string pkg = copy.Component?.PackageName ?? copy.Package;
            if (IsOwn(pkg))
            {
                if (copy.Component == null)
                {
                    List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> matching;
                    lock (receivers)
                        matching = receivers.Where(r => r.Filter.Matches(copy)).ToList();
                    foreach (var r in matching)
                        HostEnvironment.RunOnMain(() =>
                        {
                            bool still;
                            lock (receivers)
                                still = receivers.Contains(r);
                            if (still)
                                r.Receiver.OnReceive(r.Context, copy);
                        });
                }
                foreach (var t in AppReceivers().Where(t => copy.Component != null ? IsNamed(t, copy.Component)
                    : copy.Action != null && Filters(t).Any(f => f.Actions.Contains(copy.Action))))
                    HostEnvironment.RunOnMain(() => ((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(HostEnvironment.Application, copy));
            }
            bool foreign = !IsOwn(pkg) ? HostEnvironment.InstalledPackages.ContainsKey(pkg)
                : copy.Component == null && HostEnvironment.InstalledPackages.Values.Any(a => a.Contains(copy.Action));
            if (foreign)
                HostEnvironment.Output("(broadcast) " + copy);
        }

        // ---- services ----

        static Type AppService(Intent intent)
        {
            if (intent.Component != null)
                return IsOwn(intent.Component.PackageName) ? AppServices().FirstOrDefault(t => IsNamed(t, intent.Component)) : null;
            if (!IsOwn(intent.Package) || intent.Action == null)
                return null;
            return AppServices().FirstOrDefault(t => Filters(t).Any(f => f.Actions.Contains(intent.Action)));
        }

        // The installed package whose service answers the intent: by component class, or by action (within the package if one is set).
        static ComponentName ForeignService(Intent intent)
        {
            foreach (var p in HostEnvironment.InstalledPackages)
            {
                if (intent.Component != null)
                {
                    if (intent.Component.PackageName == p.Key)
                        return intent.Component;
                }
                else if ((intent.Package == null || intent.Package == p.Key) && p.Value.Contains(intent.Action))
                    return new ComponentName(p.Key, intent.Action);
            }
            return null;
        }

        static Service Running(Type type)
        {
            lock (services)
            {
                if (services.TryGetValue(type, out var s))
                    return s;
                s = (Service)Activator.CreateInstance(type);
                services[type] = s;
                s.OnCreate();
                return s;
            }
        }

        internal static ComponentName StartService(Context from, Intent intent)
        {
            var copy = new Intent(intent);
            var type = AppService(copy);
            if (type != null)
            {
                HostEnvironment.RunOnMain(() =>
                {
                    var s = Running(type);
                    lock (services)
                        started.Add(s);
                    s.OnStartCommand(copy, 0, ++startId);
                });
                return new ComponentName(HostEnvironment.PackageName, JavaName(type));
            }
            var foreign = ForeignService(copy);
            if (foreign != null)
                HostEnvironment.Output("(service) start " + copy);
            return foreign;
        }

        internal static bool StopService(Intent intent)
        {
            var type = AppService(intent);
            if (type != null)
            {
                Service s;
                lock (services)
                    services.TryGetValue(type, out s);
                if (s == null)
                    return false;
                HostEnvironment.RunOnMain(() => StopService(s));
                return true;
            }
            if (ForeignService(intent) == null)
                return false;
            HostEnvironment.Output("(service) stop " + intent);
            return true;
        }

        internal static void StopService(Service s)
        {
            lock (services)
            {
                started.Remove(s);
                if (bindings.Any(b => b.Service == s) || !services.Values.Contains(s))
                    return;
                services.Remove(s.GetType());
            }
            s.OnDestroy();
        }

        internal static bool BindService(Context from, Intent intent, IServiceConnection conn)
        {
            var copy = new Intent(intent);
            var type = AppService(copy);
            if (type != null)
            {
                HostEnvironment.RunOnMain(() =>
                {
                    var s = Running(type);
                    lock (services)
                        bindings.Add((conn, s, copy));
                    conn.OnServiceConnected(new ComponentName(HostEnvironment.PackageName, JavaName(type)), s.OnBind(copy));
                });
                return true;
            }
            var foreign = ForeignService(copy);
            if (foreign == null)
                return false;
            HostEnvironment.Output("(service) bind " + copy);
            lock (services)
                bindings.Add((conn, null, copy));
            HostEnvironment.RunOnMain(() => conn.OnServiceConnected(foreign, new Android.OS.Binder()));
            return true;
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            List<(IServiceConnection Conn, Service Service, Intent Intent)> gone;
            lock (services)
            {
                gone = bindings.Where(b => b.Conn == conn).ToList();
                if (gone.Count == 0)
                    throw new Java.Lang.IllegalArgumentException("Service not registered: " + conn);
                bindings.RemoveAll(b => b.Conn == conn);
            }
            foreach (var b in gone)
            {
                if (b.Service == null)
                {
                    HostEnvironment.Output("(service) unbind " + b.Intent);
                    continue;
                }
                bool last, isStarted;
                lock (services)
                {
                    last = !bindings.Any(x => x.Service == b.Service);
                    isStarted = started.Contains(b.Service);
                }
                if (last)
                {
                    b.Service.OnUnbind(b.Intent);
                    if (!isStarted)
                        StopService(b.Service);
                }
            }
        }
    }
}
