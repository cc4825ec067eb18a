/*
 * Checks how the example host picks a device class from the reported manufacturer and model, and
 * how it binds, downloads or declines a barcode scanner plugin. It also checks how key presses
 * become scans, and that the camera is used when no hardware scanner is found. Each test starts
 * its own host through Run or through Simphone, which adds the alps SIMPHONE identity to Run's
 * options. Screen text is followed with WaitFor, and device, scan and camera messages with
 * WaitForLog.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace MobileSMARTS.Tests
{
    // Hardware detection, scanner plugins, keys and scans.
    public class DeviceTests
    {
        /// <summary>
        /// Package name of the plugin chosen for the SIMPHONE; tests pass it as "nl:" plus this
        /// name, and the host later reports it as component "nl/" plus this name.
        /// </summary>
        const string N2S = "alnotor.com.plugin.newlandn2sbarcodescanner";

        /// <summary>
        /// Prepares a fresh folder and starts a host on it; a null pluginsUrl writes no
        /// ClientConfig.xml at all, so the host runs with no plugin download address.
        /// </summary>
        static HostProcess Run(string pluginsUrl, params string[] args)
        {
            var host = new HostProcess();
            // The HostProcess constructor creates only Storage and Data, so MainPath must exist
            // before ClientConfig.xml can be written into it.
            Directory.CreateDirectory(host.MainPath);
            if (pluginsUrl != null)
                File.WriteAllText(Path.Combine(host.MainPath, "ClientConfig.xml"),
                    $"<configuration><appSettings><add key=\"PluginsUrl\" value=\"{pluginsUrl}\"/></appSettings></configuration>");
            // Storage and camera are always granted after the caller's options, so startup
            // permission dialogs never stand between the host and the main form these tests wait
            // for.
            return host.Start(args.Append("--grant").Append("android.permission.WRITE_EXTERNAL_STORAGE,android.permission.CAMERA").ToArray());
        }

        // alps simphone takes the Newland plugin
        static HostProcess Simphone(string pluginsUrl, params string[] args) =>
            Run(pluginsUrl, args.Concat(new[] { "--manufacturer", "alps", "--model", "SIMPHONE" }).ToArray());

        /// <summary>
        /// Waits for the main form's Exit button before sending any key, then sends each key as its
        /// own command, for example "POUND canceled" followed by "1".
        /// </summary>
        static void Keys(HostProcess host, params string[] keys)
        {
            host.WaitFor("[Exit]");
            foreach (var k in keys)
                host.Send("key " + k);
        }

        /// <summary>
        /// A UROVO DT50X is detected as its own device class and shows no floating Scan button; the
        /// Exit confirmation is then dismissed with the CLEAR key, which brings back the main form.
        /// </summary>
        [Fact]
        public void KnownModelGetsItsVendorDeviceAndItsKeys()
        {
            using var host = Run(null, "--manufacturer", "UROVO", "--model", "DT50X");
            host.WaitFor("[Exit]");
            host.WaitForLog("Device: UrovoDT50MobileComputer");
            Assert.DoesNotContain("[Scan]", host.Output);
            host.Send("click Exit");
            host.WaitFor("Exit the application?");
            host.Send("key CLEAR");
            host.WaitFor("[Exit]");
        }

        /// <summary>
        /// The first host is disposed at the end of its using block before the second starts:
        /// without a plugin the device is plain Android, and with the SDK plugin package installed
        /// a service is bound and the plugin device is used.
        /// </summary>
        [Fact]
        public void UnknownDeviceGetsTheSdkPluginElseAPlainAndroidDevice()
        {
            using (var host = Run(null, "--manufacturer", "acme", "--model", "x1"))
                host.WaitForLog("Device: AndroidMobileComputer");
            using (var host = Run(null, "--manufacturer", "acme", "--model", "x1", "--package", "sdk:com.alnotor.intent.barcodeSdkDevicePlugin"))
            {
                host.WaitFor("(service) bind");
                host.WaitForLog("Device: PluginBarcodeMobileComputer");
            }
        }

        /// <summary>
        /// The output must contain both the bind for N2S and an earlier stop with no action on the
        /// same component before the plugin device is logged.
        /// </summary>
        [Fact]
        public void InstalledPluginIsStoppedThenBound()
        {
            using var host = Simphone(null, "--package", "nl:" + N2S);
            host.WaitFor("(service) bind " + N2S + " component=nl/" + N2S);
            Assert.Contains("(service) stop (no action) component=nl/" + N2S, host.Output);
            host.WaitForLog("Device: PluginBarcodeMobileComputer");
        }

        /// <summary>
        /// Neither the SDK plugin nor N2S connects (--no-connect nl), so the failure dialog is
        /// awaited for up to 60 seconds instead of the default 30; Yes opens the support page
        /// through a VIEW intent.
        /// </summary>
        [Fact]
        public void PluginNeverConnectingOffersHelpAfterTheTimeout()
        {
            // its SDK plugin does not connect either: the Splash waits 10 s for it
            using var host = Simphone(null, "--package", "nl:com.alnotor.intent.barcodeSdkDevicePlugin," + N2S, "--no-connect", "nl");
            host.WaitFor("Failed to run integration plugin", 60);
            host.Send("click Yes");
            host.WaitFor("VIEW https://help.example/support/70235/");
            // alps n7000r loads its plugin while the device is detected
            using var n7000r = Run(null, "--manufacturer", "alps", "--model", "N7000R", "--package", "nl:alnotor.com.plugin.newlandn7000rbarcodescanner", "--no-connect", "nl");
            n7000r.WaitFor("Failed to run integration plugin", 60);
        }

        /// <summary>
        /// The listener answers exactly one request, on a pool thread, and records its path; the
        /// second host points at port 19202, where nothing listens, so its download cannot finish.
        /// </summary>
        [Fact]
        public void MissingPluginIsDownloadedFromPluginsUrl()
        {
            using var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:19201/");
            server.Start();
            string asked = null;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var c = server.GetContext();
                asked = c.Request.Url.AbsolutePath;
                // Two bytes are enough for a response body; the test checks only which path was
                // asked for and that the package-archive install intent follows.
                c.Response.OutputStream.Write(new byte[] { 80, 75 });
                c.Response.Close();
            });
            using (var host = Simphone("http://127.0.0.1:19201"))
            {
                host.WaitFor("Download?");
                host.Send("click Yes");
                host.WaitFor("application/vnd.android.package-archive");
                Assert.Equal("/com.alnotor.android.MobileSMARTS.v3.Newland.apk", asked);
            }
            using (var host = Simphone("http://127.0.0.1:19202"))
            {
                host.WaitFor("Download?");
                host.Send("click Yes");
                host.WaitFor("Plugin download is not completed");
            }
        }

        /// <summary>
        /// The system property picks the plugin: ro.jiebao.version=V1_SOFT binds the DT92 service,
        /// and any other property, here ro.other=1, binds the dt92_3680 service.
        /// </summary>
        [Theory]
        [InlineData("ro.jiebao.version=V1_SOFT", "com.alnotor.barcoding.DT92BarcodeService")]
        [InlineData("ro.other=1", "alnotor.com.plugin.dt92_3680BarcodeService")]
        public void JiebaoPluginFollowsItsSystemProperty(string property, string plugin)
        {
            using var host = Run(null, "--manufacturer", "jb", "--model", "ht380k", "--sysprop", property, "--package", "jb:" + plugin);
            host.WaitFor("(service) bind " + plugin);
        }

        /// <summary>
        /// With no plugin package installed, the SIMPHONE offers a download; answering No must
        /// still reach the main form, with the plain Android device.
        /// </summary>
        [Fact]
        public void DeclinedPluginGoesOnWithThePlainDevice()
        {
            using var host = Simphone(null);
            host.WaitFor("Download?");
            host.Send("click No");
            host.WaitFor("[Exit]");
            host.WaitForLog("Device: AndroidMobileComputer");
        }

        /// <summary>
        /// Keys marked canceled still count: on the SIMPHONE, "POUND canceled", "1" and DPAD_CENTER
        /// give the scan "#1"; on the GlobalPOS C5000, "B canceled" and "ENTER canceled" give "b".
        /// </summary>
        [Fact]
        public void CancelledKeysGoThroughTheKeyboardStrategy()
        {
            using (var host = Simphone(null, "--package", "nl:" + N2S))
            {
                Keys(host, "POUND canceled", "1", "DPAD_CENTER");
                host.WaitForLog("Scan: #1");
            }
            using (var host = Run(null, "--manufacturer", "qualcomm", "--model", "C5000", "--package", "gp:alnotor.com.plugin.globalposbarcodescanner"))
            {
                Keys(host, "B canceled", "ENTER canceled");
                host.WaitForLog("Scan: b");
            }
        }

        /// <summary>
        /// The scanned WIFI string carries the network name, type and password; the form shows the
        /// network name, and Connect must be both shown and logged.
        /// </summary>
        [Fact]
        public void WiFiBarcodeOpensTheConnectionForm()
        {
            using var host = Run(null);
            host.WaitFor("[Exit]");
            host.Send("scan WIFI:S:Office;T:WPA;P:secret;;");
            host.WaitFor("Network: Office");
            host.Send("click Connect");
            host.WaitFor("Connected");
            host.WaitForLog("connected to \"Office\"");
        }

        /// <summary>
        /// With no hardware scanner, the main form has the floating Scan button; back turns the
        /// camera off and leaves the main form in place.
        /// </summary>
        [Fact]
        public void WithoutHardwareScannerTheFloatingButtonScansWithTheCamera()
        {
            using var host = Run(null);
            host.WaitFor("[Scan]");
            host.Send("click Scan");
            host.WaitForLog("Camera scanner on");
            host.Send("back");
            host.WaitForLog("Camera scanner off");
            Assert.Contains("[Exit]", host.Output);
        }

        /// <summary>
        /// Inside the Inventory form, the BACK key must first stop the camera; only a second BACK,
        /// after the form has been shown again, returns to the Inventory menu.
        /// </summary>
        [Fact]
        public void BackKeyTurnsTheCameraOffBeforeItLeavesTheForm()
        {
            using var host = Run(null);
            host.WaitFor("[Inventory]");
            ApplicationsTests.Do(host, "click Inventory", "Count the goods");
            host.Send("click Scan");
            host.WaitForLog("Camera scanner on");
            host.Send("key BACK");
            host.WaitForLog("Camera scanner off");
            ApplicationsTests.Do(host, "screen", "Count the goods", "key BACK", "[Inventory]");
        }
    }
}
