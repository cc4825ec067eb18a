// Stand-in for the smaller Mono.Android/AndroidX namespaces: Manifest, Provider, Net, Media, Preferences,
// AndroidX.Preference, AndroidX.Core (ContextCompat, FileProvider) and Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string RequestInstallPackages = "android.permission.REQUEST_INSTALL_PACKAGES";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string WRITE_EXTERNAL_STORAGE = WriteExternalStorage;
        }
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            // The Android ID is a 64-bit hex number fixed per device; here it derives from Build.Serial.
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                ulong h = 14695981039346656037UL;
                foreach (char c in Android.OS.Build.Serial ?? "")
                    h = (h ^ c) * 1099511628211UL;
                return h.ToString("x16");
            }
        }
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
    }

    public abstract partial class Context
    {
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? "");
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        internal static Uri ForContent(string authority, string path) => new Uri("content://" + authority + "/" + path.TrimStart('/'));
        public string Scheme => text.IndexOf(':') > 0 ? text.Substring(0, text.IndexOf(':')) : null;
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
    }
}

namespace Android.Net.Wifi
{
    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        internal int NetworkId { get; set; } = -1;
    }

    // A Wi-Fi adapter that accepts every network: enabling one with attemptConnect connects to it (written to logcat).
    public class WifiManager : Java.Lang.Object
    {
        readonly List<WifiConfiguration> networks = new List<WifiConfiguration>();

        public int AddNetwork(WifiConfiguration config)
        {
            config.NetworkId = networks.Count + 1;
            networks.Add(config);
            return config.NetworkId;
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            var n = networks.Find(x => x.NetworkId == netId);
            if (n != null && attemptConnect)
                HostEnvironment.Logcat("I/WifiManager: connected to " + n.Ssid);
            return n != null;
        }

        public bool Reconnect() => true;
    }
}

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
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
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) =>
            Android.Content.Res.ColorStateList.ValueOf(new Android.Graphics.Color(0, 0, 0));
    }

    // content:// URIs for files; the authority must be the manifest's FileProvider authority.
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (HostEnvironment.ProviderAuthorities.Count > 0 && !HostEnvironment.ProviderAuthorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            return Android.Net.Uri.ForContent(authority, file.AbsolutePath);
        }
    }
}

namespace Mono.Data.Sqlite
{
    public enum SQLiteConfig { None = 0, SingleThread = 1, MultiThread = 2, Serialized = 3 }

    public static class SqliteConnection
    {
        public static void SetConfig(SQLiteConfig config)
        {
        }
    }
}
