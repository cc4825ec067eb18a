// Stand-in for the device boot and the user: parses the host options, starts the launcher activity, runs the main looper and the console commands.
using System;
using System.Collections.Generic;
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
        const int SettleMillis = 300;
        const int SoonMillis = 1500;
        const int MaxWaitMillis = 5000;
        static volatile bool endOfInput;

        public static int Run(string[] args, Type launcherActivity)
        {
            var launch = new Intent();
            try
            {
                ParseOptions(args, launch);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("options: --manufacturer M --model M --display D --sdk N --storage DIR --data DIR --grant PERM,... "
                    + "--package NAME[:action,...] --action A --uri U --extra k=v --sysprop k=v");
                return 2;
            }
            HostEnvironment.AppAssembly = launcherActivity.Assembly;
            HostEnvironment.LauncherType = launcherActivity;
            ReadManifest();
            Directory.CreateDirectory(HostEnvironment.StorageDir);
            Directory.CreateDirectory(HostEnvironment.DataDir);

            Looper.PrepareMainLooper();
            var looper = Looper.MainLooper;
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
                if (handler != null && e.ExceptionObject is Exception ex)
                    handler.UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException(ex));
            };
            HostEnvironment.Application = new Application();
            HostEnvironment.Application.OnCreate();

            launch.Action ??= Intent.ActionMain;
            if (launch.Action == Intent.ActionMain)
                launch.AddCategory(Intent.CategoryLauncher);
            launch.SetComponent(new ComponentName(HostEnvironment.Application, launcherActivity));
            launch.AddFlags(ActivityFlags.NewTask);
            HostEnvironment.Application.StartActivity(launch);

            var reader = new Thread(() => ReadCommands(looper)) { IsBackground = true, Name = "console" };
            reader.Start();

            bool dirty = true;
            while (true)
            {
                if (looper.RunNext(50) > 0)
                    dirty = true;
                if (dirty && !looper.HasDueWork)
                {
                    dirty = false;
                    PrintScreen();
                }
                if (endOfInput && looper.IsIdle(SettleMillis, SoonMillis))
                {
                    PrintScreen();
                    HostEnvironment.Exit(0);
                }
            }
        }

        static void ParseOptions(string[] args, Intent launch)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                if (i + 1 >= args.Length)
                    throw new ArgumentException("missing value for " + name);
                string value = args[++i];
                switch (name)
                {
                    case "--manufacturer":
                        Build.Manufacturer = value;
                        break;
                    case "--model":
                        Build.Model = value;
                        break;
                    case "--display":
                        Build.Display = value;
                        break;
                    case "--sdk":
                        if (!int.TryParse(value, out int sdk))
                            throw new ArgumentException("--sdk needs a number");
                        Build.VERSION.SdkInt = (BuildVersionCodes)sdk;
                        break;
                    case "--storage":
                        HostEnvironment.StorageDir = Path.GetFullPath(value);
                        break;
                    case "--data":
                        HostEnvironment.DataDir = Path.GetFullPath(value);
                        break;
                    case "--grant":
                        foreach (var p in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                            HostEnvironment.Grant(p);
                        break;
                    case "--package":
                        var parts = value.Split(':', 2);
                        HostEnvironment.InstalledPackages[parts[0]] = parts.Length > 1
                            ? parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() : new List<string>();
                        break;
                    case "--action":
                        launch.Action = value;
                        break;
                    case "--uri":
                        launch.SetData(Android.Net.Uri.Parse(value));
                        break;
                    case "--extra":
                        var kv = KeyValue(value, name);
                        launch.PutExtra(kv.Key, kv.Value);
                        break;
                    case "--sysprop":
                        var prop = KeyValue(value, name);
                        HostEnvironment.SystemProperties[prop.Key] = prop.Value;
                        break;
                    default:
                        throw new ArgumentException("unknown option " + name);
                }
            }
        }

        static KeyValuePair<string, string> KeyValue(string text, string option)
        {
            int eq = text.IndexOf('=');
            if (eq <= 0)
                throw new ArgumentException(option + " needs key=value");
            return new KeyValuePair<string, string>(text.Substring(0, eq), text.Substring(eq + 1));
        }

        static void ReadManifest()
        {
            string file = Path.Combine(HostEnvironment.BaseDir, "Properties", "AndroidManifest.xml");
            if (!File.Exists(file))
            {
                HostEnvironment.PackageName = HostEnvironment.AppAssembly.GetName().Name.ToLowerInvariant();
                return;
            }
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(file).Root;
            HostEnvironment.HasManifest = true;
            HostEnvironment.PackageName = (string)root.Attribute("package");
            HostEnvironment.VersionName = (string)root.Attribute(android + "versionName") ?? "1.0";
            HostEnvironment.VersionCode = int.TryParse((string)root.Attribute(android + "versionCode"), out int code) ? code : 1;
            HostEnvironment.RequestedPermissions = root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToList();
            foreach (var p in root.Descendants("provider"))
                HostEnvironment.ProviderAuthorities.AddRange(((string)p.Attribute(android + "authorities") ?? "").Split(';'));
        }

        static void PrintScreen()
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

        // Each command waits until the app has settled, then runs on the main looper.
        static void ReadCommands(Looper looper)
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                WaitIdle(looper);
                using (var done = new ManualResetEventSlim())
                {
                    string command = line;
                    looper.Enqueue(() =>
                    {
                        try
                        {
                            Execute(command);
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, 0, null, null);
                    done.Wait();
                }
            }
            WaitIdle(looper);
            endOfInput = true;
            looper.Wake();
        }

        static void WaitIdle(Looper looper)
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!looper.IsIdle(SettleMillis, SoonMillis) && waited.ElapsedMilliseconds < MaxWaitMillis)
                Thread.Sleep(20);
        }

        static void Execute(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "screen":
                    HostEnvironment.Output(Screen.Render());
                    break;
                case "click":
                    if (!Screen.Click(rest))
                        HostEnvironment.Output("no such button: " + rest);
                    break;
                case "type":
                    if (!Screen.Type(rest))
                        HostEnvironment.Output("no edit box");
                    break;
                case "scan":
                    Screen.Scan(rest);
                    break;
                case "key":
                    Screen.Key(rest);
                    break;
                case "back":
                    Screen.Back();
                    break;
                case "rotate":
                    ActivityHost.Rotate();
                    break;
                case "recreate":
                    var top = HostEnvironment.TopActivity;
                    if (top != null)
                        ActivityHost.Recreate(top);
                    break;
                case "broadcast":
                    var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        HostEnvironment.Output("usage: broadcast ACTION [k=v ...]");
                        break;
                    }
                    var intent = new Intent(words[0]);
                    foreach (var w in words.Skip(1))
                    {
                        int eq = w.IndexOf('=');
                        if (eq > 0)
                            intent.PutExtra(w.Substring(0, eq), w.Substring(eq + 1));
                    }
                    HostEnvironment.Application.SendBroadcast(intent);
                    break;
                case "quit":
                    PrintScreen();
                    HostEnvironment.Exit(0);
                    break;
                default:
                    HostEnvironment.Output("unknown command: " + line);
                    break;
            }
            PrintScreen();
        }
    }
}
