/*
 * Sets up the activity's main screen: a root layout with a bottom bar, a navigation menu that is
 * either a slide-out drawer or a fixed side panel, a toolbar, and floating action buttons. It also
 * reacts to data-exchange events by animating the action bar and, for long server calls, showing a
 * wait dialog. It handles rotation, touch and key dispatch, and decides what runs next when a form
 * closes: login, app selection, the warehouse flow, the main form or exit. Three pieces of state
 * tie the parts together. _panelLayout caches the built screen so it is rebuilt only when the
 * orientation mode changes. oldMenu carries the previous toolbar menu from GetMaintViewlayout into
 * OnCreateOptionsMenu. FormStack.Session passes the selected app between the selection forms and
 * PostSelectApp.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Media;
using Android.Preferences;
using Alnotor.Barcoding;
using Alnotor.CompactForms;
using Alnotor.Compact.Hardware;
using Alnotor.Infrastructure;
using Alnotor.Compact;
using Alnotor.Warehouse.Compact.Camera;
using Alnotor.Warehouse.Compact.Infrastructure.AppSelection;
using Alnotor.Warehouse.Compact.Forms;
using Exception = System.Exception;
using File = System.IO.File;
using Environment = System.Environment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Google.Android.Material.Navigation;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// Родительский класс для всех форм приложения
    /// </summary>
    public partial class BaseForm : CompactForms.MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        #region константы, внутренние классы
        /// <summary>
        /// Opens a progress dialog on its own UI thread when a server call has been processing for
        /// a while, and closes it on any other state. A non-null waitingMessageUIThread is the only
        /// marker that the dialog is up; waitingMessageDialog is filled later by that thread.
        /// </summary>
        private void DataStorage_WaitingInvokeResult(object sender, ExchangeEventArgs e)
        {
            Log.Write($"DataStorage_WaitingInvokeResult: thread = {System.Threading.Thread.CurrentThread.ManagedThreadId} state = {e.MessageState} timeout = {e.TimeSpent}", Log.LogType.FullDebug);
            
            //MobileSMARTS-12828
            //здесь socket timeout и connect timeout, которые выставляются в DataStorage_StateChanged,
            //т.е. показывать окно ожидания нужно только если мы выполняем SELECT или CHANGE APP,
            //при других состояниях (Starting - PreparingConnection - ..., GetDataFromREST)
            //является пустой тратой времени, поэтому не открываем UIThread вообще
            if (Java.Lang.Thread.CurrentThread() != Android.OS.Looper.MainLooper.Thread)
                return;

            if (e.MessageState == ExchangeMessageState.ProcessingInServer)
            {
                // Prevents a second dialog and a second UI thread while one is already open for
                // this call.
                if (waitingMessageUIThread != null)
                {
                    Log.Write($"DataStorage_WaitingInvokeResult: message is showing - do nothing", Log.LogType.FullDebug);
                    return;
                }

                //если таймаут больше 6 секунд - показываем диалог,
                if ((e.TimeSpent >= 6000) && (e.Message != null) && (e.Message.StartsWith("SH") || e.Message.StartsWith("CheckConnection")))
                {
                    Log.Write($"DataStorage_WaitingInvokeResult: attempt to show waiting message", Log.LogType.FullDebug);
                    
                    waitingMessageUIThread = UIThread.Run((th) =>
                    {
                        Log.Write($"DataStorage_WaitingInvokeResult: waiting message thread is creating wait dialog", Log.LogType.FullDebug);
                        var waitMessage = "";
                        // Without a current ActionsApplication the dialog opens with an empty
                        // text.
                        if (ActionsApplication.Current != null)
                            waitMessage = LR.Get("Waiting for a response from the server. Please wait...");
                        
                        waitingMessageDialog = MyCustomProgressDialog.ShowDialog(waitMessage, 0);
                    });
                }
            }
            else
            {
                if (waitingMessageUIThread == null)
                    return;
                
                Log.Write($"DataStorage_WaitingInvokeResult: closing wait message", Log.LogType.FullDebug);
                
                // The fields are copied to locals and cleared before posting. A new processing
                // event can then start a fresh dialog at once, while the posted action closes only
                // this one.
                var dlg = waitingMessageDialog;
                var wmThread = waitingMessageUIThread;

                waitingMessageDialog = null;
                waitingMessageUIThread = null;
                
                // Dismissal runs on the dialog's own UI thread first, and that thread is stopped
                // only afterwards.
                wmThread?.Post(() =>
                {
                    dlg?.Dismiss();
                    wmThread?.Stop();
                });
            }
        }

        /// <summary>
        /// Paired with DataStorage_Started to stop the action bar activity animation when an
        /// exchange finishes.
        /// </summary>
        private void DataStorage_Finished(object sender, ExchangeEventArgs e)
        {
            _actionBarManager.StopAnimate();
        }

        /// <summary>
        /// Starts the action bar animation for the duration of an exchange.
        /// </summary>
        private void DataStorage_Started(object sender, ExchangeEventArgs e)
        {
            _actionBarManager.StartAnimate();
        }

        /// <summary>
        /// Only Wi-Fi connection barcodes are taken here. They are stored in the session under
        /// "BarcodeData" for WiFiConnectionForm, and the event is marked handled. Any other barcode
        /// is left untouched for other handlers.
        /// </summary>
        private void MainPreviewScanner_Scan(object sender, ScanEventArgs e)
        {
            if (e.BarcodeData.IsBarcodeWiFiConnection())
            {
                FormStack.Session["BarcodeData"] = e.BarcodeData;
                FormStack.Show(typeof(Forms.WiFiConnectionForm));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs the startup steps in a fixed order. It first runs startup initialization and caches
        /// the sound and drawable resource ids. It then logs device info, builds the style and
        /// initializes the hardware. AfterInitHardwareThread runs only if a device was detected.
        /// GPS starts only if the config asks for it, and printer models are checked last.
        /// </summary>
        private void InitializeThread()
        {
            _startupInitialized = MainApp.StartupInitialize();

            _resBatteryRunOut = Resource.Raw.battery_runout;
            _resCell = Resource.Raw.cell;
            _resError = Resource.Raw.error;
            _resIncoming = Resource.Raw.incomming;
            _resBarcode = Resource.Raw.barcode;
            _resRfid = Resource.Raw.rfid;
            _resMessage = Resource.Raw.message;
            _resScan = Resource.Drawable.ic_scan;
            _resCheckList = Resource.Drawable.ic_checklist;
            _resCamera = Resource.Drawable.ic_camera;
            _resBtnDefault = Resource.Drawable.btn_white;
            _resBtnFocused = Resource.Drawable.btn_white_border;
            _resBtnPressed = Resource.Drawable.common_button_pressed;
            DemoTextShape = Resource.Drawable.textshape;

            WriteAndroidInfoToLog();
            InitializeStyle();
            InitHardware();

            if (CommonDevice.Current != null)
            {
                AfterInitHardwareThread();
            }

            if (Config.Config.Instance.NeedAutoStartGPS)
            {
                GeoLocationService.Start();
            }

            CheckPrinterModels();
        }

        /// <summary>
        /// Reads four integer sizes from the private "fontSizes" preferences into the out floats.
        /// It returns false if any value is missing or zero, if the preferences are null, or if
        /// reading throws. Values already read stay in the outs. Example: normal=14 and large=0
        /// gives false with nNormal 14 and nLarge 0.
        /// </summary>
        private static bool SetFontSizesFromConfiguration(out float nList, out float nNormalSmall, out float nNormal, out float nLarge)
        {
            var bRet = true;
            nList = nNormalSmall = nNormal = nLarge = 0.0f;
            using (ISharedPreferences pref = Common.Context.GetSharedPreferences("fontSizes", FileCreationMode.Private))
            {
                try
                {
                    if (pref != null)
                    {
                        nNormalSmall = pref.GetInt("normalSmall", 0);
                        if (nNormalSmall == 0) bRet = false;
                        nNormal = pref.GetInt("normal", 0);
                        if (nNormal == 0) bRet = false;
                        nLarge = pref.GetInt("large", 0);
                        if (nLarge == 0) bRet = false;
                        nList = pref.GetInt("list", 0);
                        if (nList == 0) bRet = false;
                    }
                    else
                    {
                        // The early return still disposes the preferences through the using block.
                        return(false);
                    }
                }
                catch (Exception e)
                {
                    bRet = false;
                    Log.Write(LR.Get("Error getting font settings from shared preferences"), e, Log.LogType.Error);
                }
            }

            return bRet;
        }

        private void InitializeStyle()
        {
            // The style is published as CurrentStyle before the fonts are initialized and reset.
            // The resource ids below are then filled in on that same published instance.
            var fs = new FormStyle(Resources) { BackColor = Color.White, ForeColor = Color.Black };
            FormStyle.CurrentStyle = fs;
            InitDefaultFonts();
            ResetFonts(isNeedToRestoreFonts);
            fs.ButtonBackgroundResId = Resource.Drawable.bg_button_new;
            fs.FlatButtonGreenBackgroundResId = Resource.Drawable.Green;
            fs.FlatButtonBlueBackgroundResId = Resource.Drawable.Blue;
            fs.FlatButtonGreyBackgroundResId = Resource.Drawable.DarkGray;
            fs.SlideDownAnimationResId = Resource.Animation.slide_down;
            fs.SlideUpAnimationResId = Resource.Animation.slide_up;
            fs.CheckBoxButtonResId = Resource.Drawable.checkbox_button;
            fs.ListItemSelected = Resource.Drawable.red_border;
            fs.ToggleButton = Resource.Drawable.toggle_button;
            fs.CollapseExpandResId = Resource.Drawable.collapse_expand;
        }

        /// <summary>
        /// Debugging counts as active only while a debugger object exists and its panel is
        /// connected.
        /// </summary>
        public override bool IsDebugging => MainApp.Debugger != null && MainApp.Debugger.IsPanelConnected;
        #endregion

        /// <summary>
        /// Builds and installs the activity content view and returns it. In portrait, or when the
        /// quick actions menu is off, the navigation view becomes a start-side drawer. In landscape
        /// with the quick actions menu on, it becomes a fixed first child sized to a share of the
        /// screen. The main layout is placed in the action container, and the toolbar becomes the
        /// support action bar.
        /// </summary>
        private View GetMaintViewlayout(RelativeLayout main, CompactForms.ActionBar.NavigationMenuManager navigationMenuManage, bool land = false)
        {
            // needNavigationView is true only when the quick actions menu is enabled and landscape
            // is indicated, either by the argument or by the requested orientation.
            bool isActionVisible, needNavigationView = showQuickActionsMenu && (land || RequestedOrientation == ScreenOrientation.SensorLandscape || RequestedOrientation == ScreenOrientation.Landscape || RequestedOrientation == ScreenOrientation.ReverseLandscape);
            // The cached layout is returned when the action bar is already in the mode needed, so
            // repeated calls without a mode change do not rebuild the screen.
            if (FormStack.OwnerForm.ActionBarManager != null && needNavigationView == FormStack.OwnerForm.ActionBarManager.IsInLandscapeMode && _panelLayout != null)
                return _panelLayout;
            // This lock is shared with OnCreateOptionsMenu, so copying the old menu never overlaps
            // a rebuild that replaces menu and oldMenu.
            lock (_createLockObject)
            {
                // An Android view can have only one parent, so the navigation view and the main
                // layout are detached from the previous screen before being added again.
                if (navigationMenuManage.NavigationView != null && navigationMenuManage.NavigationView.Parent != null)
                    ((ViewGroup)navigationMenuManage.NavigationView.Parent).RemoveView(navigationMenuManage.NavigationView);
                if (main != null && main.Parent != null)
                    ((ViewGroup)main.Parent).RemoveView(main);
                View v;
                if (!needNavigationView)
                {
                    v = LayoutInflater.From(this).Inflate(Resource.Layout.MainViewLayout, null);
                    var context = (ViewGroup) v.FindViewById(Resource.Id.MainViewLayout);
                    // Drawer layout params with Start gravity make the navigation view a slide-out
                    // drawer instead of part of the content.
                    var paramsDrawer = new DrawerLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, (int) GravityFlags.Start);
                    context.AddView(navigationMenuManage.NavigationView, paramsDrawer);
                }
                else
                {
                    v = LayoutInflater.From(this).Inflate(Resource.Layout.MainViewLayoutLandScape, null);
                    var context = (ViewGroup)v;
                    navigationMenuManage.NavigationView.Visibility = ViewStates.Visible;
                    DisplayMetrics metrics = new DisplayMetrics();
                    WindowManager.DefaultDisplay.GetMetrics(metrics);
                    // Width is a share of the longer screen side. On a 1920x1080 phone it is
                    // 1920*0.4 = 768 px. On a tablet it is 1920*0.33 = 633.6, which the int cast
                    // truncates to 633.
                    double navigationMenuWidthNumber = IsTablet ? 0.33 : 0.4;
                    var _navigation_menu_params1 = new LinearLayout.LayoutParams((int) (Math.Max(metrics.WidthPixels, metrics.HeightPixels) * navigationMenuWidthNumber), ViewGroup.LayoutParams.MatchParent);
                    context.AddView(navigationMenuManage.NavigationView, 0, _navigation_menu_params1);
                }
                
                // The action bar visibility is read before the content view is replaced, so the
                // background task below can restore it.
                isActionVisible = SupportActionBar == null || SupportActionBar.IsShowing;
                SetContentView(v);
                v.ContentDescription = "Panel Layout";
                contentLayout = v;

                var toolbar = (Google.Android.Material.AppBar.MaterialToolbar)v.FindViewById(Resource.Id.toolbar);
                // The current toolbar menu is kept in oldMenu, and menu switches to the new
                // toolbar's menu; OnCreateOptionsMenu later copies the old items across.
                oldMenu = menu;
                SetSupportActionBar(toolbar);
                menu = toolbar.Menu;
                toolbar.ContentDescription = "Toolbar";

                var drawer = (DrawerLayout)v.FindViewById(Resource.Id.MainViewLayout);
                navigationMenuManage.Drawer = drawer;

                // передавая SupportActionBar в нижней строке будет null Exception - напрямую используем toolbar
                ActionBarManager.InitializeActionBarDrawerToggle(drawer, toolbar, needNavigationView);

                // The main layout fills the action container, so the forms' content sits under the
                // toolbar inside the drawer.
                var actionBarLayout = (RelativeLayout)v.FindViewById(Resource.Id._actionbar_compat_action_container);
                var paramsRl = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                actionBarLayout.AddView(main, paramsRl);

                // The visibility is set to the opposite value and then back, so the final state
                // equals the one captured before the rebuild.
                ThreadPool.QueueUserWorkItem((t) =>
                                                 {
                                                     //Отображать или скрывать ActionBar. Костыль для отображения BottomBar.
                                                     if (bottomBar != null)
                                                     {
                                                         FormStack.OwnerForm.ActionBarManager.SetActionBarVisibility(!isActionVisible);
                                                         FormStack.OwnerForm.ActionBarManager.SetActionBarVisibility(isActionVisible);
                                                     }
                                                 }, null);

                return v;
            }
        }

        /// <summary>
        /// After a rebuild, copies each item without a submenu from the previous menu into the new
        /// one, keeping its group, id, order, title, icon and visibility. Each copied item is
        /// forced to show as an action. Items with submenus are not copied.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            if (oldMenu != null)
            {
                lock (_createLockObject)
                {
                    for (int i = 0; i < oldMenu.Size(); ++i)
                    {
                        var item = oldMenu.GetItem(i);
                        if (!item.HasSubMenu)
                        {
                            var n = menu.Add(item.GroupId, item.ItemId, item.Order, item.TitleFormatted);
                            n.SetIcon(item.Icon);
                            n.SetShowAsAction(ShowAsAction.Always);
                            n.SetVisible(item.IsVisible);
                        }
                    }
                    // Clearing oldMenu makes the copy happen once per rebuild rather than on every
                    // menu creation.
                    oldMenu = null;
                }
                // ActionBarManager.Apply is routed through FormStack.InvokeIfNeeded after the
                // copy.
                FormStack.InvokeIfNeeded(() => { ActionBarManager.Apply(); });
            }

            return base.OnCreateOptionsMenu(menu);
        }

        #region Ориентация
        /// <summary>
        /// Compares the default display's pixel width and height. A square display counts as
        /// portrait.
        /// </summary>
        private bool IsLandscape()
        {
            DisplayMetrics dm = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(dm);
            int displayOrientationWidth = dm.WidthPixels;
            int displayOrientationHeight = dm.HeightPixels;
            return displayOrientationWidth > displayOrientationHeight;
        }
        #endregion

        #region Элементы
        /// <summary>
        /// Colors navigation item text from the theme's primary text color and item icons from its
        /// secondary text color. The same TypedValue is reused for both lookups. Any failure is
        /// swallowed, leaving the navigation view's own colors.
        /// </summary>
        private void SetPrimaryColorTextState()
        {
            try
            {
                TypedValue typedValue = new TypedValue();

                Android.Content.Res.Resources.Theme theme = Theme;
                if (Theme.ResolveAttribute(Android.Resource.Attribute.TextColorPrimary, typedValue, true))
                {
                    global::Android.Content.Res.ColorStateList exampleList = ContextCompat.GetColorStateList(this, typedValue.ResourceId);
                    _navigationView.ItemTextColor = exampleList;
                }
                if (Theme.ResolveAttribute(Android.Resource.Attribute.TextColorSecondary, typedValue, true))
                {
                    global::Android.Content.Res.ColorStateList exampleList = ContextCompat.GetColorStateList(this, typedValue.ResourceId);
                    _navigationView.ItemIconTintList = exampleList;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Subscribed to both the current user and current warehouse change events; it does
        /// nothing.
        /// </summary>
        private void MainApp_CurrentUserChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds the view tree once. _layoutMain holds a bottom bar strip pinned to the bottom and
        /// _layout filling the space above it. The navigation view and its manager are created, and
        /// the screen is installed through GetMaintViewlayout. Two floating buttons are anchored to
        /// the bottom bar, and AfterOnLoad is then started on a new thread.
        /// </summary>
        private void InitLayout()
        {
            _layoutMain = new RelativeLayout(this);
            _layoutMain.ContentDescription = "Layout Main";

            _navigationView = new NavigationView(this);
            _navigationView.InflateHeaderView(Resource.Layout.layout_navigation_menu_header);
            _navigationView.SetFitsSystemWindows(true);

            _navigationMenuManager = new CompactForms.ActionBar.NavigationMenuManager(this, _navigationView,
                2131296552);
            _mainMenuTitle = (Label)_navigationView.GetHeaderView(0).FindViewById(Resource.Id.mainMenuTitle);
            _mainMenuSubtitle = (Label)_navigationView.GetHeaderView(0).FindViewById(Resource.Id.mainMenuSubtitle);
            // The header views are looked up, but the header stays hidden.
            _navigationView.GetHeaderView(0).Visibility = ViewStates.Gone;
            MainApp.CurrentUserChanged += MainApp_CurrentUserChanged;
            MainApp.CurrentWarehouseChanged += MainApp_CurrentUserChanged;
            SetPrimaryColorTextState();
            
            // The first layout follows the current display shape rather than the requested
            // orientation.
            _panelLayout = GetMaintViewlayout(_layoutMain, _navigationMenuManager, IsLandscape());


            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent, //width
                ViewGroup.LayoutParams.WrapContent //height
                );
            layoutParams.AddRule(LayoutRules.AlignParentBottom);

            ((bottomBarLayout = new LinearLayout(this))).ContentDescription = "BottomBar layout";
            // The bottom bar needs an id because the Above rule and both floating buttons refer to
            // it by id.
            bottomBarLayout.Id = Common.GetNextId();
            _layoutMain.AddView(bottomBarLayout, layoutParams);

            layoutParams = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

            // _layout fills everything above the bottom bar, so the bar never covers form content.
            layoutParams.AddRule(LayoutRules.Above, bottomBarLayout.Id);

            _layout = new RelativeLayout(this);

            _layoutMain.AddView(_layout, layoutParams);

            layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // bottomBar is used directly here, so it must already be set when InitLayout runs.
            bottomBar.ContentDescription = "BottomBar";

            bottomBarLayout.AddView(bottomBar, layoutParams);
            CompactForms.FloatingActionButton.NewOp.Create(this, _layoutMain, bottomBarLayout.Id, 2131623944, 0);
            CompactForms.FloatingActionButton.NewOp.SetFloatingButtonResorceImage(CompactForms.Resource.Drawable.ic_add_white_36dp);
            CompactForms.FloatingActionButton.NewOp.CustomBackgroundColor = new Android.Graphics.Color(255, 127, 35);

            CompactForms.FloatingActionButton.Default.Create(this, _layoutMain, bottomBarLayout.Id, 2131623944, 1);
            CompactForms.FloatingActionButton.Default.SetFloatingButtonResorceImage(Alnotor.Warehouse.Resource.Drawable.ic_barcode_scan);

            // AfterOnLoad runs on its own thread only after the whole view tree exists.
            var t = new System.Threading.Thread(AfterOnLoad);
            t.Start();
        }

        /// <summary>
        /// Handles rotation and other configuration changes without restarting the activity. If a
        /// crash was detected, there is no context or there is no markup engine, only the base
        /// handler runs. Otherwise the panel is rebuilt for the new orientation and the drawer
        /// toggle is synced. Camera preview and power are shut off around the base call and
        /// restored afterwards.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            if (IsCrashDetectedAskToSendLogs || Common.Context == null || !TextMarkup.HasMarkuper)
            {
                base.OnConfigurationChanged(newConfig);
                return;
            }

            FormStack.UpdateDisplayMetricsParams();
            // screen view rotate
            if (_panelLayout != null)
            {
                // The new orientation is taken from newConfig, and GetMaintViewlayout returns the
                // cached panel if the mode is unchanged.
                _panelLayout = GetMaintViewlayout(_layoutMain, _navigationMenuManager,
                    newConfig.Orientation == Android.Content.Res.Orientation.Landscape);
                UpdateTheme();
                // MobileSMARTS-10108 to update subtitle
                ActionBarManager.RefreshTitle();
            }
            if (ActionBarManager != null)
            {
                var drawer = ActionBarManager.GetActionBarDrawerToggle();
                if (drawer != null)
                {
                    drawer.OnConfigurationChanged(newConfig);
                }
            }

            SetHardKeyboard();

            // These flags record the camera state before the change, so only a preview or camera
            // that was active is restored.
            bool lIsShowing = false, lIsTurnedOn = false;

            // MobileSMARTS_1-5282.HW.Fix_crach_Camera_OnConfigurationChangedExternalCameraMode
            if (Device.Current != null)
            {
                lIsShowing = Device.Current.IsShowing;
                lIsTurnedOn = Device.Current.IsTurnedOn;

                if (lIsShowing)
                    Device.Current.HideCameraPreviewUI();

                if (lIsTurnedOn)
                    Device.Current.TurnOff();
            }

            base.OnConfigurationChanged(newConfig);

            if (Device.Current != null)
            {
                if (lIsTurnedOn)
                    Device.Current.TurnOn();

                if (lIsShowing)
                    Device.Current.ShowCameraPreviewUI(false);
            }            

            // All views are invalidated through FormStack's deferred call with the arguments 4 and
            // 250, after the camera has been restored.
            FormStack.DefferedInvalidateAllViews(4, 250);
        }

        /// <summary>
        /// Syncs the drawer toggle icon with the drawer state once the base post-create has run.
        /// Nothing is done if Common.Context is not set.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            if (Common.Context == null)
            {
                return;
            }
            if (ActionBarManager != null)
            {
                ActionBarManager.GetActionBarDrawerToggle()?.SyncState();
            }
        }

        /// <summary>
        /// The base dispatch runs first, and the markup engine then sees every touch, whether
        /// handled or not. Any exception is logged and the event is reported as unhandled.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            try
            {
                bool action = base.DispatchTouchEvent(ev);
                if (TextMarkup.HasMarkuper)
                {
                    TextMarkup.OnGlobalTouchEvent(ev);
                }
                return action;
            }
            catch (Exception exception)
            {
                Log.Write(LR.Get("Error handling dispatchTouchEvent"), exception, Log.LogType.Error);
                return false;
            }
        }

        //Evotor bazook partial patch backport
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Every key event is logged with its action, code, time and repeat count before any
            // filtering.
            Log.LogCatDiag($@"{e.Action} {e.KeyCode}, time={e.EventTime}, repeat={e.RepeatCount}", "MS-KEYBOARD");

            // Only events flagged by NeedIgnoreCancelledKey go through a keyboard processing
            // strategy; all others take the normal path.
            if (!NeedIgnoreCancelledKey(e))
                return base.DispatchKeyEvent(e);

            // Important! Must process IPutToKeyboardBufferBack strategy, or 'scan keys -> exception' will happen next
            IHasKeyboardProcessingStrategy strategy;
            // The form's own strategy wins. Otherwise the current device is used if it implements
            // the strategy interface. Otherwise the event falls back to the normal path.
            if (keyboardProcessingStrategy != null)
                strategy = keyboardProcessingStrategy;
            else
            {
                // when receiving ACTION_CANCELLED KeyEvents, these keys are lost for the next KeyUp or WaveScanner.Connected()
                if (CommonDevice.Current is IHasKeyboardProcessingStrategy hasStrategy)
                    strategy = hasStrategy;
                else
                    strategy = null;
            }
            if (strategy == null)
                return base.DispatchKeyEvent(e);

            // The strategy may turn one remapped event into several, for example releasing keys it
            // had buffered, and each one is processed in turn.
            var eventsToProcess = strategy.GetActualEvents(RemapKey(e));
            bool rc = false;
            foreach (var el in eventsToProcess)
                rc = keyEventInternal(el) || rc;
            return rc;
        }

        /// <summary>
        /// Barcode events for forms come from the current warehouse device.
        /// </summary>
        public override Alnotor.Barcoding.Hardware.IBarcodeSender BarcodeSender => Alnotor.Warehouse.Compact.CommonDevice.Current;

        #endregion

        /// <summary>
        /// Picks the next step from the type of the form that closed. Closing ExitAppForm does
        /// nothing. A pending application exit takes priority over every other type. The type
        /// checks are exact, so subclasses of the listed forms fall through.
        /// </summary>
        private void FormStack_Closed(object sender, System.EventArgs e)
        {
            if (sender.GetType() == typeof(global::Alnotor.Warehouse.Compact.ExitAppForm))
            {
                return;
            }

            // Если пользователь закрыл все формы и в данный момент происходит завершение работы приложения
            if (MainApp.EndAppFlag && !_startOnExitHandler)
            {
                if (!BeginOnExitHandler())
                {
                    if (MainApp.ChangeAppFlag)
                    {
                        SelectApp(false);
                    }
                    else
                    {
                        Exit(true);
                    }
                }
            }
            else if (sender.GetType() == typeof(BarcodeLoginForm))
            {
                PostLogin();
            }
            else if (sender.GetType() == typeof(AppSelectionForm))
            {
                // PostSelectApp runs on a separate thread instead of the thread raising the close
                // event.
                var t = new System.Threading.Thread(PostSelectApp);
                t.Start();
            }
            else if ((sender.GetType() == typeof(WarehouseSelectionForm)) && FormStack.StackCount == 0)
            {
                if (MainApp.CurrentWarehouseWithNull == null)
                {
                    Login();
                }
                else
                {
                    StartMainForm();
                }
            }
            else if (sender.GetType() == typeof(MainForm))
            {
                // Closing the main form with an app loaded leads to app selection, after the exit
                // handler gets its chance, when an app change was requested. Otherwise it returns
                // to login. Nothing happens while an exit handler is already running.
                if (MainApp.CurrentApp != null)
                {
                    if (!_startOnExitHandler)
                    {
                        if (MainApp.ChangeAppFlag)
                        {
                            if (!BeginOnExitHandler())
                                SelectApp(false);
                        }
                        else
                            Login();
                    }
                }
            }
            else if (sender.GetType() == typeof(ShowErrorForm)
                || sender.GetType() == typeof(ConnectionDiagnosticForm))
            {
                // Error and diagnostic forms lead back to app selection only when they were the
                // last form open.
                if (FormStack.StackCount == 0)
                    SelectApp(false);
            }
            else if (sender.GetType() == typeof(ActionForm))
            {
                // The flag is read once and then removed from the session, so a later ActionForm
                // close does not reuse it.
                bool selectionAppFromActionForm = false;
                if (FormStack.Session.Contains("selectionAppFromActionForm"))
                {
                    selectionAppFromActionForm = (bool)FormStack.Session["selectionAppFromActionForm"];
                    FormStack.Session.Remove("selectionAppFromActionForm");
                }
                if (selectionAppFromActionForm)
                {
                    var t = new System.Threading.Thread(PostSelectApp);
                    t.Start();
                }
                else
                {
                    if (_startOnExitHandler)
                        _startOnExitHandler = false;  // Возможен возврат выбора приложения, для случаев, когда было перехвачено закрытие формы при срабатывании FormClosing, исправляет MS-6560
                }
            }
        }

        /// <summary>
        /// Starts the app chosen on the selection form. A cloud entry under "selectedAppCloud"
        /// takes precedence. Otherwise a plain app under "selectedApp" is started, and the
        /// application exits if there is none. Forced authorization is reset before either start.
        /// </summary>
        private void PostSelectApp()
        {
            var cloudInfo = FormStack.Session["selectedAppCloud"] as Alnotor.Connectivity.CloudLite.CloudLiteInfo;
            if (cloudInfo != null)
            {
                var appinfo = FormStack.Session["selectedApp"] as AppInstanceInfo;

                AuthorizationService.IsForceAuth = false;
                RunApp(cloudInfo, appinfo);
            }
            else
            {
                var appinfo = FormStack.Session["selectedApp"] as AppInstanceInfo;
                if (appinfo == null)
                {
                    Exit(true);
                    return;
                }

                AuthorizationService.IsForceAuth = false;
                RunApp(appinfo);
            }
        }

        /// <summary>
        /// Selects a cloud app. On success it goes to login unless BeginOnStartHandler takes over
        /// the start.
        /// </summary>
        private void RunApp(Alnotor.Connectivity.CloudLite.CloudLiteInfo cloudInfo, AppInstanceInfo appInstanceInfo, Action unAuthAction = null)
        {
            CallSelectAppCloud(cloudInfo, appInstanceInfo, (fResult) =>
            {
                if (fResult && !BeginOnStartHandler())
                    Login();
            }, false, unAuthAction);
        }

        /// <summary>
        /// Same flow as the cloud overload, for an app reached without cloud info.
        /// </summary>
        private void RunApp(AppInstanceInfo appInfo, Action unAuthAction = null)
        {
            CallSelectApp(appInfo, (fResult) =>
            {
                if (fResult && !BeginOnStartHandler())
                    this.Login();
            }, false, unAuthAction);
        }

        /// <summary>
        /// Makes a cloud app current. It sets the current app and AppBaseId, loads localization
        /// from the app's documents path and applies its locale. It then loads the cloud helper
        /// singleton with cloudInfo's keys, token and URL and calls MainApp.SelectAppCloud. An
        /// UnauthorizedAccessException switches to the authorization flow, and any other failure
        /// opens the diagnostic form. In both cases the callback receives false. The wait message
        /// is hidden in every case.
        /// </summary>
        private void CallSelectAppCloud(Alnotor.Connectivity.CloudLite.CloudLiteInfo cloudInfo,
            AppInstanceInfo appInstanceInfo, System.Action<bool> callback, bool quick = false, Action unAuthAction = null)
        {
            ShowWaitMessage(Alnotor.LR.Get("...updating database information...") + "\r\n" + Alnotor.LR.Get("...Please wait..."));
            try
            {
                Common.AppBaseId = GO.DecryptForDevice(cloudInfo.CloudToken);

                if (appInstanceInfo != null)
                {
                    appInstanceInfo.CloudLiteInformation = cloudInfo;
                }

                MainApp.CurrentApp = appInstanceInfo;
                var directory = appInstanceInfo.GetDocumentsPath();
                LR.Initialize(directory);
                if (LR.CurrentLocalizationAssets != null)
                {
                    // Example: a language code "ru" becomes the JVM default locale and is written
                    // into the resources configuration, so Android resources resolve in that
                    // language.
                    var locale = new Java.Util.Locale(LR.CurrentLocalizationAssets.LanguageCode);
                    global::Java.Util.Locale.Default = locale;

                    Resources.Configuration.SetLocale(locale);
                    Resources.UpdateConfiguration(Resources.Configuration, Resources.DisplayMetrics);
                }
                WaitMessage.Hide(this);//Убираем первый запуск и оставляем отображение окна об открытии БД
                ShowWaitMessage(LR.Get("...opening the database...") + "\r\n" + LR.Get("...Please wait..."));

                try
                {
                    Connectivity.CloudLite.CloudLiteHelper cloudLiteHelper = Connectivity.CloudLite.CloudLiteHelper.Instance;
                    cloudLiteHelper.ClientPrivateKey = cloudInfo.ClientPrivateKey;
                    cloudLiteHelper.ClientPublicKey = cloudInfo.ClientPublicKey;
                    cloudLiteHelper.CloudToken = cloudInfo.CloudToken;
                    cloudLiteHelper.ConnectionUrl = cloudInfo.ConnectionUrl;
                    cloudLiteHelper.ServerPublicKey = cloudInfo.ServerPublicKey;
                    // The exchange mode is asked from the server only when it is not already "v2".
                    if (cloudInfo.InternetExchangeMode != "v2")
                        cloudInfo.InternetExchangeMode = cloudLiteHelper.GetServerInternetExchangeMode();

                    MainApp.SelectAppCloud(cloudInfo, appInstanceInfo, (fResult) =>
                    {
                        // A failed selection opens the diagnostic form, but the rest still runs:
                        // base-only localization, the action bar update, the config save and the
                        // callback with false.
                        if (!fResult)
                        {
                            WaitMessage.Hide(this);
                            ConnectionDiagnosticForm.StartDiagnosticForm(true, appInstanceInfo.MSServerAddress, null);
                        }
                        LR.InitializeBaseOnly(directory);
                        FormStack.InvokeIfNeeded(() => { UpdateActionBar(directory); });

                        try
                        {
                            var doc = MainApp.Configuration;
                            // A failure to save the configuration is only logged, and the callback
                            // still runs.
                            doc.SaveDocument();
                        }
                        catch (System.Exception ex)
                        {
                            Log.Write(LR.GetLog("Не удалось сохранить config файл клиента"), Log.LogType.FullDebug);
                        }

                        if (callback != null)
                            callback(fResult);
                    }, quick);
                }
                catch (System.UnauthorizedAccessException e)
                {
                    unAuthAction?.Invoke();
                    FormStack.InvokeIfNeeded(() =>
                    {
                        CompactForms.TextMarkup.CssStyleFolderDB = "";
                        // The brand flag is cleared before UpdateActionBar, so afterwards it shows
                        // whether this update applied a brand name. If none was applied, the title
                        // falls back to Authorization.
                        Rebranding.HasBrandNameApplied = false;
                        CompactForms.TextMarkup.CssStyleFolderDB = directory;
                        UpdateActionBar(directory);

                        if (!Rebranding.HasBrandNameApplied)
                            ActionBarManager.SetTitle(LR.Get("Authorization"));
                    });
                    AuthorizationService.IsForceAuth = true;
                    MainApp.ProcessLogin();
                    callback(false);
                }
            }
            catch (System.Exception e)
            {
                Log.Write("CallSelectApp error", e, Log.LogType.Error);
                ConnectionDiagnosticForm.StartDiagnosticForm(true, appInstanceInfo?.MSServerAddress, null);
                callback?.Invoke(false);
            }
            finally
            {
                Log.Write("Select App finally start...", Log.LogType.FullDebug);
                WaitMessage.Hide(this);
                Log.Write("Select App finally exit...", Log.LogType.FullDebug);
            }
        }
    }
}
