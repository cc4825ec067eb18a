using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace MobileSMARTS.Tests
{
    public class UpdateTests
    {
        const string Offer = "The app update from version 3.3.0.0 to 3.4.0.0 is available. Download and update now?";

        [Fact]
        public void NewerVersionIsOfferedDespiteTheLicenceAndYesDownloadsOverHttpWithProgressThenInstalls()
        {
            using var server = Serve(19401);
            using var host = Host("<update version='3.4.0.0' filePath='http://127.0.0.1:19401/app.apk'/>");
            host.WaitFor(Offer);
            host.Send("click Yes");
            // The percent sign shows that download progress was reported at least once.
            host.WaitFor("%");
            host.WaitFor("(intent) android.intent.action.VIEW");
            Assert.Contains("Updates/update.apk type=application/vnd.android.package-archive", host.Output);
            // The file's length must equal the 200000 bytes that Serve sends for /app.apk.
            Assert.Equal(200000, new FileInfo(Updates(host, "update.apk")).Length);
        }

        [Fact]
        public void OfferFoundWhileTheSplashIsOnTopWaitsForTheMainActivityAndNoRemembersTheVersion()
        {
            // Writing Updates/x only creates the Updates folder, so the first check logs that no
            // description list exists.
            using var host = Start("Updates/x", "");
            host.WaitForLog("No update description list");
            File.WriteAllText(Updates(host, "Updates.xml"), "<updates><update version='3.4.0.0' filePath='Updates.xml'/></updates>");
            // The recreate runs the check again, now with the newer version available.
            host.Send("recreate");
            host.WaitFor(Offer);
            // The offer must be logged after the last MainApp.Resume() and exactly once.
            Assert.True(host.Log.LastIndexOf("MainApp.Resume()") < host.Log.IndexOf("MessageBox: Updating"), "shown before the resume");
            Assert.Single(host.Log.Split('\n'), l => l.Contains("MessageBox: Updating"));
            host.Send("click No");
            host.Send("quit");
            host.WaitForExit();
            // Preferences are searched in every XML file under Data, because the test doesn't fix
            // which file stores the declined version.
            var prefs = Directory.GetFiles(host.Data, "*.xml", SearchOption.AllDirectories).Select(File.ReadAllText);
            Assert.Contains(prefs, p => p.Contains("name=\"LastCheckUpdateVersion\">3.4.0.0<"));
        }

        [Fact]
        public void ForcedUpdateIsDownloadedWithoutCancel()
        {
            // filePath points at Updates.xml itself, so the downloaded update.apk must be a copy
            // of it, as the final assertion checks.
            using var host = Host("<update version='3.5.0.0' filePath='Updates.xml' forced='true'/>");
            host.WaitFor("A forced update to version 3.5.0.0 will be downloaded");
            host.Send("click OK");
            host.WaitFor("(intent) android.intent.action.VIEW");
            Assert.DoesNotContain("[Cancel]", host.Output);
            Assert.Equal(File.ReadAllText(Updates(host, "Updates.xml")), File.ReadAllText(Updates(host, "update.apk")));
        }

        [Fact]
        public void NoNewerVersionSaysSo()
        {
            using var host = Host("<update version='3.3.0.0' filePath='Updates.xml'/>");
            host.WaitFor("New app version not found.");
        }

        [Fact]
        public void EachNewerInstalledPluginIsAskedAndYesInstallsThatOne()
        {
            // Only packages a and b are installed, so Plugin C is never offered; No skips A, and
            // Yes on B downloads exactly one update file.
            using var host = Host("<update productName='Plugin A' packageName='a' version='2.0' filePath='Updates.xml'/>"
                + "<update productName='Plugin B' packageName='b' version='2.0' filePath='Updates.xml'/>"
                + "<update productName='Plugin C' packageName='c' version='2.0' filePath='Updates.xml'/>", "--package", "a", "--package", "b");
            host.WaitFor("Plugin A");
            host.Send("click No");
            host.WaitFor("Plugin B");
            host.Send("click Yes");
            host.WaitFor("(intent) android.intent.action.VIEW");
            Assert.Single(Directory.GetFiles(Path.Combine(host.MainPath, "Updates"), "update*.apk"));
            Assert.DoesNotContain("Plugin C", host.Output);
        }

        [Fact]
        public void FailedDownloadIsReported()
        {
            using var server = Serve(19402);
            // /none.apk gets a 404 from Serve; the second host has an entry with no filePath at
            // all, and both must report the same download error.
            using var host = Host("<update version='3.4.0.0' filePath='http://127.0.0.1:19402/none.apk'/>");
            host.WaitFor(Offer);
            host.Send("click Yes");
            host.WaitFor("Error downloading an application update file.");
            using var noFile = Host("<update version='3.4.0.0'/>");
            noFile.WaitFor(Offer);
            noFile.Send("click Yes");
            noFile.WaitFor("Error downloading an application update file.");
        }

        [Fact]
        public void SlowConnectionCheckOnTheUiThreadShowsTheServerWaitUntilItEnds()
        {
            using var server = Serve(19403);
            // The cached instance points the app at Serve's port; the first request to "/" in the
            // run is answered at once, and the one after Retry waits 9 s, which keeps the server
            // wait message on screen.
            using var run = Start("ExchangeCache/srv.xml", "<AppInstanceInfo><Id>srv</Id><Name>Srv</Name>"
                + "<AppTypeId>MobileSMARTS.Warehouse</AppTypeId><MSServerAddress>127.0.0.1:19403</MSServerAddress></AppInstanceInfo>");
            run.WaitFor("http://127.0.0.1:19403: answers");
            run.Send("click Retry");
            run.WaitFor("Waiting for a response from the server. Please wait...");
            run.WaitFor("http://127.0.0.1:19403: answers");
            run.Send("screen");
            run.WaitFor("answers");
            // The last screen dump (the text after the last "== " header) must no longer show the
            // wait message once the answer has arrived.
            Assert.DoesNotContain("Please wait...", run.Output.Substring(run.Output.LastIndexOf("== ")));
            run.WaitForLog("ActionBar: animation stopped");
        }

        static HostProcess Start(string file, string text, params string[] args)
        {
            var host = new HostProcess();
            // The parent folder of the seeded file must exist before it is written, for example
            // MainPath/Updates for "Updates/Updates.xml".
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(host.MainPath, file)));
            File.WriteAllText(Path.Combine(host.MainPath, file), text);
            return host.Start(args.Concat(new[] { "--grant", "android.permission.WRITE_EXTERNAL_STORAGE,android.permission.CAMERA" }).ToArray());
        }

        static HostProcess Host(string updates, params string[] args) => Start("Updates/Updates.xml", "<updates>" + updates + "</updates>", args);

        static string Updates(HostProcess host, string file) => Path.Combine(host.MainPath, "Updates", file);

        /// <summary>
        /// Counts requests to "/" across every listener made by Serve during the test run.
        /// </summary>
        static int hits;

        // Serves "/" (after the first time) after a delay, "/app.apk" in two halves, anything else 404.
        static HttpListener Serve(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // The loop ends when GetContext throws HttpListenerException; the thread is a
                    // background thread, so it does not keep the test process alive.
                    try { c = listener.GetContext(); } catch (HttpListenerException) { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        var path = c.Request.Url.AbsolutePath;
                        // Only "/" and "/app.apk" are answered with 200, and every other path with
                        // 404.
                        c.Response.StatusCode = path == "/" || path == "/app.apk" ? 200 : 404;
                        c.Response.ContentLength64 = path == "/app.apk" ? 200000 : 0;
                        // The && means only requests to "/" increment hits: the first one (hits
                        // becomes 1) is answered at once, and every later one (2, 3, …) sleeps for
                        // 9000 ms first.
                        Thread.Sleep(path == "/" && Interlocked.Increment(ref hits) > 1 ? 9000 : 0);
                        // Writes two 100000-byte blocks, sleeping 1500 ms after each one, which
                        // matches the 200000-byte length declared above and gives time for
                        // progress to show.
                        for (int i = 0; path == "/app.apk" && i < 2; i++, Thread.Sleep(1500))
                            c.Response.OutputStream.Write(new byte[100000]);
                        c.Response.Close();
                    });
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
