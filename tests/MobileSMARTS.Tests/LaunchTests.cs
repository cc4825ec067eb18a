/*
 * Starts the host as other apps or links would, with the --action, --uri, --extra and --state
 * options. The folders it starts on are prepared with Start, App, Env, Serve, Op and Do, taken
 * from ApplicationsTests through the static import. Each test then checks the screen, the log, the
 * exchange cache or the preference files that result. Link starts a VIEW intent with a URI on an
 * existing folder, and Cached reads the file stored for an application id under ExchangeCache.
 */
using System;
using System.IO;
using Xunit;
using static MobileSMARTS.Tests.ApplicationsTests;

namespace MobileSMARTS.Tests
{
    // Launch from outside: links, intents from other apps, state restore, text links.
    public class LaunchTests
    {
        static HostProcess Link(HostProcess dir, string uri) => Start(dir, "--action", "android.intent.action.VIEW", "--uri", uri);

        static string Cached(HostProcess dir, string id) => File.ReadAllText(Path.Combine(dir.MainPath, "ExchangeCache", id + ".xml"));

        [Fact]
        public void LinkRegistersTheAppFromItsServerAndOpensIt()
        {
            // The server answers only for application N, with its AppInstance and Environment
            // files; A and B are already installed, so the link must register and open N and not a
            // known app.
            using var server = Serve(19320, "/N/AppInstance/N.xml", "<AppInstanceInfo><Id>N</Id></AppInstanceInfo>", "/N/Environment.xml", Env(Ann));
            var dir = App(App(null, "A", Env(Bob)), "B", Env(Bob));
            using var host = Link(dir, "mobilesmarts://127.0.0.1:19320/N");
            host.WaitFor("Scan or enter");
            // The cached instance records the host and port taken from the link as the server
            // address.
            Assert.Contains("<MSServerAddress>127.0.0.1:19320<", Cached(dir, "N"));
        }

        [Fact]
        public void UnansweredMainHostFallsToAlternateAndKnownAppKeepsPaths()
        {
            // The link lists two hosts separated by a comma; nothing listens on port 19329, so the
            // app must reach 19321, the only one served.
            using var server = Serve(19321, "/K/AppInstance/K.xml", "<AppInstanceInfo><Id>K</Id><Name>Renamed</Name></AppInstanceInfo>");
            var dir = new HostProcess();
            var custom = Directory.CreateDirectory(Path.Combine(dir.MainPath, "Documents", "custom")).FullName;
            File.WriteAllText(Path.Combine(custom, "Environment.xml"), Env(Bob));
            // K is already known and points its ConfigurationPath at the custom folder; after the
            // server renames it, the cached file must still keep that path.
            using var host = Link(App(App(dir, "K", null, $"<ConfigurationPath>{custom}</ConfigurationPath>"), "A", Env(Bob)), "mobilesmarts://127.0.0.1:19329,127.0.0.1:19321/K");
            host.WaitFor("Renamed");
            Assert.Contains(custom, Cached(dir, "K"));
        }

        [Fact]
        public void MalformedLinkOrUnknownBaseIsLoggedAndStartGoesOn()
        {
            using var server = Serve(19322);
            // A link with no application id is rejected as a wrong link, and an unknown id gets
            // 404 from the server; in both cases the start goes on to the existing app's user.
            foreach (var (uri, log) in new[] { ("mobilesmarts://127.0.0.1:19322", "Wrong database link"), ("mobilesmarts://127.0.0.1:19322/Q", "404") })
            {
                using var host = Link(App(null, "A", Env(Bob)), uri);
                host.WaitFor("User: Bob");
                host.WaitForLog(log);
            }
        }

        [Fact]
        public void IntentFromAnotherAppOpensTheAppItNames()
        {
            // The com.alnotor.mobilesmarts action with AppId=B opens B directly, although A is
            // also installed.
            using var host = Start(App(App(null, "A", Env(Bob)), "B", Env(Bob)), "--action", "com.alnotor.mobilesmarts",
                "--extra", "AppId=B", "--extra", "IntentReply=r", "--extra", "IntentDocument=d");
            host.WaitFor("User: Bob");
            Assert.Contains("App B", host.Output);
        }

        [Fact]
        public void SetAutoRunExtraStoresTheAutoRunPreference()
        {
            var dir = App(null, "A", Env(Bob));
            using var host = Start(dir, "--extra", "SetAutoRun=true");
            host.WaitFor("User: Bob");
            // The preference is written into the app's default shared preferences file under the
            // data folder.
            Assert.Contains("\"autoRun\" value=\"true\"", File.ReadAllText(Path.Combine(dir.Data, "shared_prefs", "com.alnotor.android.MobileSMARTS.v3_preferences.xml")));
        }

        [Fact]
        public void RecreatedDuringDocumentReopensAppUserAndWarehouse()
        {
            // A is the only app with an operation, Receive, of type Doc, and only Ann sees
            // warehouse W2.
            using var host = Start(App(App(null, "A", Env(Ann, Op("Receive", type: "Doc"))), "B", Env(Bob)));
            Do(host, "click App A", "Scan or enter", "type Ann", "password", "type p", "[W2]", "click W2", "[Receive]",
                "click Receive", "Document: Doc", "recreate", "Warehouse: W2");
            // After the recreate, the app list (an App B button) must not appear anywhere after
            // the document was first shown.
            Assert.DoesNotContain("[App B]", host.Output.Split("Document: Doc")[1]);
        }

        [Fact]
        public void StaleSavedStateIsIgnored()
        {
            // A state saved 21 minutes ago that names app A is not restored, so the app list with
            // App B is shown instead.
            using var host = Start(App(App(null, "A", Env(Bob)), "B", Env(Bob)), "--state", "StateTime=" + DateTime.Now.AddMinutes(-21).Ticks, "--state", "AppId=A");
            host.WaitFor("[App B]");
        }

        [Fact]
        public void TextLinksStartViewIntents()
        {
            // Operation texts carry HTML-escaped anchors: a file link, which must become a content
            // provider URI with read permission granted, and an https link, which is opened as it
            // is.
            using var host = Start(App(null, "A", Env(Bob, Op("Read", "See &lt;a href=\"file:/m.pdf\" type=\"application/pdf\">manual&lt;/a>' Interactive='true")
                + Op("Web", "&lt;a href=\"https://example.org/\">Help&lt;/a>' Interactive='true"))));
            Do(host, "screen", "[Read]", "click Read", "See manual", "click See manual",
                "(intent) android.intent.action.VIEW content://com.alnotor.android.MobileSMARTS.v3.provider/m.pdf type=application/pdf flags=GrantReadUriPermission",
                "click Next", "[Web]", "click Web", "Help", "click Help (https://example.org/)", "(intent) android.intent.action.VIEW https://example.org/");
        }
    }
}
