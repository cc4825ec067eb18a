/*
 * Each test prepares a folder holding a ClientConfig.xml and a shared-preferences file with the
 * autoRun flag, starts the program, and waits for the main form's [Exit] button. It then sends
 * broadcasts and other commands, and counts text in the output or log. Settle gives delayed
 * effects time to happen before counting, so assertions that something did not happen depend on
 * it.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MobileSMARTS.Tests
{
    // Boot autostart, kiosk, crash restart, receivers, diagnostics.
    public class AutostartKioskTests
    {
        /// <summary>
        /// These are the same two permissions that ApplicationsTests.Start grants.
        /// </summary>
        static readonly string[] Granted = { "--grant", "android.permission.WRITE_EXTERNAL_STORAGE,android.permission.CAMERA" };
        const string Boot = "broadcast android.intent.action.BOOT_COMPLETED";
        const string Usb = "broadcast android.hardware.usb.action.USB_STATE connected=true";
        /// <summary>
        /// Passed as a --package value. The tests expect the media-scan request for
        /// ClientConfig.xml to appear in the output.
        /// </summary>
        const string Media = "media:android.intent.action.MEDIA_SCANNER_SCAN_FILE";

        static string Prefs(HostProcess h) => Path.Combine(h.Data, "shared_prefs", "com.alnotor.android.MobileSMARTS.v3_preferences.xml");

        static HostProcess Folder(bool autoRun, string clientConfig = "")
        {
            var root = new HostProcess();
            Directory.CreateDirectory(root.MainPath);
            // The clientConfig text goes raw inside <configuration>, so callers pass whole
            // sections such as <appSettings> or <android>.
            File.WriteAllText(Path.Combine(root.MainPath, "ClientConfig.xml"), "<configuration>" + clientConfig + "</configuration>");
            Directory.CreateDirectory(Path.GetDirectoryName(Prefs(root)));
            // bool.ToString gives "True" or "False", so it is lowered to the "true"/"false" form
            // of the preferences XML.
            File.WriteAllText(Prefs(root), $"<map><boolean name=\"autoRun\" value=\"{autoRun.ToString().ToLower()}\" /></map>");
            return root;
        }

        static HostProcess StartMain(HostProcess root, params string[] args)
        {
            var host = root.Start(Granted.Concat(args).ToArray());
            host.WaitFor("[Exit]");
            return host;
        }

        /// <summary>
        /// This counts the pieces minus one. For example, "a x b x" split on "x" gives three
        /// pieces, so the count is 2.
        /// </summary>
        static int Count(string text, string what) => text.Split(what).Length - 1;

        static void Settle(HostProcess host)
        {
            // It waits a fixed 1.5 s, then makes a screen round trip, so late reactions are logged
            // before the caller counts.
            Thread.Sleep(1500);
            host.Send("screen");
            host.WaitFor("[Exit]");
        }

        [Fact]
        public void BootWithAutoRunStartsBaseFormOnce()
        {
            using var host = StartMain(Folder(true));
            host.Send(Boot);
            // the second main form looks like the first, and the host prints no screen twice: read the log
            Assert.True(SpinWait.SpinUntil(() => Count(host.Log, "FormStack: show MainForm") == 2, 30000), host.Log);
            // The second boot broadcast must not start another instance: the start count stays 2,
            // one from the launch and one from the first boot.
            host.Send(Boot);
            Settle(host);
            Assert.Equal(2, Count(host.Log, "SMARTS 3.3.0.0 started"));
        }

        [Fact]
        public void BootWithoutAutoRunStartsNothing()
        {
            using var host = StartMain(Folder(false));
            host.Send(Boot);
            Settle(host);
            Assert.Equal(1, Count(host.Log, "SMARTS 3.3.0.0 started"));
        }

        [Fact]
        public void KioskDeviceIsLockedLandscapeWithoutBarsAndPingedUntilExit()
        {
            // The test expects this device profile to be treated as a kiosk: landscape, no demo
            // warehouse, monitor pings and the lock on.
            using var host = StartMain(Folder(true), "--manufacturer", "newland", "--model", "nq1000");
            Assert.Contains("(orientation) Landscape", host.Output);
            Assert.DoesNotContain("Demo warehouse", host.Output);
            host.WaitForLog("MonitorService ping");
            Assert.Contains("MSMonitorService started", host.Log);
            Assert.Contains("Kiosk lock mode on", host.Log);
            StartupPermissionTests.Click(host, "Exit", "Yes");
            Assert.True(host.WaitForExit());
            // The pinger and the kiosk lock are expected to stop only after the process exits.
            host.WaitForLog("IntentPinger stopped");
            Assert.Contains("Kiosk lock mode off", host.Log);
        }

        [Fact]
        public void KioskSettingLocksAnOrdinaryDevice()
        {
            using var host = StartMain(Folder(false, "<appSettings><add key=\"kiosk\" value=\"true\"/></appSettings>"));
            host.WaitForLog("Kiosk lock mode on");
        }

        [Fact]
        public void LockTaskHelperResultStoresLockAcquired()
        {
            // The --package value registers the install helper, and the program is expected to
            // broadcast to it at start.
            using var host = StartMain(Folder(false), "--package", "com.alnotor.installhelper:alnotor.InstallHelper");
            Assert.Contains("(broadcast) alnotor.InstallHelper component=com.alnotor.installhelper/", host.Output);
            // False is sent first, so lockAcquired must be absent from the preferences, and must
            // appear only after the true result.
            foreach (var flag in new[] { false, true })
            {
                host.Send("broadcast alnotor.InstallHelper.Result resultFlag=" + flag);
                Settle(host);
                Assert.Equal(flag, File.ReadAllText(Prefs(host)).Contains("lockAcquired"));
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void UncaughtExceptionFinishesWithCode2OrRestartsWithAutoRun(bool autoRun)
        {
            var root = Folder(autoRun);
            // a file where the app makes a folder: the start fails, then a start thread throws
            File.WriteAllText(Path.Combine(root.MainPath, "ExchangeCache"), "");
            using var host = root.Start(Granted);
            Assert.True(host.WaitForExit());
            Assert.Equal(2, host.ExitCode);
            Assert.Contains("UncaughtException", host.Log);
            // A restart alarm for BaseForm is expected only when autoRun is on, while exit code 2
            // is expected in both cases.
            Assert.Equal(autoRun, host.Output.Contains("(alarm) (no action) component=com.alnotor.android.MobileSMARTS.v3/alnotor.warehouse.compact.BaseForm"));
        }

        [Fact]
        public void ReceiversFollowScreenUsbAndNetwork()
        {
            using var host = StartMain(Folder(false), "--package", Media);
            host.Send("broadcast android.intent.action.SCREEN_OFF");
            host.Send("broadcast android.intent.action.SCREEN_ON");
            host.Send("broadcast android.net.conn.CONNECTIVITY_CHANGE noConnectivity=true");
            // The USB broadcast also triggers the media scan whose output line the next wait looks
            // for.
            host.Send(Usb);
            host.WaitFor("SCAN_FILE file://" + host.MainPath + "/ClientConfig.xml");
            Assert.Contains("Screen Off!", host.Log);
            Assert.Contains("Screen On!", host.Log);
            Assert.Contains("network connected False", host.Log);
            Assert.Contains("usbConnected True", host.Log);
        }

        [Fact]
        public void UsbMediaScanRunsAtMostOnceIn30Seconds()
        {
            using var host = StartMain(Folder(false), "--package", Media);
            host.Send(Usb);
            host.WaitFor("ClientConfig.xml");
            int scans = Count(host.Output, "ClientConfig.xml");
            // A second USB broadcast inside 30 seconds must add no scan lines.
            host.Send(Usb);
            Settle(host);
            Assert.Equal(scans, Count(host.Output, "ClientConfig.xml"));
        }

        [Fact]
        public void OnDestroyUnregistersTheReceivers()
        {
            using var host = StartMain(Folder(false));
            // After recreate, one SCREEN_OFF must be logged exactly once. A second line would mean
            // the previous activity's receiver was still registered.
            host.Send("recreate");
            host.WaitFor("[Exit]");
            host.Send("broadcast android.intent.action.SCREEN_OFF");
            Settle(host);
            Assert.Equal(1, Count(host.Log, "Screen Off!"));
        }

        [Fact]
        public void DebugSettingLogsBuildAndPrinterModelsAreCopiedOnce()
        {
            // The debug key sits in the <android> section and is expected to log build details
            // such as the model.
            using var host = StartMain(Folder(false, "<android><add key=\"debug\" value=\"true\"/></android>"));
            string models = Path.Combine(host.MainPath, "PrinterModels.xml");
            host.WaitForLog("Model = ");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(models), 5000));
            // The copy is edited and the activity recreated. The edit must survive, so the models
            // file is copied only when it is missing.
            File.WriteAllText(models, "edited");
            host.Send("recreate");
            host.WaitFor("[Exit]");
            Settle(host);
            Assert.Equal("edited", File.ReadAllText(models));
        }
    }
}
