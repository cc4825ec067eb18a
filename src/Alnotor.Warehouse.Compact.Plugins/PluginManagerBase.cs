/*
 * Finds scanner plugins as installed services answering an intent action, and checks whether the
 * app's assets hold a plugin APK. It also downloads a plugin APK from a configured base URL and
 * hands it to the installer. The members are static and share no state. The download path logs
 * failures and reports them as false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Android.Content;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using Alnotor.Infrastructure;

namespace Alnotor.Warehouse.Compact.Plugins
{
    // Scanner plugins: separate apps found by the service action they answer.
    public class PluginManagerBase
    {
        public static string PluginsAssetsDir => "Plugins";

        public static bool FindPlugins(string intentName)
        {
            // True when at least one installed service answers the action; a null result counts as
            // none.
            var services = Android.App.Application.Context.PackageManager.QueryIntentServices(new Intent(intentName), PackageInfoFlags.Services);
            return services != null && services.Count > 0;
        }

        // Downloads <appSettings PluginsUrl>/<fileName> into MainPath/Plugins and starts its installation.
        public static bool DeployPluginFromUrl(string fileName, AppCompatActivity activity)
        {
            // Both the base URL and the file name are required; otherwise the method logs, returns
            // false and never touches the disk.
            string baseUrl = MainApp.Configuration.AppSettings["PluginsUrl"];
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(fileName))
            {
                Log.Write("Plugin download: no PluginsUrl or file name", Log.LogType.ERROR);
                return false;
            }

            try
            {
                string dir = Path.Combine(PathConfiguration.MainPath, "Plugins");
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, fileName);
                using (var client = new WebClient())
                    client.DownloadFile(baseUrl.TrimEnd('/') + "/" + fileName, path);

                // True means the download finished and Install returned without throwing.
                AndroidOps.Install(activity, path);
                return true;
            }
            catch (Exception e)
            {
                Log.Write("Plugin download failed: " + fileName, e);
                return false;
            }
        }

        // Plugins the app needs but are not installed: none is required by the app itself.
        public static string[] NotFoundPlugins()
        {
            return new string[0];
        }

        public static bool IsPluginFileInMainApp(string pluginName)
        {
            var files = Android.App.Application.Context.Assets.List(PluginsAssetsDir);
            // The name is given without an extension: "Scan" matches "Plugins/Scan.apk" with a
            // case-sensitive compare.
            return files != null && files.Contains(pluginName + ".apk");
        }
    }
}
