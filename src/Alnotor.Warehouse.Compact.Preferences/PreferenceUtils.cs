using Android.Preferences;

namespace Alnotor.Warehouse.Compact.Preferences
{
    public class PreferenceUtils
    {
        public static PreferenceUtils Instance { get; } = new PreferenceUtils();

        // A Bluetooth (external) scanner is switched on in the settings.
        public bool ExternalScannerEnabled =>
            PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean("external_scanner_enabled", false);
    }
}
