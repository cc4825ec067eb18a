/*
 * Checks the permission dialogs and launches shown before the Splash: denied storage, a denied
 * camera on a scanner device, denied phone state on Android 9 (SDK 28), iScanPro on the iData i3,
 * and the crash-log offer after a killed run. Click waits for each named button and clicks it, and
 * a second host started with Start on the same folder plays the next launch.
 */
using System.IO;
using Xunit;

namespace MobileSMARTS.Tests
{
    // What BaseForm's start does before the Splash.
    public class StartupPermissionTests
    {
        const string Storage = "android.permission.WRITE_EXTERNAL_STORAGE";

        /// <summary>
        /// Because Send moves the output mark, each button is looked for only in output printed
        /// after the previous click.
        /// </summary>
        internal static HostProcess Click(HostProcess host, params string[] buttons)
        {
            foreach (var b in buttons)
            {
                host.WaitFor("[" + b + "]");
                host.Send("click " + b);
            }
            return host;
        }

        [Fact]
        public void StorageDeniedOffersSettingsAsksOnceMoreThenCloses()
        {
            // No storage is granted here, so the first launch asks for it; after Deny, OPEN
            // SETTINGS opens the app's details settings page.
            using var host = Click(HostProcess.Run(), "OK", "Deny", "OPEN SETTINGS");
            host.WaitFor("(intent) android.settings.APPLICATION_DETAILS_SETTINGS package:com.alnotor.android.MobileSMARTS.v3");
            // Kills the first process so that the restart on the same folder is a separate launch.
            host.Dispose();
            // On the restart, storage is refused twice and CANCEL is chosen each time; only after
            // the second refusal does the app announce that it is closing.
            using var again = Click(host.Start(), "OK", "Deny", "CANCEL", "OK", "Deny", "CANCEL");
            again.WaitFor("permission to write files. The program is being closed.");
            again.Send("click OK");
            Assert.True(again.WaitForExit());
        }

        [Fact]
        public void CameraDeniedOnScannerDeviceWarnsAndGoesOn()
        {
            using var host = HostProcess.Run("--manufacturer", "evotor", "--grant", Storage);
            host.WaitFor("require camera permission");
            // Storage is granted, but the camera is denied on an evotor device; the app shows a
            // toast and still reaches the main form.
            Click(host, "OK", "Deny").WaitFor("(toast) You cannot use inegrated scanner on this device without camera permission!");
            host.WaitFor("[Exit]");
        }

        [Fact]
        public void PhoneStateDeniedOnOldAndroidContinues()
        {
            var assets = Directory.CreateTempSubdirectory().FullName;
            // NeedDeviceId in the assets config makes the host ask for phone state access on SDK
            // 28, after storage has been allowed.
            File.WriteAllText(Path.Combine(assets, "Config.xml"), "<Config><NeedDeviceId>true</NeedDeviceId></Config>");
            using var host = HostProcess.Run("--sdk", "28", "--assets", assets);
            Click(host, "OK", "Allow").WaitFor("permission to access the device status");
            Click(host, "OK", "Deny", "CONTINUE").WaitFor("Select application");
        }

        [Fact]
        public void IdataI3WithoutIScanProLaunchesItAndGoesOn()
        {
            // iScanPro is installed on an "idata i3" model; after OK it is launched through a MAIN
            // intent, and the start continues to the main form.
            using var host = HostProcess.Run("--model", "idata i3", "--package", "com.idata.iscanv2", "--grant", Storage);
            host.WaitFor("Start of IScanPro needed.");
            Click(host, "OK").WaitFor("(intent) android.intent.action.MAIN package=com.idata.iscanv2");
            host.WaitFor("[Exit]");
        }

        [Fact]
        public void KilledRunOffersCrashLogsAndStarts()
        {
            using var host = HostProcess.Run("--grant", Storage);
            host.WaitFor("[Exit]");
            // The first run is killed rather than closed, which the next start on the same folder
            // treats as a crash.
            host.Dispose();
            using var again = host.Start("--grant", Storage);
            again.WaitFor("Send the log files");
            Click(again, "Yes").WaitFor("(intent) android.intent.action.SEND_MULTIPLE");
            // The shared log is passed as a provider URI built from the log file's full path.
            Assert.Contains("android.intent.extra.STREAM=content://com.alnotor.android.MobileSMARTS.v3.provider" + Path.Combine(host.MainPath, "Log", "log.txt"), again.Output);
            again.WaitFor("[Exit]");
            Assert.True(File.Exists(Path.Combine(host.MainPath, "logcat.log")));
        }
    }
}
