// Stand-in for Android.Content.PM of Mono.Android: the package manager over the app's manifest and the host's --package list.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, Receivers = 2, Services = 4, MetaData = 128, Permissions = 4096 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128,
        ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096, LayoutDirection = 8192,
        FontScale = 1073741824
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6,
        SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10, UserLandscape = 11, UserPortrait = 12,
        FullUser = 13, Locked = 14
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
    }

    public class ServiceInfo : PackageItemInfo
    {
    }

    public class ActivityInfo : PackageItemInfo
    {
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ServiceInfo ServiceInfo { get; set; }
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public IList<string> RequestedPermissions { get; set; }
        public IList<ServiceInfo> Services { get; set; }
    }

    // Own package from the manifest and the app's attributes; other packages from --package NAME[:action,...].
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == HostEnvironment.PackageName)
                return new PackageInfo
                {
                    PackageName = packageName,
                    VersionName = HostEnvironment.VersionName,
                    VersionCode = HostEnvironment.VersionCode,
                    RequestedPermissions = HostEnvironment.RequestedPermissions.ToList(),
                    Services = ActivityHost.AppServices().Select(t => new ServiceInfo { Name = ActivityHost.JavaName(t), PackageName = packageName }).ToList()
                };
            if (HostEnvironment.InstalledPackages.TryGetValue(packageName ?? "", out var actions))
                return new PackageInfo
                {
                    PackageName = packageName,
                    VersionName = "1.0",
                    VersionCode = 1,
                    RequestedPermissions = new List<string>(),
                    Services = actions.Select(a => new ServiceInfo { Name = a, PackageName = packageName }).ToList()
                };
            throw new NameNotFoundException(packageName);
        }

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) =>
            HostEnvironment.InstalledPackages.Keys.Prepend(HostEnvironment.PackageName).Select(p => GetPackageInfo(p, flags)).ToList();

        public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags) =>
            Resolve(intent, ActivityHost.AppServices()).Select(c => new ResolveInfo { ServiceInfo = new ServiceInfo { Name = c.Name, PackageName = c.PackageName } }).ToList();

        public IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, PackageInfoFlags flags) =>
            Resolve(intent, ActivityHost.AppReceivers()).Select(c => new ResolveInfo { ActivityInfo = new ActivityInfo { Name = c.Name, PackageName = c.PackageName } }).ToList();

        // App components naming the intent's component or whose [IntentFilter] has its action, then installed packages answering it.
        static IEnumerable<PackageItemInfo> Resolve(Intent intent, IEnumerable<Type> appComponents)
        {
            var result = new List<PackageItemInfo>();
            string pkg = intent.Component?.PackageName ?? intent.Package;
            if (pkg == null || pkg == HostEnvironment.PackageName)
                foreach (var t in appComponents)
                    if (intent.Component != null ? ActivityHost.IsNamed(t, intent.Component)
                        : intent.Action != null && ActivityHost.Filters(t).Any(f => f.Actions.Contains(intent.Action)))
                        result.Add(new PackageItemInfo { Name = ActivityHost.JavaName(t), PackageName = HostEnvironment.PackageName });
            foreach (var p in HostEnvironment.InstalledPackages)
                if (pkg == null || pkg == p.Key)
                    foreach (var a in p.Value)
                        if (intent.Component != null ? intent.Component.ClassName == a : a == intent.Action)
                            result.Add(new PackageItemInfo { Name = a, PackageName = p.Key });
            return result;
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName == HostEnvironment.PackageName && HostEnvironment.LauncherType != null)
                return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(new ComponentName(HostEnvironment.Application, HostEnvironment.LauncherType));
            if (packageName == null || !HostEnvironment.InstalledPackages.ContainsKey(packageName))
                return null;
            return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName);
        }
    }
}
