// Stand-in for the smaller Mono.Android/AndroidX namespaces: Manifest, Provider, Net, Media, Preferences, AndroidX.Core and Mono.Data.Sqlite.
using System.Collections.Generic;
using Android.Content;
using Android.Host;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string RequestInstallPackages = "android.permission.REQUEST_INSTALL_PACKAGES";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The resolver is ignored and only android_id gives a value, a 16-digit hex hash of
            /// Build.Serial, with null for every other name; on Android the value is read through
            /// the resolver from the secure settings table.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                ulong h = 14695981039346656037UL;
                foreach (char c in Android.OS.Build.Serial)
                    h = (h ^ c) * 1099511628211UL;
                return name == AndroidId ? h.ToString("x16") : null;
            }
        }
    }
}

namespace Android.Net
{
    public class Uri(string text) : Java.Lang.Object, Android.OS.IParcelable
    {
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public override string ToString() => text;
    }

    public static class ConnectivityManager
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        public const string ExtraNoConnectivity = "noConnectivity";
    }
}

namespace Android.Net.Wifi
{
    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
    }

    public class WifiManager : Java.Lang.Object
    {
        readonly List<WifiConfiguration> networks = new List<WifiConfiguration>();

        public int AddNetwork(WifiConfiguration config)
        {
            networks.Add(config);
            return networks.Count;
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            if (attemptConnect)
                HostEnvironment.Logcat("I/WifiManager: connected to " + networks[netId - 1].Ssid);
            return true;
        }

        public bool Reconnect() => true;
    }
}

namespace Android.Media
{
    public enum Stream { Music = 3 }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(HostEnvironment.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
        /// <summary>
        /// The id is ignored and black is always returned, where Android resolves the color
        /// resource.
        /// </summary>
        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Black);
    }

    public static class FileProvider
    {
        /// <summary>
        /// The path is appended after the authority unchecked, where the library maps it through
        /// the configured paths and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

namespace Mono.Data.Sqlite
{
    public enum SQLiteConfig { Serialized = 3 }

    public static class SqliteConnection
    {
        public static void SetConfig(SQLiteConfig config)
        {
        }
    }
}
