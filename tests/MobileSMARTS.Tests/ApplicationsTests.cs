/*
 * Each test builds an app folder on disk, starts the program with camera and storage permissions
 * granted, and drives it by sending text commands and waiting for text to appear in its output.
 * Each app gets two files: an ExchangeCache/<id>.xml entry and a Documents/<id>/Environment.xml.
 * Env and Op build the environment XML, and App chains calls so several apps share one
 * HostProcess. Do runs command-and-expected-text pairs in order. Serve answers HTTP on a local
 * port from a list of paths and bodies, and appends each requested path to the static Asked field.
 * Asked is shared by every server thread and never cleared, so tests only check that it contains a
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace MobileSMARTS.Tests
{
    // Applications, login, warehouses, handler workflows and the main form.
    public class ApplicationsTests
    {
        /// <summary>
        /// The tests expect two login paths. Ann has password 'p' and two warehouses, so logging in
        /// as her asks for the password and then a warehouse. Bob has no password and one
        /// warehouse, so he reaches "User: Bob" with no further prompts.
        /// </summary>
        internal const string Ann = "<User Id='1' Name='Ann' Password='p' Group='G'><Warehouse Id='1'/><Warehouse Id='2'/></User>";
        internal const string Bob = "<User Id='2' Name='Bob' Group='G'><Warehouse Id='1'/></User>";

        /// <summary>
        /// The handlers text is pasted raw into the Environment start tag, so "OnLogin='L'" gives
        /// &lt;Environment OnLogin='L'&gt;. Warehouses W1 and W2 and group G, with
        /// OnStartHandlerName 'U' and document type Doc, are the same in every environment.
        /// </summary>
        internal static string Env(string users, string ops = "", string handlers = "") =>
            $"<Environment {handlers}><Users>{users}</Users><Warehouses><Warehouse Id='1' Name='W1'/><Warehouse Id='2' Name='W2'/></Warehouses>"
            + $"<Groups><Group Name='G' OnStartHandlerName='U'><DocumentType Name='Doc'/></Group></Groups><Operations>{ops}</Operations></Environment>";

        /// <summary>
        /// The default step relies on its quote closing the Name attribute: "step'
        /// Interactive='true" yields &lt;Action Name='step' Interactive='true'/&gt;. A plain value
        /// such as "b1" yields a non-interactive &lt;Action Name='b1'/&gt;.
        /// </summary>
        internal static string Op(string name, string step = "step' Interactive='true", string type = "") =>
            $"<Operation Name='{name}' DocumentType='{type}'><Action Name='{step}'/></Operation>";

        // ExchangeCache entry (+ extra elements) and Environment.xml
        internal static HostProcess App(HostProcess dir, string id, string env, string info = "")
        {
            // A null dir makes a new HostProcess, so in App(App(null, "A", ...), "B", ...) the
            // inner call creates the folder and the outer call adds B to it.
            dir ??= new HostProcess();
            Directory.CreateDirectory(Path.Combine(dir.MainPath, "Documents", id));
            Directory.CreateDirectory(Path.Combine(dir.MainPath, "ExchangeCache"));
            // The info text goes inside AppInstanceInfo, for example
            // "<AppTypeId>Other</AppTypeId>" or "<MSServerAddress>...</MSServerAddress>".
            File.WriteAllText(Path.Combine(dir.MainPath, "ExchangeCache", id + ".xml"), $"<AppInstanceInfo><Id>{id}</Id><Name>App {id}</Name>{info}</AppInstanceInfo>");
            // With a null env, no Environment.xml is written. Any other text is written as given,
            // even text that is not XML, such as "broken".
            if (env != null)
                File.WriteAllText(Path.Combine(dir.MainPath, "Documents", id, "Environment.xml"), env);
            return dir;
        }

        /// <summary>
        /// The permission grant always comes first, ahead of the caller's arguments.
        /// </summary>
        internal static HostProcess Start(HostProcess dir, params string[] args) =>
            dir.Start(new[] { "--grant", "android.permission.WRITE_EXTERNAL_STORAGE,android.permission.CAMERA" }.Concat(args).ToArray());

        // command, expected text, ...
        internal static void Do(HostProcess host, params string[] steps)
        {
            // Steps must come in pairs. With an odd count, the last command is sent and then
            // steps[i + 1] throws IndexOutOfRangeException.
            for (int i = 0; i < steps.Length; i += 2)
            {
                host.Send(steps[i]);
                host.WaitFor(steps[i + 1]);
            }
        }

        // Static files: path, body, ...; else 404.
        internal static string Asked = "";

        /// <summary>
        /// files alternates path and body, for example "/InternetExchangeMode", "v2". A path found
        /// at index i is answered with 200 and files[i + 1]. Any other path gets 404 with an empty
        /// body.
        /// </summary>
        internal static HttpListener Serve(int port, params string[] files)
        {
            var server = new HttpListener();
            // The server binds only to the loopback address. Each test uses its own port: 19310 is
            // served, while 19311 and 19313 have no listener, so those tests expect a "does not
            // answer" message.
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = server.GetContext();
                        // Paths are appended with no separator from every server thread.
                        Asked += c.Request.Url.AbsolutePath;
                        int i = Array.IndexOf(files, c.Request.Url.AbsolutePath);
                        c.Response.StatusCode = i < 0 ? 404 : 200;
                        c.Response.Close(i < 0 ? new byte[0] : Encoding.UTF8.GetBytes(files[i + 1]), false);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return server;
        }

        [Fact]
        public void AppListOmitsFilteredAppsAndOpensTheClickedOne()
        {
            // App X carries AppTypeId Other and must not be listed. The test waits for [App B]
            // first, so the list has been drawn before it checks that X is absent.
            using var host = Start(App(App(App(null, "A", Env(Bob)), "B", Env(Bob)), "X", Env(Bob), "<AppTypeId>Other</AppTypeId>"));
            host.WaitFor("[App B]");
            Assert.DoesNotContain("App X", host.Output);
            Do(host, "click App B", "User: Bob");
        }

        [Fact]
        public void ConfiguredAppIdOpensThatAppWithoutTheList()
        {
            var dir = App(App(null, "A", Env(Bob)), "B", Env(Bob));
            // forceSelectAppId names app B, so B opens at once and the list is never needed.
            File.WriteAllText(Path.Combine(dir.MainPath, "ClientConfig.xml"),
                "<configuration><appSettings><add key='forceSelectAppId' value='B'/></appSettings></configuration>");
            using var host = Start(dir);
            host.WaitFor("User: Bob");
            Assert.Contains("App B", host.Output);
        }

        [Fact]
        public void CloudAppAsksItsServerTheExchangeMode()
        {
            var dir = App(null, "C", Env(Bob));
            // The ConnectionUrl points the cloud app at the local server on port 19310. The
            // request path is recorded in Asked.
            File.WriteAllText(Path.Combine(dir.MainPath, "Documents", "C", "CloudLiteBaseInfo.json"), "{\"ConnectionUrl\":\"http://127.0.0.1:19310\"}");
            using var server = Serve(19310, "/InternetExchangeMode", "v2");
            using var host = Start(dir);
            host.WaitFor("User: Bob");
            Assert.Contains("/InternetExchangeMode", Asked);
        }

        [Fact]
        public void SilentCloudServerShowsDiagnosticThenTheList()
        {
            var dir = App(null, "C", Env(Bob));
            // Nothing listens on 19313, so the test expects a diagnostic naming that port and,
            // after Close, the app list.
            File.WriteAllText(Path.Combine(dir.MainPath, "Documents", "C", "CloudLiteBaseInfo.json"), "{\"ConnectionUrl\":\"http://127.0.0.1:19313\"}");
            using var host = Start(dir);
            Do(host, "screen", "19313: does not answer", "click Close", "[App C]");
        }

        [Fact]
        public void UnreadableDatabaseShowsDiagnosticThenTheList()
        {
            // App Bad has an unparsable environment and a server address on 19311, where nothing
            // listens. Clicking it should show the diagnostic and then return to the list.
            using var host = Start(App(App(null, "A", Env(Bob)), "Bad", "broken", "<MSServerAddress>127.0.0.1:19311</MSServerAddress>"));
            Do(host, "click App Bad", "19311: does not answer", "click Close", "[App Bad]");
        }

        [Fact]
        public void ServerAuthorizationAsksLoginThenOpensTheApp()
        {
            // HasServerAuth sends the user to the Authorization screen before the app opens. Ann's
            // two warehouses then lead to the [W2] choice.
            using var host = Start(App(null, "S", Env(Ann + Bob), "<HasServerAuth>true</HasServerAuth>"));
            host.WaitFor("Scan or enter");
            Assert.Contains("Authorization", host.Output);
            Do(host, "type Ann", "password of Ann", "type p", "[W2]");
        }

        [Fact]
        public void LoginTakesUserAndPasswordAndRefusesWrongEntries()
        {
            using var host = Start(App(null, "A", Env(Ann + Bob)));
            host.WaitFor("Scan or enter");
            // This sequence checks four things: an unknown name is refused, an empty entry asks
            // for the ID, "ann" in lower case still finds Ann, and a wrong password is refused
            // before "p" is accepted.
            Do(host, "type Nobody", "User not found", "type", "Enter the user ID", "type ann", "password of Ann",
                "type x", "Wrong password", "type p", "Select warehouse", "click W2", "Warehouse: W2");
        }

        [Fact]
        public void UserWithoutWarehouseIsToldSoAndTheAppExits()
        {
            using var host = Start(App(null, "A", Env("<User Id='3' Name='Eve' Group='G'/>")));
            // The app must still be running shortly after the message and exit only once OK is
            // clicked.
            host.WaitFor("No warehouse is available for this user.");
            Assert.False(host.WaitForExit(2));
            host.Send("click OK");
            Assert.True(host.WaitForExit());
        }

        [Fact]
        public void HandlersRunAsWorkflowsAtTheirPoints()
        {
            // B has the non-interactive step b1 and runs first; its Finished entry must be in the
            // log before s1 shows. Next leads from S's step s1 to the step of U, the group's start
            // handler, and then to the main form.
            using var host = Start(App(null, "A", Env(Bob, Op("B", "b1") + Op("S", "s1' Interactive='true") + Op("U"), "BeforeOnStartInternal='B' OnStart='S'")));
            host.WaitFor("s1");
            Assert.Contains("ended: B (Finished)", host.Log);
            Do(host, "click Next", "step", "click Next", "User: Bob");
        }

        [Fact]
        public void FailingStepShowsTheErrorForm()
        {
            // The OperationAction calls an operation named 'Missing' that the environment does not
            // define. The error form should name it and then return to the main form.
            using var host = Start(App(null, "A", Env(Bob, "<Operation Name='Bad'><OperationAction Name='x' Operation='Missing'/></Operation>")));
            host.WaitFor("User: Bob");
            Do(host, "click Bad", "'Missing' not found", "click Close", "User: Bob");
        }

        [Fact]
        public void AsyncOperationKeepsItsOwnDocumentAndAFailedSaveIsReported()
        {
            // P works on document type Doc and starts C, whose type is Sub, without waiting. The
            // test expects P to still show "Document: Doc" and to end with Error.
            var dir = App(null, "A", Env(Bob, "<Operation Name='P' DocumentType='Doc'><OperationAction Name='c' Operation='C' IsAsync='true'/>"
                + "<Action Name='first' Interactive='true'/><Action Name='second' Interactive='true'/></Operation>" + Op("C", "c1", "Sub")));
            // An empty file named Doc is placed in the app's Docs folder before start.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir.MainPath, "Documents", "A", "Docs")).FullName, "Doc"), "");
            using var host = Start(dir);
            Do(host, "screen", "[P]", "click P", "first", "click Next", "Document: Doc", "click Next", "[Close]");
            Assert.Contains("ended: P (Error)", host.Log);
        }

        [Fact]
        public void OnLoginWithoutUserShowsNoUserSelectedAndLoginAgain()
        {
            // L has only a plain step, so finishing it leaves no user logged in. The test expects
            // the message and then L's step again.
            using var host = Start(App(null, "A", Env(Ann + Bob, Op("L"), "OnLogin='L'")));
            host.WaitFor("step");
            Do(host, "click Next", "No user selected");
            host.WaitFor("step");
        }

        [Fact]
        public void OnLoginStepLogsTheUserInAndBackOnItEndsTheApp()
        {
            using var host = Start(App(null, "A", Env(Ann + Bob, "<Operation Name='L'><LoginAction Name='login'/><Action Name='after' Interactive='true'/></Operation>", "OnLogin='L'")));
            host.WaitFor("Scan or enter");
            // "type 2" enters Bob's ID. Pressing back on the login screen ends the app, so no text
            // is expected after it.
            Do(host, "type 2", "after", "click Next", "User: Bob", "click Log out", "Scan or enter", "back", "");
            Assert.True(host.WaitForExit());
        }

        [Fact]
        public void LinkScannedInStartHandlerReturnsToAppList()
        {
            using var host = Start(App(null, "A", Env(Bob, Op("B"), "BeforeOnStartInternal='B'")));
            host.WaitFor("[Next]");
            Do(host, "scan mobilesmarts://127.0.0.1:19312/Z", "[App A]");
        }

        [Fact]
        public void MainFormRunsOperationsLogsOutChangesAppAndExits()
        {
            // E is the OnExit handler, so its step e1 must appear both on "Change application" and
            // on Exit. A clean exit gives code 0.
            using var host = Start(App(null, "A", Env(Ann + Bob, Op("Count") + Op("E", "e1' Interactive='true"), "OnExit='E'")));
            Do(host, "screen", "Scan or enter", "scan 2", "User: Bob", "click Count", "step", "click Next", "[Count]", "click Log out", "Scan or enter",
                "scan 2", "[Count]", "click Change application", "e1", "click Next", "[App A]", "click App A", "Scan or enter", "scan 2", "[Count]",
                "click Exit", "Exit the app", "click Yes", "e1", "click Next", "");
            Assert.True(host.WaitForExit());
            Assert.Equal(0, host.ExitCode);
        }
    }
}
