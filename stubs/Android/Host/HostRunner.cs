// Stand-in for the device boot and the user: parses the host options, starts the launcher activity, runs the main looper and the console commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Host
{
    public static class HostRunner
    {
        public static int Run(string[] args, Type launcherActivity)
        {
            var launch = new Intent(Intent.ActionMain);
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                    Option(args[i], i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("missing value for " + args[i]), launch);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("options: --manufacturer M --model M --display D --sdk N --storage DIR --data DIR --assets DIR --grant PERM,... "
                    + "--package NAME[:action,...] --no-connect NAME --action A --uri U --extra k=v --state k=v --sysprop k=v");
                return 2;
            }
            HostEnvironment.AppAssembly = launcherActivity.Assembly;
            string manifest = Path.Combine(HostEnvironment.BaseDir, "Properties", "AndroidManifest.xml");
            HostEnvironment.PackageName = launcherActivity.Assembly.GetName().Name.ToLowerInvariant();
            if (File.Exists(manifest))
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var root = XDocument.Load(manifest).Root;
                HostEnvironment.PackageName = (string)root.Attribute("package");
                HostEnvironment.VersionName = (string)root.Attribute(android + "versionName") ?? "1.0";
                HostEnvironment.RequestedPermissions = root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToList();
            }
            Directory.CreateDirectory(HostEnvironment.StorageDir);
            Directory.CreateDirectory(HostEnvironment.DataDir);
            Looper.PrepareMainLooper();
            var looper = Looper.MainLooper;
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                Java.Lang.Thread.DefaultUncaughtExceptionHandler?.UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException((Exception)e.ExceptionObject));
            HostEnvironment.Application = new Application();
            if (launch.Action == Intent.ActionMain)
                launch.AddCategory(Intent.CategoryLauncher);
            HostEnvironment.Application.StartActivity(launch.SetComponent(new ComponentName(HostEnvironment.Application, launcherActivity)).AddFlags(ActivityFlags.NewTask));
            new Thread(() => ReadCommands(looper)) { IsBackground = true, Name = "console" }.Start();
            bool dirty = true;
            while (true)
            {
                if (looper.RunNext(50))
                    dirty = true;
                if (dirty && !looper.HasDueWork)
                {
                    dirty = false;
                    PrintScreen();
                }
            }
        }

        static void Option(string name, string value, Intent launch)
        {
            var list = value.Split(new[] { ',', ':' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            var kv = value.Split('=', 2);
            var options = new Dictionary<string, Action>
            {
                ["--manufacturer"] = () => Build.Manufacturer = value,
                ["--model"] = () => Build.Model = value,
                ["--display"] = () => Build.Display = value,
                ["--sdk"] = () => Build.VERSION.SdkInt = int.TryParse(value, out int sdk) ? (BuildVersionCodes)sdk : throw new ArgumentException("--sdk needs a number"),
                ["--storage"] = () => HostEnvironment.StorageDir = Path.GetFullPath(value),
                ["--data"] = () => HostEnvironment.DataDir = Path.GetFullPath(value),
                ["--assets"] = () => HostEnvironment.AssetsDir = Path.GetFullPath(value),
                ["--grant"] = () => list.ForEach(HostEnvironment.Grant),
                ["--package"] = () => HostEnvironment.InstalledPackages[value.Split(':')[0]] = list.Skip(1).ToList(),
                ["--no-connect"] = () => HostEnvironment.NoConnect.Add(value),
                ["--action"] = () => launch.Action = value,
                ["--uri"] = () => launch.SetData(Android.Net.Uri.Parse(value)),
                ["--extra"] = () => launch.PutExtra(kv[0], kv[1]),
                ["--state"] = () => (ActivityHost.LaunchState ??= new Bundle()).PutString(kv[0], kv[1]),
                ["--sysprop"] = () => HostEnvironment.SystemProperties[kv[0]] = kv[1]
            };
            if ((name == "--extra" || name == "--state" || name == "--sysprop") && (kv.Length < 2 || kv[0] == ""))
                throw new ArgumentException(name + " needs key=value");
            (options.GetValueOrDefault(name) ?? throw new ArgumentException("unknown option " + name))();
        }

        internal static void PrintScreen()
        {
            try
            {
                Screen.PrintIfChanged();
            }
            catch (Exception e)
            {
                HostEnvironment.Logcat("E/Host: screen: " + e);
            }
        }

        static void ReadCommands(Looper looper)
        {
            while (true)
            {
                string line = Console.In.ReadLine()?.Trim() ?? "quit";
                if (line.Length == 0 || line.StartsWith('#'))
                    continue;
                var waited = Stopwatch.StartNew();
                while (!looper.IsIdle(300, 1500) && waited.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                var done = new ManualResetEventSlim();
                looper.Enqueue(() =>
                {
                    try
                    {
                        Execute(line);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                // a command that opened a modal dialog waits in a nested loop of the looper: go on with the next one
                while (!done.Wait(100) && !looper.IsIdle(300, 1500))
                {
                }
            }
        }

        static void Execute(string line)
        {
            var words = line.Split(' ', 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            var commands = new Dictionary<string, Action>
            {
                ["screen"] = () => HostEnvironment.Output(Screen.Render()),
                ["click"] = () => HostEnvironment.Output(Screen.Click(rest) ? null : "no such button: " + rest),
                ["type"] = () => HostEnvironment.Output(Screen.Type(rest) ? null : "no edit box"),
                ["scan"] = () => Screen.Scan(rest),
                ["key"] = () => Screen.Key(rest),
                ["back"] = Screen.Back,
                ["rotate"] = ActivityHost.Rotate,
                ["recreate"] = () => ActivityHost.Recreate(ActivityHost.Top),
                ["broadcast"] = () => HostEnvironment.Application.SendBroadcast(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(w => w.Split('=', 2))
                    .Where(kv => kv.Length == 2).Aggregate(new Intent(rest.Split(' ')[0]), (intent, kv) => intent.PutExtra(kv[0], kv[1]))),
                ["quit"] = () =>
                {
                    PrintScreen();
                    ActivityHost.Quit();
                    HostEnvironment.Exit(0);
                }
            };
            (commands.GetValueOrDefault(words[0]) ?? (() => HostEnvironment.Output("unknown command: " + line)))();
            PrintScreen();
        }
    }
}
