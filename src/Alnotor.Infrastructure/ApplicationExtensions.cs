/*
 * Checks whether the app's own manifest requests a given permission by reading the app's package
 * info.
 */
using System;
using System.Linq;
using Android.Content.PM;

namespace Alnotor.Infrastructure
{
    public static class ApplicationExtensions
    {
        /// <summary>Whether the app's manifest requests the permission.</summary>
        public static bool ManifestHasPermission(this global::Android.App.Application application, string permission)
        {
            try
            {
                var info = application.PackageManager.GetPackageInfo(application.PackageName, PackageInfoFlags.Permissions);
                // RequestedPermissions is null when the manifest requests none, and names compare
                // exactly. Any lookup error is logged and reads as false.
                return info.RequestedPermissions != null && info.RequestedPermissions.Contains(permission);
            }
            catch (Exception ex)
            {
                Log.Write("ManifestHasPermission", ex);
                return false;
            }
        }
    }
}
