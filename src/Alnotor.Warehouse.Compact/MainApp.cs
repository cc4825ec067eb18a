/*
 * Holds the compact client's process-wide state in static members: the opened application, the
 * user and warehouse, the lazily read client configuration and the Android context. Start-up runs
 * StartupInitializeFirst to record the context and create the main folder, then StartupInitialize
 * to create the data folders, store the running version in shared preferences and copy
 * forceSelectAppId into the form session. SelectApp and SelectAppCloud both go into Open. Open
 * wipes the previous user, warehouse, action session and Environment, then loads Environment.xml,
 * downloading it from the application's server when the file is missing. Assigning CurrentUser or
 * CurrentWarehouse raises the matching changed event.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Alnotor.CompactForms;
using Alnotor.Connectivity.CloudLite;
using Alnotor.Infrastructure;
using Alnotor.Warehouse.Compact.Config;
using Android.App;
using Android.Content;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// The application state: the opened application, the user, the warehouse, the client configuration; start-up.
    /// </summary>
    public static class MainApp
    {
        /// <summary>
        /// Created on the first read of Configuration and kept for the life of the process;
        /// DeinitializeAllDataAndServices does not reset it.
        /// </summary>
        private static ClientConfiguration _configuration;
        /// <summary>
        /// DeinitializeAllDataAndServices writes these two fields directly, so clearing them there
        /// raises no changed event.
        /// </summary>
        private static User _currentUser;
        private static Warehouse _currentWarehouse;

        /// <summary>
        /// Raised with a null sender on every assignment to CurrentUser, including one that assigns
        /// the same user again.
        /// </summary>
        public static event EventHandler CurrentUserChanged;

        public static event EventHandler CurrentWarehouseChanged;

        /// <summary>
        /// The start-up methods set this only while it is still null; members that need a context
        /// fall back to Application.Context when it is unset.
        /// </summary>
        public static Context Context { get; set; }

        public static string LaunchDirectory
        {
            get { return PathConfiguration.MainPath; }
        }

        /// <summary>MainPath/ClientConfig.xml.</summary>
        public static ClientConfiguration Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    // Reads ClientConfig.xml from the main path, the same folder that
                    // StartupInitializeFirst creates.
                    _configuration = new ClientConfiguration(Path.Combine(PathConfiguration.MainPath, "ClientConfig.xml"));
                }
                return _configuration;
            }
        }

        public static bool IsDebug
        {
            get { return false; }
        }

        /// <summary>No remote debugging panel in this client.</summary>
        public static DebugPanel Debugger
        {
            get { return null; }
        }

        public static string ProgramVersion
        {
            get
            {
                try
                {
                    // Prefers the context kept here; Application.Context covers calls made before
                    // any activity was recorded.
                    var context = Context ?? Application.Context;
                    return context.PackageManager.GetPackageInfo(context.PackageName, default).VersionName;
                }
                catch (Exception)
                {
                    // When the package lookup throws, the assembly version is reported instead, so
                    // the property always has some value to log.
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }
        }

        public static string DeviceId { get; private set; }

        public static AppInstanceInfo CurrentApp { get; set; }

        public static string ApplicationId { get; set; }

        public static bool IsIntentWithDocument { get; set; }

        public static bool ShowBottomPanel { get; set; }

        public static bool EndAppFlag
        {
            // True only when the session value under EndApp is a boxed bool true; a null value or
            // one of any other type reads as false.
            get { return FormStack.Session["EndApp"] is bool b && b; }
        }

        /// <summary>
        /// Reads ChangeApp in the same way as EndAppFlag reads EndApp.
        /// </summary>
        public static bool ChangeAppFlag
        {
            get { return FormStack.Session["ChangeApp"] is bool b && b; }
        }

        public static User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                _currentUser = value;
                // Raised after the field is written, so a handler that reads CurrentUser already
                // sees the new value.
                CurrentUserChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static Warehouse CurrentWarehouse
        {
            get { return _currentWarehouse; }
            set
            {
                _currentWarehouse = value;
                CurrentWarehouseChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static Warehouse CurrentWarehouseWithNull
        {
            get { return _currentWarehouse; }
        }

        public static string CurrentWarehouseId
        {
            // Null when no warehouse is selected, rather than throwing.
            get { return _currentWarehouse?.Id; }
        }

        public static UserGroup CurrentGroup
        {
            // Null when there is no user, and also when the user has no group.
            get { return _currentUser?.Group; }
        }

        public static Task StartupInitializeFirst(Activity activity)
        {
            // An earlier context is kept, so only the first activity passed in is recorded.
            Context = Context ?? activity;
            try
            {
                Directory.CreateDirectory(PathConfiguration.MainPath);
            }
            catch (Exception ex)
            {
                // The failure is only logged and the returned task still completes, so start-up
                // goes on without the folder.
                Log.Write("StartupInitializeFirst", ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>Prepares the data folders and remembers the running version; false when that fails.</summary>
        public static bool StartupInitialize()
        {
            try
            {
                // CreateDirectory leaves a folder that already exists untouched, so running this
                // on every start-up is harmless.
                Directory.CreateDirectory(Path.Combine(PathConfiguration.MainPath, "ExchangeCache"));
                Directory.CreateDirectory(Path.Combine(PathConfiguration.MainPath, "Documents"));
                Log.Write("Mobile SMARTS " + ProgramVersion + " started");

                var context = Context ?? Application.Context;
                // Apply writes the preferences in the background; last_Version ends up holding the
                // version of this run.
                var editor = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context).Edit();
                editor.PutString("last_Version", ProgramVersion);
                editor.Apply();
                CheckUpdate.StartCheck();
                // the application to open at start, named in the configuration file
                FormStack.Session["forceSelectAppId"] = Configuration.AppSettings["forceSelectAppId"];
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends here with false after it is logged, and
                // the steps that already finished are not undone.
                Log.Write("StartupInitialize", ex);
                return false;
            }
        }

        public static void InitLogger(Activity activity)
        {
            Context = Context ?? activity;
            Log.Write("Logger initialized");
        }

        public static void RegisterDeviceId()
        {
            try
            {
                // If the lookup throws, DeviceId keeps its previous value, which is null until the
                // first success.
                DeviceId = CommonDevice.GetDeviceId();
                Log.Write("Device id: " + DeviceId);
            }
            catch (Exception ex)
            {
                Log.Write("RegisterDeviceId", ex);
            }
        }

        public static void Pause()
        {
        }

        public static void Resume()
        {
        }

        public static void UpdateBTScannerStatus()
        {
        }

        /// <summary>Makes a written file (or every file of a folder) visible to a PC over USB.</summary>
        public static void NotifyFileChanged(string path)
        {
            try
            {
                // A folder is checked first, so a path that names a folder never goes to the
                // single-file notification.
                if (Directory.Exists(path))
                {
                    LaunchDirectoryHelper.NotifyDirChanged(path);
                }
                else if (File.Exists(path) && (Context ?? Common.Context) != null)
                {
                    // A file is announced only when some context is known; a path that is neither
                    // a folder nor an existing file is ignored.
                    LaunchDirectoryHelper.NotifyFileChanged(Context ?? Common.Context, path);
                }
            }
            catch (Exception ex)
            {
                Log.Write("NotifyFileChanged " + path, ex);
            }
        }

        /// <summary>The application to open at once: the one named by Session["AppId"].</summary>
        public static AppInstanceInfo GetAppInfo()
        {
            // The as-cast turns a non-string value into null, and a null or empty id returns null
            // without any search.
            var id = FormStack.Session["AppId"] as string;
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return AppInstanceInfo.SearchEarlyConnectedApps(true).FindById(id);
        }

        /// <summary>The cached description of the application, read again.</summary>
        public static AppInstanceInfo RefreshAppInfo(AppInstanceInfo info)
        {
            // Falls back to the info passed in when the fresh list has no entry with its Id, so a
            // non-null argument never comes back as null.
            return AppInstanceInfo.SearchEarlyConnectedApps(true).FindById(info.Id) ?? info;
        }

        public static void DeinitializeAllDataAndServices()
        {
            _currentUser = null;
            _currentWarehouse = null;
            ActionsApplication.Current = null;
            ActionSession.ActiveSession = null;
            // Environment.Clear replaces every list with an empty one and forgets the handler
            // names.
            Environment.Clear();
        }

        /// <summary>
        /// Opens the application: loads its Environment.xml. Throws UnauthorizedAccessException when the application needs
        /// server authorization and no password was given yet; calls back false when the database can't be opened.
        /// </summary>
        public static void SelectApp(AppInstanceInfo info, Action<bool> callback, bool quick)
        {
            // Exceptions thrown by Open, such as the authorization exception, reach the caller
            // unchanged.
            Open(info, callback);
        }

        public static void SelectAppCloud(CloudLiteInfo cloudInfo, AppInstanceInfo info, Action<bool> callback, bool quick)
        {
            if (info != null)
            {
                // The cloud info is attached before the check below, so it stays on info even when
                // opening is refused.
                info.CloudLiteInformation = cloudInfo;
            }
            // A cloud info without an InternetExchangeMode fails at once with false, before any
            // current state is cleared; a null cloudInfo goes on to Open.
            if (cloudInfo != null && cloudInfo.InternetExchangeMode == null)
            {
                callback?.Invoke(false);
                return;
            }
            Open(info, callback);
        }

        private static void Open(AppInstanceInfo info, Action<bool> callback)
        {
            // Runs first, so a failed open leaves behind no user, warehouse or database from the
            // previous application.
            DeinitializeAllDataAndServices();
            CurrentApp = info;
            ApplicationId = info?.Id;
            // CurrentApp, ApplicationId and ActionsApplication.Current are set before the
            // authorization check, so they still point at info when that check throws.
            ActionsApplication.Current = info == null ? null : new ActionsApplication(info);

            // Throws before any file is read when the application needs server authorization and
            // AuthorizationService.ForceAuthPwd is null or empty; the callback is then not called.
            if (info != null && info.HasServerAuth && string.IsNullOrEmpty(AuthorizationService.ForceAuthPwd))
            {
                throw new UnauthorizedAccessException(LR.Get("Authorization required"));
            }

            var opened = false;
            try
            {
                // With a null info this line throws, and the catch below reports false.
                var file = Path.Combine(info.ConfigurationPath, "Environment.xml");
                if (!File.Exists(file))
                {
                    // Download returns without writing when no server address is known, and Load
                    // then fails on the missing file.
                    Download(info, file);
                }
                Environment.Load(file);
                Log.Write("Application opened: " + info.Id);
                opened = true;
            }
            catch (Exception ex)
            {
                Log.Write("Can't open the application " + info?.Id, ex);
                // Load fills its lists as it goes, so clearing here drops anything it read before
                // it failed.
                Environment.Clear();
            }

            // Called once on every path that reaches this line, with true only when Load finished.
            callback?.Invoke(opened);
        }

        /// <summary>The database of an application added from its server: GET http://&lt;MSServerAddress&gt;/&lt;Id&gt;/Environment.xml.</summary>
        private static void Download(AppInstanceInfo info, string file)
        {
            if (string.IsNullOrEmpty(info.MSServerAddress))
            {
                return;
            }

            var address = info.MSServerAddress.Contains("://") ? info.MSServerAddress : "http://" + info.MSServerAddress;
            var url = address.TrimEnd('/') + "/" + info.Id + "/Environment.xml";
            // The request runs synchronously on the calling thread, with a 30-second timeout.
            var text = DataStorage.Call("GetEnvironment", () =>
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    return client.GetStringAsync(url).GetAwaiter().GetResult();
                }
            });
            // The configuration folder may not exist yet for an application that was never opened,
            // so it is created before the file is written.
            Directory.CreateDirectory(info.ConfigurationPath);
            File.WriteAllText(file, text);
        }

        public static void ProcessLogin()
        {
            FormStack.OwnerForm.ProcessLogin();
        }

        /// <summary>
        /// A do-nothing panel: it reports itself as never connected and has nothing to release.
        /// </summary>
        public class DebugPanel : IDisposable
        {
            public bool IsPanelConnected
            {
                get { return false; }
            }

            public void Dispose()
            {
            }
        }
    }
}
