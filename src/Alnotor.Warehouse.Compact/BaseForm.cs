/*
 * Main launcher activity that starts the app, answers launch requests from other apps and scanned
 * links, and supplies the device, configuration and preference values that the base activity uses
 * for layout. Screen orientation, the left menu and action bar visibility are each chosen in a
 * fixed order: configuration or preferences first, then the current device's preference, then
 * kiosk mode and screen metrics. A "mobilesmarts" link goes to a management server for an
 * application instance, which is stored locally, and hands the chosen app on through
 * FormStack.Session. Startup runs a permission chain (storage, then phone state, then
 * StartAfterRequestPermissions). When a previous crash is detected, that chain waits until crash
 * logs are sent or the sending is cancelled. Restart and finish both end in a process exit, and
 * restart first schedules a delayed relaunch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Net.NetworkInformation;

using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Preferences;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.Navigation;

using Alnotor.Barcoding;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact;
using Alnotor.Warehouse.Compact.Exchanging;
using Alnotor.Warehouse.Compact.Preferences;
using Alnotor.CompactForms;
using Alnotor.Printing;
using Alnotor.Infrastructure;
using Alnotor.Warehouse.Compact.Services;
using Alnotor.Warehouse.Compact.Camera;
using Alnotor.Warehouse.Compact.Config;
using Alnotor.CompactForms.CrashDetect;
using MobileSMARTS;

namespace Alnotor.Warehouse.Compact
{
    [Activity(MainLauncher = true,
      WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,
      ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
      Exported = true,
      HardwareAccelerated = true,
      Name = "alnotor.warehouse.compact.BaseForm",
      Label = "@string/ApplicationName",
      Icon = "@drawable/MobileSMARTS",
      // start screen theme, replaced with app theme in OnCreate
      Theme = "@style/App.Splash")]
    // для работы сканирования по ссылкам
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                  Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
                  DataScheme = "mobilesmarts")]
    // для запуска из сторонних программ
    [IntentFilter(new[] { ExtraKey },
              Categories = new[] { Android.Content.Intent.CategoryDefault })]
    // для запуска из сторонних программ
    [IntentFilter(new[] { "com.symbol.datawedge.api.RESULT_ACTION" },
              Categories = new[] { Android.Content.Intent.CategoryDefault })]
    [IntentFilter(new[] { Android.Content.Intent.ActionMain }, Categories = new[] { "android.intent.category.EVOTOR", Intent.CategoryDefault, Intent.CategoryLauncher })]
    [MetaData("ru.evotor.launcher.BACKGROUND_COLOR", Value = "#30541B")]
    public partial class BaseForm : MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        // для запуска из сторонних программ
        public const string ExtraKey = "com.alnotor.mobilesmarts";
        bool _startupInitialized = false;
        const string DEFAULT_FONT_NAME = "Tahoma";
        View _panelLayout;
        bool _startOnExitHandler = false;

        private UsbBroadcastReceiver _usbCheckState = new UsbBroadcastReceiver();
        private ConnectivityChangeBroadcastReceiver _connectionCheckState = new ConnectivityChangeBroadcastReceiver();
        private ScreenLockReceiver screenLockReceiver = new ScreenLockReceiver();
        private ImageView _rfidPictureBox;
        private static List<string> latestDevices = new List<string> { "idata i3" };
        private static List<string> modelsWhichRequireCamera = new List<string> { "evotor" };
        private bool isNeedToRestoreFonts;
        private bool registered;
        private ProgressMessage progress;
        private UIThread waitingMessageUIThread;
        private MyCustomProgressDialog waitingMessageDialog;
        private object uiThreadLock;
        private static object _createLockObject = new object();
        private IMenu oldMenu;
        private LinearLayout bottomBarLayout;
        private IHasKeyboardProcessingStrategy keyboardProcessingStrategy;
        private bool _startOnStartLoginHandler;
        private bool _startOnLoginHandler;
        private Func<KeyEvent, IEnumerable<KeyEvent>> _strategy;
        private Dictionary<string, AppTextFontSize> _devicesWhichNeedChangeFontSize = new Dictionary<string, AppTextFontSize> { { "default", new AppTextFontSize(14, 14, 16, 20) } };
        private string _incompatibleFirmwareMessage;
        private bool _loadPluginRequested;



        // True whenever a camera scanner device object exists, whether or not it is showing.
        public override bool HasCamera => Alnotor.Warehouse.Compact.Camera.Device.Current is null ? false : true;
        public override void GlobalCameraClick()
        {
            AndroidMobileComputer.GlobalCameraClick();
        }
        public override void InitGlobalCameraScannerIfNeed()
        {
            AndroidMobileComputer.InitGlobalCameraScanner();
        }

        public override bool IsHardScannerPresent => CommonDevice.Current?.IsHardwareScanner == true;

        public override void TurnOnScanner()
        {
            CommonDevice.Current?.TurnOnScanner();
        }

        public override void TurnOffScanner()
        {
            CommonDevice.Current?.TurnOffScanner();
        }

        public override bool IsTurnedOnScanner => CommonDevice.Current?.Scanner?.IsTurnedOn == true;

        public override bool IsBluetoothScannerEnabled => PreferenceUtils.Instance.ExternalScannerEnabled;
        String updateFilePath;
        private Alnotor.Infrastructure.CheckUpdateStatus _delayedUpdateStatus;

        // Picks the orientation in stages. The "style"/"ScreenOrientation" config text is matched
        // without regard to case: "Landscape" gives SensorLandscape and "Portrait" gives Portrait.
        // "Auto", any other text or an unreadable config give Unspecified, which passes on to the
        // device preference and then the default. Example: no config, no device preference, not
        // kiosk and GetScreenSize() of 5.0 gives Portrait, while 8.0 gives Sensor.
        public override Android.Content.PM.ScreenOrientation ScreenOrientationDefault
        {
            get
            {
                ScreenOrientation result = ScreenOrientation.Unspecified;

                string strvalue = string.Empty;
                try
                {
                    // Any exception while reading the configuration section is treated the same as
                    // a missing value.
                    strvalue = MainApp.Configuration["style"]["ScreenOrientation"];
                }
                catch { strvalue = string.Empty; }
                if (!string.IsNullOrEmpty(strvalue))
                {
                    if (0 == string.Compare(strvalue, "Landscape", StringComparison.OrdinalIgnoreCase))
                        result = ScreenOrientation.SensorLandscape;
                    else if (0 == string.Compare(strvalue, "Portrait", StringComparison.OrdinalIgnoreCase))
                        result = ScreenOrientation.Portrait;
                    else if (0 == string.Compare(strvalue, "Auto", StringComparison.OrdinalIgnoreCase))
                        result = ScreenOrientation.Unspecified;
                }

                // Reached for "Auto" as well, because it maps to Unspecified.
                if (result == ScreenOrientation.Unspecified)
                {
                    bool needDefault = true;
                    if (CommonDevice.Current != null)
                    {
                        if (CommonDevice.Current.PreferredScreenOrientation is not null)
                        {
                            needDefault = false;
                            result = CommonDevice.Current.PreferredScreenOrientation.Value;
                        }
                    }
                    if (needDefault)
                    {
                        // Kiosk mode uses fixed Landscape, not SensorLandscape, so the screen does
                        // not flip with the sensor.
                        if (FormOptions.Kiosk)
                            result = ScreenOrientation.Landscape;
                        else
                            result = GetScreenSize() < 6.5 ? ScreenOrientation.Portrait : ScreenOrientation.Sensor;
                    }
                }
                return result;
            }
        }
        // Returns 0 when the user override flag is off. Otherwise it returns the stored index plus
        // one, so a stored index of 0 reads as 1 and is not confused with "no override". Example:
        // stored index 2 returns 3.
        public int ScreenOrientationPreferenced
        {
            get
            {
                ISharedPreferences Preferences = PreferenceManager.GetDefaultSharedPreferences(this);
                if (Preferences.GetBoolean("orientationValue21", false))
                {
                    return Preferences.GetInt("orientationValue22", 0) + 1;
                }
                else
                    return 0;
            }
        }
        // A user override takes precedence over ScreenOrientationDefault whenever the override is
        // on.
        public void UpdateOrientation()
        {
            var orientation = ScreenOrientation.Unspecified;
            var userValue = ScreenOrientationPreferenced;
            if (userValue > 0)
            {
                // Only 2 (SensorLandscape) and 3 (Portrait) change the value. Any other positive
                // value, such as 1 from stored index 0, keeps Unspecified and skips
                // ScreenOrientationDefault.
                switch (userValue)
                {
                    case 2: orientation = ScreenOrientation.SensorLandscape; break;
                    case 3: orientation = ScreenOrientation.Portrait; break;
                }
            }
            else
                orientation = ScreenOrientationDefault;

            RequestedOrientation = orientation;
        }
        // Requests the new orientation first, then rebuilds the panel layout for the current
        // landscape state, then reapplies the theme.
        public override void UpdateScreenOrientation()
        {
            UpdateOrientation();

            _panelLayout = GetMaintViewlayout(_layoutMain, _navigationMenuManager, IsLandscape());

            UpdateTheme();
        }
        // Reads "leftPanelbehavior": 0 means use LeftMenuLandscapeShowDefault, 1 means show, and
        // any other number means hide. A missing key also falls back to the default. The result is
        // stored in showQuickActionsMenu.
        public override void UpdateLeftMenuConfig()
        {
            bool? val = null;

            var preference = PreferenceManager.GetDefaultSharedPreferences(this);
            if (preference.Contains("leftPanelbehavior"))
            {
                var pref = preference.GetInt("leftPanelbehavior", 1);
                if (pref == 0) // значение по умолчанию
                    val = LeftMenuLandscapeShowDefault;
                else
                    val = pref == 1;
            }
            else
                val = LeftMenuLandscapeShowDefault;

            if (val.HasValue && val.HasValue)
                showQuickActionsMenu = val.Value;
            else
                showQuickActionsMenu = LeftMenuLandscapeShowDefault;
        }
        // Kiosk mode always hides the menu. Otherwise the device's "left menu hidden" preference
        // is inverted and used. Without a device preference, "ShowQuickActionsMenu" from the style
        // config is used if bool.TryParse accepts it. Empty or unparsable text keeps true.
        public override bool LeftMenuLandscapeShowDefault
        {
            get
            {
                bool result = true;
                if (FormOptions.Kiosk) //киоск
                    result = false;
                else
                {
                    bool needDefault = true;
                    if (CommonDevice.Current != null)
                    {
                        if (CommonDevice.Current.PreferredLeftMenuLandscapeHidden is not null)
                        {
                            needDefault = false;
                            result = CommonDevice.Current.PreferredLeftMenuLandscapeHidden.Value == false;
                        }
                    }
                    if (needDefault)
                    {
                        string configValue = MainApp.Configuration["style"]["ShowQuickActionsMenu"];
                        if (!string.IsNullOrEmpty(configValue))
                        {
                            bool val;
                            if (bool.TryParse(configValue, out val))
                                result = val;
                        }
                    }
                }


                return result;
            }
        }

        // Three-state result: true means hide, false means show, null means nothing configured.
        // "ForceHideActionBar" wins outright. Otherwise any non-empty "ShowActionBar" other than
        // "true" (any case) means hide, so "false" or "yes" both hide it.
        public override bool? ActionBarHidingConfigured
        {
            get
            {
                if (MainApp.Configuration["style"].GetBoolean("ForceHideActionBar", false))
                    return true;

                string configValue = MainApp.Configuration["style"]["ShowActionBar"];
                if (string.IsNullOrEmpty(configValue))
                    return null;
                else
                    return !string.Equals(configValue, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        // A hardware-forced hide overrides configuration, and a null configuration means the
        // action bar is shown.
        public override bool ActionBarShowDefault
        {
            get
            {
                if (ActionBarHidingHardwareForced)
                    return false;

                var val = ActionBarHidingConfigured;
                if (val is null)
                    return true;
                else
                    return !val.Value;
            }
        }

        // Kiosk mode always forces hiding. With a device, its preference decides, and no
        // preference means false. With no device at all, only low-density (ldpi) screens force
        // hiding.
        public override bool ActionBarHidingHardwareForced
        {
            get
            {
                bool force = false;

                if (FormOptions.Kiosk)
                    return true;

                var device = CommonDevice.Current;

                if (device != null)
                {
                    if (device.PreferredActionBarHidden is not null)
                        force = device.PreferredActionBarHidden.Value;
                }
                else
                    force = Resources.DisplayMetrics.DensityDpi == DisplayMetricsDensity.Low;

                return force;
            }
        }

        // Only "true" (any case) gives true, other non-empty text gives false, and empty gives
        // null.
        public override bool? BottomBarHidingConfigured
        {
            get
            {
                string configValue = MainApp.Configuration["style"]["HideBottomBar"];
                if (string.IsNullOrEmpty(configValue))
                    return null;
                else
                    return string.Equals(configValue, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public override Android.Views.ViewStates BottomBarVisibility
        {
            // Always Gone here; this getter does not consult BottomBarHidingConfigured.
            get { return Android.Views.ViewStates.Gone; }
        }

        public override string CurrentAppId => MainApp.ApplicationId;

        public override void ShowFloatingButton()
        {
            FloatingActionButton.Default.Show();
        }
        public override void HideFloatingButton()
        {
            FloatingActionButton.Default.Hide();
        }
        // Reads and writes go straight to the shared default floating button, so the activity
        // keeps no drawable of its own.
        public override Drawable FloatingButtonDrawable
        {
            get
            {
                return FloatingActionButton.Default.FloatingButtonDrawable;
            }
            set
            {
                FloatingActionButton.Default.SetFloatingButtonDrawable(value);
            }
        }
        protected override void RaiseFloatingButtonClickEvent()
        {
            // Runs the click handlers on a thread-pool thread, so they do not run on the calling
            // thread.
            ThreadPool.QueueUserWorkItem(x =>
            {
                FloatingActionButton.Default.RaiseFloatingButtonClickEvent();
            });
        }
        // Returns false whenever a hardware scanner is present. It raises the click and returns
        // true only when the camera scanner is currently showing. The click runs on the calling
        // thread here, unlike in RaiseFloatingButtonClickEvent.
        public override bool RaiseFloatingButtonClickIfScannerActive()
        {
            bool buscanner = false;
            if (CommonDevice.Current != null)
                buscanner = CommonDevice.Current.IsHardwareScanner;

            if (buscanner)
                return false;
            else if (Alnotor.Warehouse.Compact.Camera.Device.Current != null && Alnotor.Warehouse.Compact.Camera.Device.Current.IsShowing)
            {
                FloatingActionButton.Default.RaiseFloatingButtonClickEvent();
                return true;
            }
            return false;
        }

        // для запуска из сторонних программ
        private static void RegisterNewApp(AppInstanceInfo selected)
        {
            var apps = GetCheckedAppList(true, true);
            AppInstanceInfo.FillPathes(selected);

            var old = apps.FindById(selected.Id);

            if (old == null)
                selected.Save();
            else
                UpdateBase(selected, old);
        }
        // Copies the existing configuration and document paths onto the incoming record before
        // saving, so the updated app keeps using the folders already on the device.
        private static void UpdateBase(AppInstanceInfo info, AppInstanceInfo old)
        {
            info.ConfigurationPath = old.ConfigurationPath;
            info.DocumentsPath = old.DocumentsPath;

            info.Save();
        }
        // для запуска из сторонних программ
        private static bool TryAddAndSelect(string appInstance, string addressPort)
        {
            var res = false;
            try
            {
                if (!string.IsNullOrEmpty(appInstance))
                {
                    var selected = DataExchanging.Serializer.Deserialize(appInstance) as AppInstanceInfo;
                    if (selected != null && !Config.Config.Instance.IsAppFiltered(selected))
                    {
                        //Проверяем, есть ли уже такое приложение в конфиге. Если есть - обновляем в конфиге пути
                        selected.MSServerAddress = addressPort;
                        // Register first, so the session below never names an app that was not
                        // stored.
                        RegisterNewApp(selected);


                        FormStack.Session["QuickRun"] = true;
                        FormStack.Session["AppId"] = selected.Id;

                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("TryAddAndSelect", ex);
            }
            return res;
        }

        private bool CaptureScannedBaseString(string url)
        {
            bool res = false;
            string error = null;
            if (url.StartsWith("mobilesmarts://"))
            {
                try
                {
                    MSConnectionString con = null;
                    try
                    {
                        con = MSConnectionString.Parse(url);
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }

                    if (error == null && !string.IsNullOrEmpty(con.MainHost))
                    {
                        string urlScheme = con.UrlScheme;
                        if (urlScheme == "mobilesmarts")
                            urlScheme = "http";

                        ManagerService service = ManagerService.GetService(urlScheme + "://" + con.MainHost + "/" + con.BaseIdentifierAsString);
                        if (service != null)
                        {
                            service.Timeout = 5000;
                            bool error2 = false;
                            string appInstance = null;
                            string addressPort = null;
                            try
                            {
                                appInstance = service.GetServerAppInstanceById(con.BaseIdentifierAsString);
                                addressPort = service.AddressPort;
                            }
                            catch (Exception)
                            {
                                error2 = true;
                            }
                            // Alternate hosts are tried only when the request to the main host
                            // threw, and in the order the connection string lists them.
                            if (error2 && con.HaveAltHosts)
                            {
                                foreach (var host in con.AltHosts)
                                {
                                    bool error3 = false;
                                    try
                                    {
                                        // Each alternate host gets the same service URL shape and
                                        // the same 5000 timeout as the main host.
                                        service = ManagerService.GetService(urlScheme + "://" + host + "/" + con.BaseIdentifierAsString);

                                        if (service != null)
                                        {
                                            service.Timeout = 5000;
                                            appInstance = service.GetServerAppInstanceById(con.BaseIdentifierAsString);
                                            addressPort = service.AddressPort;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        error3 = true;
                                    }
                                    // The first host whose calls finish without an exception ends
                                    // the loop, even if it returned no instance; the check below
                                    // then decides.
                                    if (!error3)
                                        break;
                                }

                            }

                            if (!string.IsNullOrEmpty(appInstance) && !string.IsNullOrEmpty(addressPort))
                                res = TryAddAndSelect(appInstance, addressPort);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception in this path is logged, and the method returns false.
                    Alnotor.Log.Write(LR.Get("Error when scanning the database barcode."), ex);
                }
            }
            return res;
        }
        // для запуска из сторонних программ и System Board
        private bool TryParseIntent()
        {
            bool result = false;
            if (Intent.Action == Android.Content.Intent.ActionView && !string.IsNullOrEmpty(Intent.DataString))
            {
                result = CaptureScannedBaseString(Intent.DataString);
            }
            else if (!string.IsNullOrEmpty(Intent.Action) && Intent.Action.StartsWith(ExtraKey))
            {
                FormStack.Session["IntentRun"] = true;
                // Clears any current application id. When no AppId extra is present, no AppId is
                // put into the session by this branch.
                MainApp.ApplicationId = null;
                var appId = this.Intent.Extras == null ? "" : this.Intent.Extras.GetString("AppId", "");
                if (!string.IsNullOrEmpty(appId))
                    FormStack.Session["AppId"] = appId;

                var intentReply = this.Intent.Extras == null ? string.Empty : this.Intent.Extras.GetString("IntentReply", string.Empty);
                if (!string.IsNullOrEmpty(intentReply))
                    FormStack.Session["IntentReply"] = intentReply;

                var document = this.Intent.Extras == null ? string.Empty : this.Intent.Extras.GetString("IntentDocument", string.Empty);
                if (!string.IsNullOrEmpty(document))
                {
                    // A document extra sets both the MainApp flag and the session string, so the
                    // two are always set together.
                    MainApp.IsIntentWithDocument = true;
                    FormStack.Session["IntentDocumentString"] = document;
                }
            }
            return result;
        }
        // если Intent содержит инструкцию запустить приложение как сервис, устанавливаем соответствуующее свойство в конфиге
        private bool TryParseAutorunIntent()
        {
            bool res = false;
            if (Intent.HasExtra("SetAutoRun") && Intent.Extras.GetBoolean("SetAutoRun", false))
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                if (prefs != null)
                    prefs.Edit().PutBoolean("autoRun", true).Commit();

                res = true;
            }
            return res;
        }
        private LockReceiver lockReceiver;
        // Used both as the result-broadcast callback and as a direct call. The null check means
        // lockReceiver is unregistered at most once, however many times this runs.
        private void RegisterLockAcquired()
        {
            //Устанавливаем флаг, что блокировка произошла
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            prefs.Edit().PutBoolean("lockAcquired", true).Commit();
            if (lockReceiver != null)
            {
                UnregisterReceiver(lockReceiver);
                lockReceiver = null;
            }
        }
        // If lock-task mode is already permitted for this package, only the flag is set. Otherwise
        // the first receiver for the helper action is sent an explicit broadcast that needs a
        // permission, with lockReceiver waiting for the result action. If a service also answers
        // that intent, it is started directly and the flag is set without waiting for the result.
        // When no receiver is found, nothing is sent and the flag stays unset. Exceptions are
        // logged.
        private void SetLockTaskAppIfNeed()
        {
            try
            {
                DevicePolicyManager dpManager = (DevicePolicyManager)GetSystemService(Context.DevicePolicyService);
                if (dpManager.IsLockTaskPermitted(PackageName) == false)
                {
                    Intent intent = new Intent("alnotor.InstallHelper");
                    var list = PackageManager.QueryBroadcastReceivers(intent, PackageInfoFlags.Receivers);
                    bool messageSent = false;
                    if (list != null && list.Count > 0)
                    {
                        // Only the first matching receiver is used, even if several packages
                        // answer.
                        ResolveInfo resolveInfo = list[0];
                        var compCallback = new ComponentName(resolveInfo.ActivityInfo.PackageName, "alnotor.warehouse.compact.InstallHelperReceiver");
                        intent.SetPackage(resolveInfo.ActivityInfo.PackageName);
                        intent.SetComponent(compCallback);
                        intent.PutExtra("PackageName", PackageName);

                        lockReceiver = new LockReceiver(RegisterLockAcquired);

                        var ifLock = new IntentFilter("alnotor.InstallHelper.Result");
                        // The receiver is registered before the broadcast is sent, so a quick
                        // reply still reaches it.
                        RegisterReceiver(lockReceiver, ifLock);

                        SendBroadcast(intent, "com.alnotor.InstallHelperPermission");

                        messageSent = true;
                    }

                    if (messageSent)
                    {
                        list = PackageManager.QueryIntentServices(intent, PackageInfoFlags.Services);
                        if (list != null && list.Count > 0)
                        {
                            var compService = new ComponentName(list[0].ServiceInfo.PackageName, list[0].ServiceInfo.Name);

                            Intent serviceIntent = new Intent(intent);
                            serviceIntent.SetComponent(compService);
                            serviceIntent.PutExtra("PackageName", PackageName);

                            StopService(serviceIntent);


                            // From API 26, an app in the background may not start a service with
                            // StartService, so StartForegroundService is used there.
                            if ((int)Build.VERSION.SdkInt >= 26)
                                StartForegroundService(serviceIntent);
                            else
                                StartService(serviceIntent);

                            StopService(serviceIntent);

                            // Setting the flag here also unregisters lockReceiver, so a result
                            // broadcast that arrives later is not handled.
                            RegisterLockAcquired();
                        }
                    }
                }
                else
                {
                    RegisterLockAcquired();
                }
            }
            catch (Exception ex)
            {
                Alnotor.Log.Write("SetLockTaskAppIfNeed", ex, Alnotor.Log.LogType.ERR);
            }
        }
        // Puts SQLite into serialized threading mode. SQLite accepts this only before it is
        // initialized, which is why OnCreate calls it before anything else. A failure is only
        // logged and startup goes on.
        private void InitMonoSQliteSerialized()
        {
            try
            {
                Mono.Data.Sqlite.SqliteConnection.SetConfig(Mono.Data.Sqlite.SQLiteConfig.Serialized);
            }
            catch (Exception)
            {
                Alnotor.Log.Write(LR.GetLog("Error setting Mono.Data.Sqlite.SQLiteConfig.Serialized"), Log.LogType.ERR);
            }
        }
        // Copies the embedded printer-model XML to the launch directory only when no file exists
        // there, so an existing file is never overwritten. If the resource is missing, nothing is
        // written. Errors are logged.
        void CheckPrinterModels()
        {
            try
            {
                var file = "Alnotor.Warehouse.Compact.PrintingLblLabels.PrinterModels.xml";
                var externalFile = System.IO.Path.Combine(MainApp.LaunchDirectory, "PrinterModels.xml");
                if (!System.IO.File.Exists(externalFile))
                {
                    using (var stream = typeof(Alnotor.Printing.Labels.PrinterSetting).Assembly.GetManifestResourceStream(file))
                    {
                        if (stream is not null)
                        {
                            using (var destStream = System.IO.File.Create(externalFile))
                            {
                                stream.CopyTo(destStream);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Alnotor.Log.Write(ex);
            }
        }

        // Order matters here. The app theme replaces the splash theme and SQLite is configured
        // before base.OnCreate. The previous-crash check is also taken before base.OnCreate. Then
        // the form stack owner and URL handler are set. After that, either the permission chain
        // starts or crash logs are sent, and the completion handler resumes the chain. Because of
        // the await, the last two statements run only after the permission task completes.
        protected override async void OnCreate(Bundle bundle)
        {
            SetTheme(Resource.Style.AppTheme);
            InitMonoSQliteSerialized();

            var intent = this.Intent;
            if (intent != null && intent.Extras != null && intent.Extras.GetBoolean("WasInPreferenceActivity", false))
            {
                // Keeps the whole extras bundle in the session, not only the flag.
                FormStack.Session["WasInPreferenceActivity"] = intent.Extras;
            }

            RegisterReceiver(_usbCheckState, new IntentFilter("android.hardware.usb.action.USB_STATE"));
            RegisterReceiver(_connectionCheckState, new IntentFilter(ConnectivityManager.ConnectivityAction));
            var isCrashed = CrashDetector.IsCrashedPreviously(this);
            base.OnCreate(bundle);

            FormStack.OwnerForm = this;
            TextBlock.OnUrlDirection += OnUrlDirection;
            if (!isCrashed)
            {
                await RequestPermissionsAndStart(true, bundle);
            }
            else
            {
                MainApp.InitLogger(this);
                IsCrashDetectedAskToSendLogs = true;
                LR.InitializeAssets();
                // Removes the handler before adding it, so it stays attached once even if OnCreate
                // runs again.
                CrashDetector.CrashLogsSendingCompleteOrCanceled -= CrashDetector_CrashLogsSendingCompleteOrCanceled;
                CrashDetector.CrashLogsSendingCompleteOrCanceled += CrashDetector_CrashLogsSendingCompleteOrCanceled;
                CrashDetector.SendCrashLogs(this, bundle);
            }

            FormStack.Opened += FormStack_Opened;
            CheckBoxRender.Instance.InitializeBitmaps(this);
        }

        // Acts only on the first open with a non-null sender. It then unsubscribes, closes the
        // splash, and enters device lock mode in kiosk mode or when a kiosk lock is needed. A null
        // sender leaves the subscription in place.
        private void FormStack_Opened(object sender, EventArgs e)
        {
            if (sender is not null)
            {
                FormStack.Opened -= FormStack_Opened;
                Splash.Close();

                if (FormOptions.Kiosk || FormOptions.KioskModeLockNeeded)
                {
                    CommonDevice.Current?.EnterLockMode();
                }
            }
        }

        // A "file:" prefix is cut off to give a local path. For example, "file:/data/a.pdf"
        // becomes "/data/a.pdf", which is opened with actionType as its MIME type. Any other
        // string is parsed as a URI and opened with VIEW, and actionType is ignored. An empty path
        // after the prefix does nothing. Failures such as no matching activity are logged.
        private void OnUrlDirection(string strDirection, string actionType)
        {
            try
            {
                if (strDirection.StartsWith(@"file:"))
                {
                    string strFile = strDirection.Substring(5);
                    if (!string.IsNullOrEmpty(strFile))
                    {
                        Intent openIntent = new Intent(Android.Content.Intent.ActionView);

                        Java.IO.File javaFile = new Java.IO.File(strFile);

                        Android.Net.Uri uriFile = null;

                        if ((int)Build.VERSION.SdkInt >= 24)
                        {
                            uriFile = FileProvider.GetUriForFile(this, "com.alnotor.android.MobileSMARTS.v3.provider", javaFile);

                            openIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission); // обязан дать разрешения чтения для Adobe Reader, по другому ни чего не покажет или "нет приложения"

                        }
                        else
                            uriFile = Android.Net.Uri.FromFile(javaFile);

                        openIntent.SetDataAndType(uriFile, actionType);
                        // NewTask lets the viewer start as its own task.
                        openIntent.AddFlags(ActivityFlags.NewTask);

                        this.StartActivity(openIntent);
                    }
                }
                else
                {
                    Android.Net.Uri link = Android.Net.Uri.Parse(strDirection);
                    Intent openLink = new Intent(Intent.ActionView, link);
                    this.StartActivity(openLink);
                }
            }
            catch (Exception ex1)
            {
                Alnotor.Log.Write(ex1);
            }
        }

        // True while the crash-log prompt is pending, and set back to false once sending completes
        // or is cancelled.
        bool IsCrashDetectedAskToSendLogs = false;
        // Runs once, because it unsubscribes itself. It expects the saved-state bundle as sender;
        // any other sender resumes startup with a null bundle.
        private async void CrashDetector_CrashLogsSendingCompleteOrCanceled(object sender, EventArgs e)
        {
            IsCrashDetectedAskToSendLogs = false;
            CrashDetector.CrashLogsSendingCompleteOrCanceled -= CrashDetector_CrashLogsSendingCompleteOrCanceled;
            var bundle = sender as Android.OS.Bundle;
            await RequestPermissionsAndStart(true, bundle);
        }

        // Schedules a one-shot launch of this activity 1000 ms from now and then exits the
        // process, so the new instance starts after this one is gone. The crash extra marks a
        // restart caused by a crash. Request code 999 identifies the pending intent.
        public override void RestartApplication(int errorCode = 0, bool crash = false)
        {
            var restartIntent = new Intent(this, typeof(BaseForm));
            if (crash)
                restartIntent.PutExtra("crash", true);
            restartIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask);
            var intent = PendingIntent.GetActivity(Android.App.Application.Context, 999, restartIntent, PendingIntentFlags.OneShot);

            // Перезапуск с задержкой, чтобы точно запустить программу после Finish.
            var mgr = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                // From API 19, Set is inexact and may fire much later. SetExact is used instead,
                // and from API 23 SetExactAndAllowWhileIdle, which also fires in Doze.
                if ((int)Build.VERSION.SdkInt >= 23)
                    mgr.SetExactAndAllowWhileIdle(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, intent); // запустить сервис с точным таймаутом.
                else
                    mgr.SetExact(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, intent); // запустить сервис с точным таймаутом.
            }
            else
            {
                mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, intent); // запустить сервис с таймаутом.
            }

            FinishApplication(errorCode);
        }
        // Tells the crash detector the app is closing normally, stops the kiosk pinger, releases
        // all devices, then finishes and exits with errorCode. Exit ends the process, so this
        // method never returns to its caller.
        public override void FinishApplication(int errorCode = 0)
        {
            CrashDetector.OnApplicationClosing(this);

            //если фоновый сервис запущен, останавливаем его
            if (FormOptions.Kiosk)
                Alnotor.Warehouse.Compact.Services.MonitorService.IntentPinger.Stop();

            //отключение сканера
            CommonDevice.DisposeAll();

            Finish();
            Java.Lang.JavaSystem.Exit(errorCode);
        }
        HashSet<string> PDTRequiringDeviceRebootAfterInstallationPlugin = new HashSet<string>();
        // Explains, then requests camera permission, with no callbacks for grant or denial, so the
        // result is not awaited and nothing follows from it. Does nothing when the permission is
        // already held.
        async Task CheckAndRequestCameraPermission()
        {
            if (!CheckHavePermission(Android.Manifest.Permission.Camera))
            {
                var rights = new string[] { Android.Manifest.Permission.Camera };
                var str = LR.Get("To use device camera for barcode scanning, you must obtain permission to access the camera.\n\nOtherwise, you will be unable to use this convenient app function.");
                ShowMessagePermission(this, str, () =>
                {
                    CheckAndRequestPermissions(rights, null, null, true);
                });
            }
        }
        // On API 29 and later no phone-state request is made and startup goes on directly. Below
        // that, the request is made only when the config needs a device id and the permission is
        // missing. Grant, or "CONTINUE" after a denial, both lead to StartAfterRequestPermissions.
        // "OPEN SETTINGS" only opens the app's settings page and does not continue startup.
        async Task CheckAndRequestPhoneStatePermission(Android.OS.Bundle bundle)
        {
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                await StartAfterRequestPermissions(bundle);
            }
            else if (Config.Config.Instance.NeedDeviceId && !this.CheckHavePermission(Android.Manifest.Permission.ReadPhoneState))
            {
                var rights = new string[] { Android.Manifest.Permission.ReadPhoneState };
                var str = LR.Get("To get IMEI or serial number, the app needs permission to access the device status.\n\nWithout this permission, you will have problems obtaining a license for the program.");

                ShowMessagePermission(this, str, () =>
                {
                    CheckAndRequestPermissions(rights,
                        () => _ = StartAfterRequestPermissions(bundle), () =>
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            var str0 = LR.Get("Permission required");
                            var str1 = LR.Get("To get an IMEI or serial number, the app needs device status access permission and we have red flags on permission requests. You can find this permission in the settings of the launcher of your device.");
                            var str2 = LR.Get("OPEN SETTINGS");
                            var str3 = LR.Get("CONTINUE");
                            alert.SetTitle(str0);
                            alert.SetMessage(str1);
                            alert.SetPositiveButton(str2, (senderAlert, args) =>
                            {
                                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                                intent.AddCategory(Intent.CategoryDefault);
                                intent.SetData(Android.Net.Uri.Parse("package:" + this.PackageName));
                                LaunchApp(intent);
                            });
                            alert.SetNegativeButton(str3, (senderAlert, args) =>
                            {
                                _ = StartAfterRequestPermissions(bundle);
                            });
                            Android.App.Dialog dialog = alert.Create();
                            dialog.Show();
                        }, false);
                }
                );
            }
            else
            {
                await StartAfterRequestPermissions(bundle);
            }
        }
        // Storage permission comes first in the chain. When held, it moves on to the phone-state
        // step. When granted, the same happens. When denied, a dialog offers settings or cancel.
        // Example: a first denial and then cancel repeats the request with first = false. A second
        // denial and cancel shows a closing notice, and its OK clears IntentShutdown and finishes
        // the app.
        async Task CheckAndRequestStoragePermission(bool first, Android.OS.Bundle bundle)
        {
            if (this.CheckHavePermission(Android.Manifest.Permission.WriteExternalStorage))
            {
                await CheckAndRequestPhoneStatePermission(bundle);
            }
            else
            {
                var rights = new string[] { Android.Manifest.Permission.WriteExternalStorage };
                var str = LR.Get("To use the app, you must obtain permission to access files.\n\nThis is mandatory – the app cannot work without this permission and will be closed. ");

                ShowMessagePermission(this, str, () =>
                {
                    CheckAndRequestPermissions(rights,
                        () => _ = CheckAndRequestPhoneStatePermission(bundle), async () =>
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle(LR.Get("Permission required"));
                            alert.SetMessage(LR.Get("To write data and store logs, the app needs file system access permission and we have red flags on permission requests. You can find this permission in the settings of the launcher of your device."));
                            alert.SetPositiveButton(LR.Get("OPEN SETTINGS"), (senderAlert, args) =>
                            {
                                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                                intent.AddCategory(Intent.CategoryDefault);
                                intent.SetData(Android.Net.Uri.Parse("package:" + this.PackageName));
                                LaunchApp(intent);
                            });
                            alert.SetNegativeButton(LR.Get("CANCEL"), async (senderAlert, args) =>
                            {
                                if (first)
                                    await CheckAndRequestStoragePermission(false, bundle);
                                else
                                {
                                    var dialogExit = ProgressMessage.ConfirmCancel(LR.Get("Information"), LR.Get("To work, it is necessary to obtain permission to write files. The program is being closed."), "OK", string.Empty, true);
                                    dialogExit.AddAfterOkAction(() =>
                                    {
                                        MainActivity.IntentShutdown = false;
                                        FinishApplication();
                                    });
                                    dialogExit.Show();
                                }
                            });
                            Android.App.Dialog dialog = alert.Create();
                            dialog.Show();
                        }, !first);
                });
            }
        }
    }
}
