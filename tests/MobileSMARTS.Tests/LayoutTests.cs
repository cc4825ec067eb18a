/*
 * Checks the form layout picked at start: screen orientation, the side menu, the action bar, the
 * brand title, the reset of saved font sizes and the splash text. Each case seeds style keys into
 * ClientConfig.xml and preference elements into the default preferences file, then starts the host
 * and waits for the main form. Screen reads back the latest BaseForm dump, which the assertions
 * search for markers such as the side menu or the warehouse title.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MobileSMARTS.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// Kiosk stands for a newland nq1000 device; Prefs is the name of the default preferences
        /// file, without the .xml extension.
        /// </summary>
        const string Kiosk = "--manufacturer newland --model nq1000", Prefs = "com.alnotor.android.MobileSMARTS.v3_preferences";
        /// <summary>
        /// The trailing space lets extra options be appended before the whole string is split on
        /// spaces.
        /// </summary>
        const string Grant = "--grant android.permission.WRITE_EXTERNAL_STORAGE,android.permission.CAMERA ";

        static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        static string PrefsFile(HostProcess h, string name) => Path.Combine(h.Data, "shared_prefs", name + ".xml");

        // style "k=v;k=v" into ClientConfig.xml, preference elements into the default preferences; started until the main form
        static HostProcess Start(string style, string prefs = "", string args = "", HostProcess root = null)
        {
            root ??= new HostProcess();
            var adds = style.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('='));
            Write(Path.Combine(root.MainPath, "ClientConfig.xml"), "<configuration><style>" + string.Concat(adds.Select(a => $"<add key=\"{a[0]}\" value=\"{a[1]}\"/>")) + "</style></configuration>");
            Write(PrefsFile(root, Prefs), "<map>" + prefs + "</map>");
            var host = root.Start((Grant + args).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            host.WaitFor("[Exit]");
            return host;
        }

        static string Screen(HostProcess host)
        {
            host.Send("screen");
            host.WaitFor("[Exit]");
            // Returns only the text from the last BaseForm header on, so earlier screens in the
            // output don't count.
            return host.Output.Substring(host.Output.LastIndexOf("== BaseForm"));
        }

        /// <summary>
        /// Rows in order: a configured Landscape becomes SensorLandscape; the user's saved
        /// orientation preferences beat the configuration; on the kiosk device a configured
        /// Portrait is kept and Auto gives Landscape; with nothing set, the result is Portrait.
        /// </summary>
        [Theory]
        [InlineData("ScreenOrientation=Landscape", "", "", "SensorLandscape")]
        [InlineData("ScreenOrientation=Landscape", "<boolean name=\"orientationValue21\" value=\"true\"/><int name=\"orientationValue22\" value=\"2\"/>", "", "Portrait")]
        [InlineData("ScreenOrientation=Portrait", "", Kiosk, "Portrait")]
        [InlineData("ScreenOrientation=Auto", "", Kiosk, "Landscape")]
        [InlineData("", "", "", "Portrait")]
        public void OrientationIsTheUsersThenConfiguredThenKioskThenBySize(string style, string prefs, string args, string expected)
        {
            using var host = Start(style, prefs, args);
            // The newline after the value makes the whole value match, not only a prefix of a
            // longer one.
            Assert.Contains($"(orientation) {expected}\n", host.Output);
        }

        [Theory]
        [InlineData("", -1, "", true)]
        [InlineData("ShowQuickActionsMenu=false", -1, "", false)]
        [InlineData("ShowQuickActionsMenu=false", 1, "", true)]
        [InlineData("", 2, "", false)]
        [InlineData("", -1, Kiosk, false)]
        public void LeftMenuStandsBesideTheFormsInLandscapeWhenShown(string style, int behavior, string args, bool shown)
        {
            // A behavior of -1 writes no leftPanelbehavior preference; the rows show that
            // preference 1 brings the menu back although ShowQuickActionsMenu is false, that 2
            // hides it, and that the kiosk device hides it too.
            using var host = Start("ScreenOrientation=Landscape;" + style, behavior < 0 ? "" : $"<int name=\"leftPanelbehavior\" value=\"{behavior}\"/>", args);
            Assert.Equal(shown, Screen(host).Contains("(side menu)"));
        }

        [Theory]
        [InlineData("ForceHideActionBar=true;ShowActionBar=true", "", false)]
        [InlineData("ShowActionBar=false", "", false)]
        [InlineData("ShowActionBar=true", Kiosk, false)]
        [InlineData("ShowActionBar=true", "", true)]
        public void ActionBarShowsAsConfiguredUnlessTheHardwareHidesIt(string style, string args, bool shown)
        {
            using var host = Start(style, "", args);
            // The warehouse title "Demo warehouse" appears only in the action bar, so its presence
            // shows whether the bar is shown; ForceHideActionBar wins over ShowActionBar, and the
            // kiosk device hides the bar even when it is configured.
            Assert.Equal(shown, Screen(host).Contains("Demo warehouse"));
        }

        [Fact]
        public void RotateRebuildsTheLayoutAroundTheSameFormAndRestoresTheCamera()
        {
            using var host = Start("");
            host.Send("click Scan");
            host.WaitForLog("Camera scanner on");
            host.Send("rotate");
            host.WaitFor("(side menu)");
            // The pattern spans two log lines, so the camera must go off and come on again right
            // after, around the rotation.
            host.WaitForLog("off\nI/MobileSMARTS: Camera scanner on");
            // After the first rotate, the side menu sits right before the warehouse title and user
            // of the same main form.
            Assert.Contains("(side menu)\nDemo warehouse\nUser: Demo", Screen(host));
            host.Send("rotate");
            host.WaitFor("[Exit]");
            Assert.DoesNotContain("(side menu)", Screen(host));
        }

        [Theory]
        [InlineData("Acme", null, "Acme")]
        [InlineData("Acme", "Beta", "Beta")]
        public void BrandNameOfTheDatabaseOrInstallationIsTheTitle(string installed, string database, string title)
        {
            var root = new HostProcess();
            // The installation brand is written under MainPath/Branding; a brand under the
            // demo-warehouse database folder, when present, wins as the title.
            Write(Path.Combine(root.MainPath, "Branding", "BrandName.txt"), installed);
            if (database != null)
                Write(Path.Combine(root.MainPath, "Documents", "demo-warehouse", "Branding", "BrandName.txt"), database);
            using var host = Start("", "", "", root);
            Assert.Contains($"\n{title}\nUser: Demo", Screen(host));
        }

        [Theory]
        [InlineData("3.2.9.0", "16")]
        [InlineData("3.3.0.0", "30")]
        public void SavedFontSizesResetAfterAnUpdateFromBefore33(string last, string normal)
        {
            var root = new HostProcess();
            Write(PrefsFile(root, "fontSizes"), "<map><int name=\"normalSmall\" value=\"30\"/><int name=\"normal\" value=\"30\"/><int name=\"large\" value=\"30\"/><int name=\"list\" value=\"30\"/></map>");
            using var host = Start("", $"<string name=\"last_Version\">{last}</string>", "", root);
            Assert.Contains($"name=\"normal\" value=\"{normal}\"", File.ReadAllText(PrefsFile(host, "fontSizes")));
            Assert.Contains("3.3.0.0", File.ReadAllText(PrefsFile(host, Prefs)));
        }

        [Fact]
        public void SplashShowsVersionYearAndEachStatusUntilTheFirstForm()
        {
            using var host = Start("");
            Assert.Contains("== Splash ==\n...opening the database...\n...Please wait...\n3.3.0.0\n© " + DateTime.Now.Year, host.Output);
        }
    }
}
