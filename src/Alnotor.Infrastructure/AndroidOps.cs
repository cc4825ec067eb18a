/*
 * Hands an apk to the system package installer, either from a file path or after copying it out of
 * the app's assets into MainPath/Updates. Failures in either step are logged and not thrown, so
 * callers get no signal that installation did not start.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;

namespace Alnotor.Infrastructure
{
    /// <summary>
    /// Installing packages through the system package installer.
    /// </summary>
    public static class AndroidOps
    {
        public const string ApkMimeType = "application/vnd.android.package-archive";

        /// <summary>Starts the package installer on the apk.</summary>
        public static void Install(Activity activity, string apkPath)
        {
            try
            {
                // FileProvider needs a provider declared with the authority "<package>.provider"
                // whose paths cover this file; otherwise it throws and the failure is only logged.
                var uri = FileProvider.GetUriForFile(activity, activity.PackageName + ".provider", new global::Java.IO.File(apkPath));
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, ApkMimeType);
                // The read grant lets the installer open the content URI of a file that belongs to
                // this app.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
                activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Log.Write("Install " + apkPath, ex);
            }
        }

        /// <summary>Copies an apk shipped in the assets to MainPath/Updates and installs it.</summary>
        public static void DeployFromAsset(Activity activity, string apkName, string assetsDir)
        {
            try
            {
                var dir = Path.Combine(Alnotor.Warehouse.PathConfiguration.MainPath, "Updates");
                Directory.CreateDirectory(dir);
                var target = Path.Combine(dir, apkName);
                // Example: assetsDir "apks/" with apkName "app.apk" opens the asset
                // "apks/app.apk", and an empty assetsDir opens "app.apk" at the assets root.
                // File.Create overwrites an earlier copy.
                var asset = string.IsNullOrEmpty(assetsDir) ? apkName : assetsDir.TrimEnd('/') + "/" + apkName;
                using (var source = activity.Assets.Open(asset))
                using (var dest = File.Create(target))
                {
                    source.CopyTo(dest);
                }
                Install(activity, target);
            }
            catch (Exception ex)
            {
                Log.Write("DeployFromAsset " + apkName, ex);
            }
        }
    }
}
