/*
 * Drives start-up from choosing an app instance to showing the main form, and also shutdown and
 * crash handling. AfterOnLoad either reopens the app returned by MainApp.GetAppInfo through
 * CallSelectApp or falls back to SelectApp. On success the flow continues through the before-start
 * and start workflows, then Login, CheckLogin, SelectWarehouse and StartMainForm, which may run
 * the group's own workflow before MainForm appears. Every workflow ends in a handler that
 * continues the chain, so a method returning true means the rest happens later in that handler.
 * The steps share state through FormStack.Session keys such as "QuickRun", "currentUser",
 * "editedDocument", "EndApp" and "ChangeApp".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using AndroidX.Preference;

using Alnotor.Barcoding;
using Alnotor.CompactForms;
using Alnotor.Compact.Hardware;
using Alnotor.Connectivity;
using Alnotor.Connectivity.CloudLite;
using Alnotor.Diagnostics;
using Alnotor.Infrastructure;
using Alnotor.Utils;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact.Config;
using Alnotor.Warehouse.Compact.Infrastructure.AppSelection;
using Alnotor.Warehouse.Compact.Plugins;
using Alnotor.Warehouse.TaskRunning;

using Action = Alnotor.Warehouse.TaskRunning.Action;
using Environment = Alnotor.Warehouse.Environment;
using Process = Android.OS.Process;
using Thread = Java.Lang.Thread;

namespace Alnotor.Warehouse.Compact
{
    public partial class BaseForm : MainActivity, Thread.IUncaughtExceptionHandler
    {
        /// <summary>
        /// Opens one app instance and reports the outcome through callback: true only when
        /// MainApp.SelectApp succeeds, false on failure, on an exception or on an authorization
        /// refusal. If a readable CloudLiteBaseInfo.json sits in the configuration folder, the
        /// whole job goes to CallSelectAppCloud and nothing below runs. The quick flag skips
        /// refreshing the app info and is also passed on to MainApp.SelectApp.
        /// </summary>
        private void CallSelectApp(
            AppInstanceInfo info,
            Action< bool> callback,
            bool quick = false,
            System.Action unAuthAction = null)
        {
            var cloudLiteBasePath = Path.Combine(info.ConfigurationPath, "CloudLiteBaseInfo.json");
            if (File.Exists(cloudLiteBasePath))
            {
                CloudLiteInfo cloudInfo = null;
                // Load errors are swallowed, so an unreadable cloud file leads to the ordinary
                // path rather than an abort.
                try
                {
                    cloudInfo = CloudLiteInfo.Load(cloudLiteBasePath);
                }
                catch (Exception)
                {
                }

                if (cloudInfo != null)
                {
                    CallSelectAppCloud(cloudInfo, info, callback, quick, unAuthAction);
                    return;
                }
            }

            ShowWaitMessage(LR.Get("...updating database information...") + "\r\n" + LR.Get("...Please wait..."));
            try
            {
                if (!quick)
                {
                    info = MainApp.RefreshAppInfo(info);
                }
                
                // The base id and localization are switched to the new app before it is opened, so
                // the wait messages and later UI text use that app's language.
                Common.AppBaseId = info.Id;
                LR.Initialize(info.GetDocumentsPath());
                TextBlock.ClearCache();
                if(LR.CurrentLocalizationAssets!=null)
                {
                    // The language code from the app's localization is set as both the Java
                    // default locale and the activity's resource locale, so platform-formatted
                    // values follow it too.
                    var locale = new Java.Util.Locale(LR.CurrentLocalizationAssets.LanguageCode);
                    Java.Util.Locale.Default = locale;
                    this.Resources.Configuration.SetLocale(locale);
                    this.Resources.UpdateConfiguration(Resources.Configuration, Resources.DisplayMetrics);
                }
                // The first wait message is hidden before the second is shown, so only one is on
                // screen at a time.
                WaitMessage.Hide(this);
                ShowWaitMessage(LR.Get("...opening the database...") + "\r\n" + LR.Get("...Please wait..."));

                try
                {
                    MainApp.SelectApp(info, (fResult) =>
                    {
                        // On failure the diagnostic form opens, but the steps after it still run
                        // and the callback then receives false.
                        if (!fResult)
                        {
                            WaitMessage.Hide(this);
                            ConnectionDiagnosticForm.StartDiagnosticForm(info.IsCloudExchangeMode, info.MSServerAddress, info.SafeDataServerUrl);
                        }

                        LR.InitializeBaseOnly(info.GetDocumentsPath());
                        FormStack.InvokeIfNeeded(() =>
                        {
                            UpdateActionBar(GetAppFolder(info));
                        }, false);

                        // A failure to save the client configuration is only logged and does not
                        // change the result passed to the callback.
                        try
                        {
                            MainApp.Configuration.SaveDocument();
                        }
                        catch (Exception)
                        {
                            Log.Write(LR.GetLog("Failed to save client config file"), Log.LogType.Info);
                        }

                        callback?.Invoke(fResult);
                    }, quick);
                }
                catch (UnauthorizedAccessException)
                {
                    // On an authorization refusal the caller's action runs first, then the action
                    // bar is restyled from this app's documents folder on the UI thread.
                    unAuthAction?.Invoke();

                    FormStack.InvokeIfNeeded(() =>
                    {
                        TextMarkup.CssStyleFolderDB = "";
                        // The brand flag is reset before UpdateActionBar, so the check after it
                        // sees only branding applied for this app; without any, the title falls
                        // back to the authorization text.
                        Rebranding.HasBrandNameApplied = false;
                        TextMarkup.CssStyleFolderDB = info.GetDocumentsPath();

                        UpdateActionBar(GetAppFolder(info));
                        if (!Rebranding.HasBrandNameApplied)
                        {
                            ActionBarManager.SetTitle(LR.Get("Authorization"));
                        }
                    }, false);

                    // Forcing authorization makes CheckLogin take its force-auth branch once the
                    // login flow finishes.
                    AuthorizationService.IsForceAuth = true;
                    MainApp.ProcessLogin();
                    callback?.Invoke(false);
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged, the diagnostic form opens with the app's server
                // settings, and the caller gets false; the finally block hides the wait message on
                // every path.
                Log.Write("CallSelectApp error", ex);
                ConnectionDiagnosticForm.StartDiagnosticForm(info.IsCloudExchangeMode, info.MSServerAddress, info.SafeDataServerUrl);
                callback?.Invoke(false);
            }
            finally
            {
                Log.Write("Select App finally start...", Log.LogType.Info);
                WaitMessage.Hide(this);
                Log.Write("Select App finally exit...", Log.LogType.Info);
            }
        }

        /// <summary>
        /// The splash screen gets the text first; only when Splash.SetMessage returns false is a
        /// separate wait dialog shown.
        /// </summary>
        public void ShowWaitMessage(string text)
        {
            if (!Splash.SetMessage(text))
            {
                WaitMessage.Show(LR.Get(text), this, false, false);
            }
        }

        /// <summary>
        /// Builds the folder name shown in the action bar from the part of ConfigurationPath after
        /// the first "Documents/". For example "/storage/app/Documents/Shop1" gives "Shop1", while
        /// "Documents/Shop1" has the marker at index 0 and gives the Id. A null info gives an empty
        /// string; a missing marker or an exception gives info.Id.
        /// </summary>
        private string GetAppFolder(AppInstanceInfo info)
        {
            if (info == null)
            {
                return string.Empty;
            }

            try
            {
                const string documents = "Documents/";

                var i = info.ConfigurationPath.IndexOf(documents, StringComparison.Ordinal);
                if (i > 0)
                {
                    return info.ConfigurationPath.Substring(i + documents.Length);
                }
            }
            catch
            {
                return info.Id;
            }

            return info.Id;
        }

        private void AskPlugin()
        {
            // Check the availability of the extension module
            var notFoundPlugins = PluginManagerBase.NotFoundPlugins();
            // Only the first missing plugin is handled, and only when its package is bundled with
            // the main app; otherwise nothing is installed.
            if (notFoundPlugins.Length == 0 || !PluginManagerBase.IsPluginFileInMainApp(notFoundPlugins[0]))
            {
                return;
            }

            // Call android application installer
            AndroidOps.DeployFromAsset(
                this, notFoundPlugins[0] + ".apk",
                PluginManagerBase.PluginsAssetsDir);
        }

        /// <summary>
        /// Runs after the form has loaded: it offers a missing plugin and shows any stored firmware
        /// warning. If start-up did not initialize, it either exits when the session asks for it or
        /// opens the diagnostic form, and goes no further.
        /// </summary>
        private void AfterOnLoad()
        {
            AskPlugin();
            if (_incompatibleFirmwareMessage != null)
            {
                MessageBox.Show(FormStack.OwnerForm, _incompatibleFirmwareMessage, LR.Get("Warning!!! "));
            }

            if (!_startupInitialized)
            {
                if (Convert.ToBoolean(FormStack.Session["startupExit"]))
                {                 
                    Exit(false);
                    return;
                }
                ConnectionDiagnosticForm.StartDiagnosticForm(MainApp.CurrentApp.IsCloudExchangeMode, MainApp.CurrentApp.MSServerAddress, MainApp.CurrentApp.SafeDataServerUrl);
                return;
            }

            RunOnUiThread(() =>
            {
                // The preview-scan handler and the Bluetooth scanner status are set up on the UI
                // thread.
                CommonDevice.Current.PreviewScan += MainPreviewScanner_Scan;

                MainApp.UpdateBTScannerStatus();
            });


            try
            {
                // When app info is available, that app is reopened directly. In quick-run mode
                // Login is called whatever the open result was; otherwise only when the open
                // succeeded and no start-up workflow took over.
                var info = MainApp.GetAppInfo();
                if (info != null)
                {
                    CallSelectApp(info, (s_fResult) =>
                    {
                        bool isQuickRun = FormStack.Session.GetBoolean("QuickRun", false);

                        if (isQuickRun)
                        {
                            Login();
                        }
                        else if (s_fResult && !BeginOnStartHandler())
                        {
                            Login();
                        }
                    }, FormStack.Session.GetBoolean("QuickRun", false), null);
                    // Returning here skips the full selection; an exception while getting the info
                    // is logged and falls through to SelectApp.
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }


            // Falls back to full selection with auto-select of a single app; Login follows only on
            // success with no start-up workflow running.
            SelectApp(true, (s_fResult) =>
            {
                if (s_fResult && !BeginOnStartHandler())
                {
                    Login();
                }
            });
        }

        /// <summary>
        /// Once at application startup
        /// </summary>
        /// <param name="autoSelectIfOne"> Automatically select the only available application - will not work if: para. 1) there are no cached applications
        /// or the application does not appear in the cache, para 2) the app specified on the command line is not available, para 3) the app selection on launch is blocked by setting. </param>
        /// <param name="callback">the function/action called when the application is selected</param>
        private void SelectApp(bool autoSelectIfOne, Action<bool> callback = null)
        {
            // Clears the current app, its data and services, and the change/end flags before
            // choosing, so this method can also be re-entered from the exit and before-start
            // workflow handlers.
            MainApp.CurrentApp = null;
            MainApp.DeinitializeAllDataAndServices();
            FormStack.Session["ChangeApp"] = null;
            FormStack.Session["EndApp"] = null;
            DiagnosticsHelper.SetNewLog();

            // Searches for all previously connected apps and may extract the demo configuration
            // when none are found.
            var appList = GetCheckedAppList(extractDemoIfNotExist: true, needAll: true);

            var forceSelectAppId = FormStack.Session["forceSelectAppId"] as string;
            // Check if the app id is defined either in the command line or in the configuration file
            if (!string.IsNullOrEmpty(forceSelectAppId))
            {
                // Reset forceApp
                FormStack.Session["forceSelectAppId"] = null;

                // Start the application if it is available
                if (appList != null)
                {
                    AppInstanceInfo requestedApp = appList.FindById(forceSelectAppId);
                    
                    if ((forceSelectAppId != null) &&
                        (!Config.Config.Instance.IsAppFiltered(requestedApp)))
                    {
                        CallSelectApp(requestedApp, callback);
                        return;
                    }
                }
            }

            // Start the app automatically if it is the only one available 
            // and the autoSelectIfOne param allows that
            if (appList?.Count(x => !Config.Config.Instance.IsAppFiltered(x)) == 1 && autoSelectIfOne)
            {
                var app = appList.FirstOrDefault(x => !Config.Config.Instance.IsAppFiltered(x));

                if (app != null)
                {
                    // Demo-catalog apps can start automatically only if there are no other apps.
                    // If the app is from a demo-catalog then the "Select app" window is opened.
                    if (!string.IsNullOrEmpty(Config.Config.Instance?.AppTypeId) || !app.IsDemo)
                    {
                        CallSelectApp(app, callback);                       
                        return;
                    }
                }
            }
            
            // No app was opened automatically: the action bar title is cleared, the list is stored
            // in the session for the selection screen, and the connection form opens.
            FormStack.InvokeIfNeeded(() =>
            {
                UpdateActionBar(string.Empty);
            }, false);

            if (appList != null && appList.Count > 0)
            {
                FormStack.Session["avaibleApps"] = appList;
            }

            AppsOps.GetAppOps().OpenConnectionToBaseForm();
            if (callback != null)
            {
                // The callback gets false here, so callers do not go on to the login path.
                callback(false);
            }
        }

        /// <summary>
        /// Get a checked list of available applications.
        /// </summary>
        /// <param name="extractDemoIfNotExist">Extract demo database if there are no apps available in the ExchangeCache folder.</param>
        private static AppInstanceInfoList GetCheckedAppList(bool extractDemoIfNotExist, bool needAll)
        {
            // Returns the list of previously connected apps when it has entries. Otherwise, if
            // extraction is allowed and an AppTypeId is set, it extracts the demo configuration
            // when the configuration requires it and searches once more. The recursive call passes
            // false, so there is never more than one extra search; the result can still be null or
            // empty.
            AppInstanceInfoList appList = AppInstanceInfo.SearchEarlyConnectedApps(needAll);
            if (appList != null && appList.Count != 0)
            {
                return appList;
            }

            if (!extractDemoIfNotExist || string.IsNullOrEmpty(Config.Config.Instance.AppTypeId))
            {
                return appList;
            }

            if (Config.Config.Instance.NeedExtractDemo)
            {
                Config.Config.ExtractDemoConfig();
            }

            return GetCheckedAppList(false, needAll: needAll);
        }

        /// <summary>
        /// After Login
        /// </summary>
        private void SelectWarehouse()
        {
            // Without a logged-in user there is nothing to choose for.
            if (MainApp.CurrentUser == null)
                return;

            if (FormStack.Session.GetBoolean("QuickRun", false))
            {
                // warehouse selection on quick start from command line
                var warehouseId = FormStack.Session.GetString("WarehouseId");
                // In quick-run mode a valid warehouse id from the session bypasses the user's
                // list; an unknown id falls through to the normal rules.
                if (!string.IsNullOrEmpty(warehouseId))
                {
                    var warehouse = Alnotor.Warehouse.Environment.Warehouses.FindById(warehouseId);
                    if (warehouse != null)
                    {
                        MainApp.CurrentWarehouse = warehouse;

                        StartMainForm();
                        return;
                    }
                }
            }

            // The number of warehouses assigned to the user decides the path: none shows a message
            // and exits, one is chosen automatically, and several open the selection form, which
            // continues the flow itself.
            switch (MainApp.CurrentUser.WarehouseIds.Count)
            {
                case 0:
                    MessageBox.ShowOK(LR.Get("No warehouse is available for this user."), "");
                    Exit(false);
                    return;
                case 1:
                    MainApp.CurrentWarehouse = MainApp.CurrentUser.GetWarehouse(0);
                    StartMainForm();
                    return;
                default:
                    FormStack.Show(typeof(WarehouseSelectionForm));
                    WaitMessage.Hide(this);
                    return;
            }
        }


        /// <summary>
        /// Refreshes the document descriptions from the current group's document types, hiding demo
        /// types when the setting is on. Errors are always logged, and a message box appears only
        /// when silent is false.
        /// </summary>
        private static void PreloadDocs(bool silent)
        {
            try
            {
                if (MainApp.CurrentGroup != null)
                {
                    DocumentStorage.UpdateDescriptions(MainApp.CurrentGroup.GetDocumentTypes(MainApp.Configuration.AppSettings.GetBoolean("hideDemoDocumentTypes")));
                }
            }
            catch (Exception ex)
            {
                Log.Write(LR.Get("Error in document files. "), ex);
                if (!silent)
                {
                    MessageBox.Show(LR.Get("Error in document files. ") + ex.Message);
                }
            }
        }


        /// <summary>
        /// after selecting warehouse
        /// </summary>
        private void StartMainForm()
        {
            // Preloads documents silently, then shows MainForm directly unless the group's login
            // workflow was started, in which case its end handler shows MainForm. Quick-run mode
            // never starts that workflow; an exception shows the error and exits, and the wait
            // message is hidden in every case.
            try
            {
                PreloadDocs(true);

                try
                {
                    bool handlerPresent = false;
                    if (!FormStack.Session.GetBoolean("QuickRun", false))
                        handlerPresent = BeginOnLoginUserHandler();

                    if (!handlerPresent)
                        FormStack.Show(typeof(MainForm));
                }
                catch (Exception ex)
                {
                    Log.Write("MainForm.BeginOnLoginUserHandler", ex);
                    MessageBox.Show("MainForm.BeginOnLoginUserHandler: " + ex.Message);
                    Exit(false); // exit anyway                 
                }
            }
            finally
            {
                WaitMessage.Hide(this);
            }
        }

        /// <summary>
        /// Once on startup events processing
        /// </summary>
        private bool BeginOnStartHandler()
        {
            // Runs the internal before-start workflow first; if it started, its end handler chains
            // to the main start workflow, so only one workflow begins here. A true result tells
            // the caller not to call Login itself.
            if (BeginInternalBeforeOnStartHandler())
            {
                return true;
            }

            return BeginMainOnStartHandler();
        }

        private bool IsOperationInteractive(Operation op)
        {
            // Null, server-hosted or empty operations count as non-interactive.
            if (op == null || op.ServerHosted || op.Actions == null || op.Actions.Count==0)
                return false;

            return IsActionsInteractive(op.Actions);    
        }

        /// <summary>
        /// Returns true as soon as any action would need the user. Async operation actions are
        /// skipped, nested operations and groups are checked recursively, and other actions use
        /// their Interactive flag. For example an async interactive operation followed by a group
        /// of non-interactive actions gives false.
        /// </summary>
        private bool IsActionsInteractive(ActionCollection actions)
        {
	        bool result = false;

            foreach (Action action in actions) 
            {
                try
                {
                    if (action is OperationAction)
                    {
                        var opAction = action as OperationAction;
                        if (opAction.IsAsync)
                            continue;

                        if (!IsOperationInteractive(opAction.Operation))
                            continue;

                        result = true;
                        break;

                    }
                    else if (action is GroupAction)
                    {
                        if (!IsActionsInteractive((action as GroupAction).Actions))
                            continue;

                        result = true;
                        break;
	                   
                    }
                    else if (action.Interactive)
                    {
                        result = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // An action whose check throws is treated as interactive, so the wait message
                    // will not be shown over it.
                    Log.Write("IsActionsInteractive", ex);
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the OnStart workflow when it has actions and returns true; its end handler then
        /// exits or calls Login.
        /// </summary>
        private bool BeginMainOnStartHandler()
        {
            var op = Environment.OnStartHandler;
            if (op == null || op.Actions == null || op.Actions.Count == 0)
                return false;

            bool interactive = IsOperationInteractive(op);

            op.ParentActivity = null;

            // The wait message is shown only for non-interactive workflows, and for interactive
            // ones it is hidden once Start returns.
            if (!interactive)
            {
                WaitMessage.Show(LR.Get("...initializing... ") + "\r\n" + LR.Get("...Please wait..."), this, false, false);
            }

            // The operation is stored in the session before the workflow is created.
            FormStack.Session["editedDocument"] = op;
            var wf = ActionWorkflow.Create(op, null);
            wf.Ended += BeginOnStart_Ended;
            wf.Start();

            if (interactive)
            {
                WaitMessage.Hide(this);
            }

            return true;
        }


        /// <summary>
        /// Same pattern as BeginMainOnStartHandler, for the internal before-start operation, but
        /// with its own end handler.
        /// </summary>
        private bool BeginInternalBeforeOnStartHandler()
        {
            var op = Environment.BeforeOnStartInternal;
            if (op == null || op.Actions == null || op.Actions.Count == 0)
                return false;

            bool interactive = IsOperationInteractive(op);

            op.ParentActivity = null;

            if (!interactive)
            {
                WaitMessage.Show(LR.Get("...initializing... ") + "\r\n" + LR.Get("...Please wait..."), this, false, false);
            }

            FormStack.Session["editedDocument"] = op;
            var wf = ActionWorkflow.Create(op, null);
            wf.Ended += BeginInternalBeforeOnStart_Ended;
            wf.Start();

            if (interactive)
            {
                WaitMessage.Hide(this);
            }

            return true;
        }

        /// <summary>
        /// Exits when the app asked to end. On the StopByInstantAputBarcode state it returns to app
        /// selection without auto-select. Otherwise it starts the main start workflow, and calls
        /// Login only if there is none.
        /// </summary>
        private void BeginInternalBeforeOnStart_Ended(object sender, WorkflowEventArgs e)
        {
            if (MainApp.EndAppFlag)
            {
                Exit(false);
                return;
            }
            if (e.State == ApplicationState.StopByInstantAputBarcode)
            {
                SelectApp(false, null);
                return;
            }

            if (BeginMainOnStartHandler())
            {
                return;
            }

            Login();
        }

        /// <summary>
        /// After the main start workflow, either exits when the app asked to end or continues to
        /// login.
        /// </summary>
        private void BeginOnStart_Ended(object sender, WorkflowEventArgs e)
        {
            if (MainApp.EndAppFlag)
            {
                Exit(false);
                return;
            }
            Login();
        }

        /// <summary>
        /// OnLogin event processing
        /// </summary>
        private bool BeginOnLoginHandler()
        {
            var op = Environment.OnLoginHandler;
            if (op == null || op.Actions == null || op.Actions.Count == 0)
                return false;

            IsOperationInteractive(op);

            op.ParentActivity = null;

            WaitMessage.Show(LR.Get("...initializing... ") + "\r\n" + LR.Get("...Please wait..."), this, false, false);

            FormStack.Session["editedDocument"] = op;
            var wf = ActionWorkflow.Create(op, null);
            wf.Ended += OnStartLoginWorkflow_Ended;
            wf.Start();
            WaitMessage.Hide(this);

            return true;
        }

        /// <summary>
        /// Runs on the UI thread. It exits when the session holds EndApp; when no user was selected
        /// it shows an error and repeats the login flow, unless BackFinish is set, in which case it
        /// exits.
        /// </summary>
        private void OnStartLoginWorkflow_Ended(object sender, WorkflowEventArgs e)
        {
            FormStack.InvokeIfNeeded(new ThreadStart(() =>
            {
                if (FormStack.Session["EndApp"] != null && (bool)FormStack.Session["EndApp"])
                {
                    Exit(false);
                    return;
                }

                if (!CheckLogin())
                {
                    if (!FormStack.Session.Contains("BackFinish") || !(bool)FormStack.Session["BackFinish"])
                    {
                        Baloon.ShowErrorAnyway(LR.Get("No user selected"), 3000);
                        ProcessLogin();
                    }
                    else
                    {
                        Exit(false);
                    }
                }
            }), false);

        }

        /// <summary>
        /// User Authorization
        /// </summary>
        private void Login()
        {
            if (FormStack.Session.GetBoolean("QuickRun", false))
            {
                // user selection by quick start and command line
                var userId = FormStack.Session.GetString("UserId");
                if (!string.IsNullOrEmpty(userId))
                {
                    var user = Environment.Users.FindById(userId);
                    if (user != null)
                    {
                        FormStack.Session["currentUser"] = user;
                        PostLogin();
                        return;
                    }
                }
            }

            if (AuthorizationService.TryForceAuthSecondLogin())
            {
                PostLogin();
                return;
            }

            // If the user isn't declared but is only on the server - do not select
            if (Environment.Users.Count == 1 && !MainApp.CurrentApp.HasServerAuth)
            {
                // no password or HASH of empty string
                if (Environment.Users[0].Password == "" || MD5.IsMD5FromEmptyString(Environment.Users[0].Password))
                {
                    // Do not show dialog if hashes are matched
                    FormStack.Session["currentUser"] = Environment.Users[0];
                    PostLogin();
                    return;
                }
            }
            
            if (AuthorizationService.TryAutologin())
            {
                PostLogin();
            }
            else
            {
                if (AuthorizationService.TryAutoAuthorization())
                {
                    PostLogin();
                }
                else
                {
                    MainApp.ProcessLogin();
                    WaitMessage.Hide(this);
                }
            }
        }

        /// <summary>
        /// If login cannot be completed after a non-interactive success, the application exits.
        /// </summary>
        private void PostLogin()
        {
            if (!CheckLogin())
            {
                Exit(false);
            }
        }

        /// <summary>
        /// Check authorization
        /// </summary>
        private bool CheckLogin()
        {
            if (FormStack.Session.Contains("alreadyLogined") && (bool)FormStack.Session["alreadyLogined"])
            {
                FormStack.Session["alreadyLogined"] = false;
            }

            if (AuthorizationService.IsForceAuth && !string.IsNullOrEmpty(AuthorizationService.ForceAuthPwd) && MainApp.CurrentApp != null)
            {
                ThreadPool.QueueUserWorkItem(_ => RunApp(MainApp.CurrentApp, () =>
                {
                    Baloon.ShowErrorAnyway(LR.Get("The user has insufficient rights to work on the device"), 3000);
                }));
                return true;
            }

            var user = FormStack.Session["currentUser"] as User;
            if (user == null)
            {
                return false;
            }

            MainApp.CurrentWarehouse = null;
            MainApp.CurrentUser = user;
            SelectWarehouse();
            return true;
        }

        private bool BeginOnLoginUserHandler()
        {
            // Uses the current group's start-handler name to find the operation; with no group, no
            // name or an empty operation, false lets StartMainForm show MainForm directly.
            if (MainApp.CurrentGroup == null || string.IsNullOrEmpty(MainApp.CurrentGroup.OnStartHandlerName))
                return false;

            var op = Environment.Operations.FindByName(MainApp.CurrentGroup.OnStartHandlerName);
            if (op == null || op.Actions == null || op.Actions.Count == 0)
                return false;

            foreach (Action action in op.Actions)
            {
                try
                {
                    if (action.Interactive)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("BeginOnStartHandler", ex);
                    break;
                }
            }

            // A true result means MainForm will be shown by OnLoginUserWorkflow_Ended rather than
            // by the caller.
            op.ParentActivity = null;

            FormStack.Session["editedDocument"] = op;

            WaitMessage.Show(LR.Get("...user logging in...") + "\r\n" + LR.Get("...Please wait..."), this, false, false);

            var wf = ActionWorkflow.Create(op, null);
            wf.Ended += OnLoginUserWorkflow_Ended;
            wf.Start();

            return true;
        }

        private void OnLoginUserWorkflow_Ended(object sender, WorkflowEventArgs e)
        {
            FormStack.Show(typeof(MainForm));
            WaitMessage.Hide(this);
        }

        /// <summary>
        /// Process user login - before showing barcode login form, the OnLogin event is called
        /// </summary>
        public override void ProcessLogin()
        {
            if (!BeginOnLoginHandler())
            {
                FormStack.Show(typeof(BarcodeLoginForm));
            }
        }

        /// <summary>
        /// Handling events at the end of app work
        /// </summary>
        private bool BeginOnExitHandler ()
        {
            // The flag is true only while an exit workflow has been started, and is reset to false
            // on each call.
            _startOnExitHandler = false;
            Operation op = Environment.OnExitHandler;
            if (op == null || op.Actions == null || op.Actions.Count == 0)
                return false;

            op.ParentActivity = null;

            _startOnExitHandler = true;
            FormStack.Session["editedDocument"] = op;
            ActionWorkflow wf = ActionWorkflow.Create(op, null);
            wf.Ended += OnExitWorkflow_Ended;
            wf.Start();

            return true;
        }

        private void OnExitWorkflow_Ended(object sender, WorkflowEventArgs e)
        {
            // After the exit workflow, a set ChangeApp flag returns to app selection without
            // auto-select; otherwise the app exits and saves the configuration.
            if (FormStack.Session["ChangeApp"] != null && (bool)FormStack.Session["ChangeApp"])
            {
                SelectApp(false, null);
                return;
            }
            Exit(true);
        }

        /// <summary>
        /// Exiting the application. In any case, it must close, i.e. if the exit fails, call FinishApplication.
        /// Free all resources such as scanners, etc.
        /// </summary>
        private void Exit(bool savedoc)
        {
            try
            {
                // Save current settings into *.xml
                if (savedoc)
                {
                    MainApp.Configuration.SaveDocument();
                    MainApp.NotifyFileChanged(MainApp.Configuration.FileName);
                }

                CommonDevice.DisposeAll();
            }
            catch (Exception ex)
            {
                Log.Write("Exit", ex);
            }
            finally
            {
                // Exit the kiosk lock mode
                try
                {
                    if (FormOptions.Kiosk && CommonDevice.Current != null)
                    {
                        CommonDevice.Current.ExitLockMode();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LR.Get("Error exiting the kiosk interface lock mode"), ex, Log.LogType.Critical);
                }

                // Free CommonDevice-source
                try
                {
                    CommonDevice.DisposeAll();
                }
                catch (Exception ex)
                {
                    Log.Write(LR.Get("CommonDevice resource release error"), ex, Log.LogType.Critical);
                }
                // Close the app
                try
                {
                    FinishApplication(0);
                }
                catch (Exception ex)
                {
                    Log.Write(LR.Get("Application termination error"), ex, Log.LogType.Critical);
                }
            }
        }

        /// <summary>
        /// Runs logcat with -d, which dumps the current log and exits, in long format into
        /// logcat.log under the main path. WaitFor blocks until it is done, and only then is the
        /// file announced as changed.
        /// </summary>
        public override void DumpLogcat()
        {
            try
            {
                string filename = Path.Combine(PathConfiguration.MainPath, "logcat.log");
                Java.Lang.Runtime.GetRuntime().Exec("logcat -d -v long -f " + filename).WaitFor();
                MainApp.NotifyFileChanged(filename);
            }
            catch (Exception ex)
            {
                Log.Write(LR.Get("Logcat file creation error"), ex);
            }
        }
        
        /// <summary>
        /// Writes every public static property of Android.OS.Build to the log, but only when the
        /// configuration value android/debug parses as true; a missing or unparseable value skips
        /// it.
        /// </summary>
        private static void WriteAndroidInfoToLog()
        {
            if (MainApp.Configuration == null)
            {
                return;
            }

            var debugMode = MainApp.Configuration["android"]["debug"];
            if (string.IsNullOrEmpty(debugMode))
            {
                return;
            }

            bool.TryParse(debugMode, out var debug);
            if (!debug)
            {
                return;
            }

            Log.Write("Android.OS.Build:");
            foreach (PropertyInfo field in typeof(Build).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                Log.Write("\t" + field.Name + " = " + field.GetValue(null));
            }
        }

        /// <summary>
        /// Registers handlers for both .NET unhandled exceptions and Java uncaught exceptions on
        /// the current thread and as the default for all threads; a failure to register is only
        /// logged.
        /// </summary>
        private void InitUnhandledExceptionHandler()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                Thread.CurrentThread().UncaughtExceptionHandler = this;
                Thread.DefaultUncaughtExceptionHandler = this;
            }
            catch (Exception ex)
            {
                Log.Write("Set unhandled exception handlers failed", ex);
            }
        }

        /// <summary>
        /// Only logs; a non-exception object is logged by its string form.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                Log.Write("CurrentDomain_UnhandledException", (Exception)(e.ExceptionObject));
            }
            else
            {
                Log.Write("CurrentDomain_UnhandledException: " + e.ExceptionObject);
            }
        }

        /// <summary>
        /// Logs the throwable with the thread name when there is one, then restarts the app with
        /// code 2 if auto-run is set, or finishes it with code 2 otherwise.
        /// </summary>
        public void UncaughtException(Thread thread, Java.Lang.Throwable ex)
        {
            var message = "UncaughtException";
            if (thread != null && !string.IsNullOrEmpty(thread.Name))
                message += ": " + thread.Name;

            Log.Write(message, ex);

            if (StartupReceiver.AutoRunSet)
            {
                RestartApplication(2);
            }
            else
            {
                FinishApplication(2);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The form's own state is written into the bundle before the base activity saves its
            // state.
            SaveInstanceState(outState);
            base.OnSaveInstanceState(outState);
        }
    }
}
