/*
 * Compares the versions listed in the local Updates.xml with the running app and with installed
 * plugins, and reports the outcome through static events rather than return values. StartCheck
 * waits on a pool thread for an UpdateAvailable subscriber, then runs Check on the main looper.
 * Check raises UpdateAvailable or UpdateUnavailable for the app and, on another pool thread,
 * PluginsUpdateAvailable for newer plugins. Download and DownloadChunked fetch a file
 * asynchronously and relay the WebClient's progress and completion through DownloadProgress and
 * DownloadComplete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Android.Content.PM;

namespace Alnotor.Infrastructure
{
    /// <summary>
    /// Update check against the description list MainPath/Updates/Updates.xml:
    /// &lt;updates&gt;&lt;update productName="" packageName="" version="" filePath="" forced="" releaseDate=""/&gt;&lt;/updates&gt;.
    /// An entry without packageName (or with the app's own) is the app; others are plugins (checked when installed).
    /// filePath is a URL (http://, file://) or a path relative to the Updates folder.
    /// </summary>
    public static class CheckUpdate
    {
        /// <summary>
        /// One update entry as parsed by Read: an unparseable version becomes 0.0 and an
        /// unparseable date becomes null.
        /// </summary>
        public class SoftwareVersionDescription
        {
            public string ProductName { get; set; }
            public string PackageName { get; set; }
            public Version Version { get; set; }
            public string FilePath { get; set; }
            public bool Forced { get; set; }
            public DateTime? ReleaseDate { get; set; }
        }

        /// <summary>Sender: the SoftwareVersionDescription of the newer app version.</summary>
        public static event EventHandler UpdateAvailable;
        public static event EventHandler UpdateUnavailable;
        /// <summary>Sender: SoftwareVersionDescription[] of the newer installed plugins.</summary>
        public static event EventHandler PluginsUpdateAvailable;
        public static event DownloadProgressChangedEventHandler DownloadProgress;
        public static event AsyncCompletedEventHandler DownloadComplete;

        public static string UpdatesDirectory
        {
            get { return Path.Combine(Alnotor.Warehouse.PathConfiguration.MainPath, "Updates"); }
        }

        public static string DescriptionFile
        {
            get { return Path.Combine(UpdatesDirectory, "Updates.xml"); }
        }

        /// <summary>
        /// Checks on the UI thread, after what it runs now (e.g. the Splash being started), once the main activity
        /// listens (it subscribes on resume, after start-up); without a description list nothing is raised.
        /// </summary>
        public static void StartCheck()
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Polls once a second for at most 600 tries, about ten minutes. After that Check
                // runs even with no listener, and an event without subscribers is not raised.
                for (int i = 0; i < 600 && UpdateAvailable == null; i++)
                    Thread.Sleep(1000);
                // Posting to the main looper puts Check on the UI thread, queued behind work
                // already there.
                new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(Check);
            });
        }

        public static void Check()
        {
            try
            {
                if (!File.Exists(DescriptionFile))
                {
                    Log.Write("No update description list " + DescriptionFile, Log.LogType.DEBUG);
                    return;
                }

                var context = global::Android.App.Application.Context;
                var descriptions = Read(DescriptionFile);
                // The app's own entry is the highest version among entries that have no package
                // name or this app's package name.
                var own = descriptions.Where(d => string.IsNullOrEmpty(d.PackageName) || d.PackageName == context.PackageName)
                    .OrderByDescending(d => d.Version).FirstOrDefault();

                // An unparseable program version becomes 0.0, so any listed version counts as
                // newer.
                var current = ParseVersion(Alnotor.Warehouse.Compact.MainApp.ProgramVersion);
                // Example: with current 2.3, a listed 2.4 raises UpdateAvailable unless the user
                // declined 2.4. A listed 2.3 or lower, or no entry, raises UpdateUnavailable, and
                // a declined version raises neither event.
                if (own == null || own.Version <= current)
                    UpdateUnavailable?.Invoke(null, EventArgs.Empty);
                else if (!IsDeclined(context, own))
                    UpdateAvailable?.Invoke(own, EventArgs.Empty);

                // Plugins that are not installed are skipped, because InstalledVersion then
                // returns int.MaxValue.0, which no listed version exceeds.
                var plugins = descriptions.Where(d => !string.IsNullOrEmpty(d.PackageName) && d.PackageName != context.PackageName)
                    .Where(d => d.Version > InstalledVersion(context, d.PackageName)).ToArray();
                // Waits up to 1200 × 500 ms, about ten minutes, for a plugin listener; the event
                // carries the plugin array as its sender.
                if (plugins.Length > 0)
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        // the main activity listens for plugin updates only while it is in front
                        for (int i = 0; i < 1200 && PluginsUpdateAvailable == null; i++)
                            Thread.Sleep(500);
                        PluginsUpdateAvailable?.Invoke(plugins, EventArgs.Empty);
                    });
            }
            catch (Exception ex)
            {
                Log.Write("CheckUpdate", ex);
            }
        }

        public static void Download(string url, string targetPath)
        {
            DownloadChunked(url, targetPath, CancellationToken.None);
        }

        /// <summary>Downloads in the background; DownloadProgress and DownloadComplete report it.</summary>
        public static void DownloadChunked(string url, string targetPath, CancellationToken cancellationToken)
        {
            var client = new WebClient();
            CancellationTokenRegistration registration = default(CancellationTokenRegistration);
            client.DownloadProgressChanged += (s, e) => DownloadProgress?.Invoke(s, e);
            // The client disposes itself and its cancellation registration when the download ends,
            // before DownloadComplete is raised.
            client.DownloadFileCompleted += (s, e) =>
            {
                registration.Dispose();
                client.Dispose();
                DownloadComplete?.Invoke(s, e);
            };
            // The registration is assigned before the download starts, and the completed handler
            // reads the captured variable, so it disposes this registration. Cancelling the token
            // calls CancelAsync, and completion is then reported with Cancelled set.
            registration = cancellationToken.Register(() => client.CancelAsync());
            client.DownloadFileAsync(ToUri(url), targetPath);
        }

        private static Uri ToUri(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                return uri;
            // A value that is not an absolute URI is taken as a path under the Updates folder:
            // "app.apk" becomes the file URI of MainPath/Updates/app.apk.
            return new Uri(Path.GetFullPath(Path.Combine(UpdatesDirectory, url)));
        }

        private static List<SoftwareVersionDescription> Read(string file)
        {
            var result = new List<SoftwareVersionDescription>();
            // Only direct <update> children of the root are read; a malformed file throws here and
            // Check logs it.
            foreach (var e in XDocument.Load(file).Root.Elements("update"))
            {
                DateTime date;
                // Forced is true only for "true" in any letter case. A missing attribute gives a
                // null string, so a missing version becomes 0.0 and a missing date becomes null.
                result.Add(new SoftwareVersionDescription
                {
                    ProductName = (string)e.Attribute("productName"),
                    PackageName = (string)e.Attribute("packageName"),
                    Version = ParseVersion((string)e.Attribute("version")),
                    FilePath = (string)e.Attribute("filePath"),
                    Forced = string.Equals((string)e.Attribute("forced"), "true", StringComparison.OrdinalIgnoreCase),
                    ReleaseDate = DateTime.TryParse((string)e.Attribute("releaseDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                        ? date : (DateTime?)null
                });
            }
            return result;
        }

        private static Version ParseVersion(string text)
        {
            Version version;
            // The fallback 0.0 sorts below every real version.
            return Version.TryParse(text, out version) ? version : new Version(0, 0);
        }

        private static Version InstalledVersion(global::Android.Content.Context context, string packageName)
        {
            try
            {
                // Flags 0 asks only for basic package info, and VersionName is parsed the same way
                // as the list's versions.
                return ParseVersion(context.PackageManager.GetPackageInfo(packageName, (PackageInfoFlags)0).VersionName);
            }
            catch (Exception)
            {
                // not installed: nothing to update
                return new Version(int.MaxValue, 0);
            }
        }

        /// <summary>The user answered "No" to this version before (preference LastCheckUpdateVersion).</summary>
        private static bool IsDeclined(global::Android.Content.Context context, SoftwareVersionDescription description)
        {
            // A forced update is never treated as declined.
            if (description.Forced)
                return false;
            var preferences = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
            // This is an exact string match on Version.ToString(), which keeps the parsed
            // component count, so a stored "2.1" does not match a listed "2.1.0".
            return preferences != null && preferences.GetString("LastCheckUpdateVersion", null) == description.Version.ToString();
        }
    }
}
