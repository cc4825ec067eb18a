/*
 * Works out which scanner integration plugin fits the current handheld from the Android build
 * properties, then connects to it, offers to download it, or falls back to a generic device.
 * InitHardware starts the sequence. When LoadPlugin defers to a download dialog, that dialog's
 * callback runs AfterInitHardwareInt and AfterInitHardwareThread later on a pool thread. Otherwise
 * InitHardware calls AfterInitHardwareInt right away. The state shared across these steps is
 * CommonDevice.Current, the _strategy key-event delegate and the _loadPluginRequested flag. The
 * same class also sets font sizes per device and from configuration, switches the hardware
 * keyboard through reflection, and stops plugin services with explicit intents.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Alnotor.CompactForms;
using static Alnotor.Log;
using Alnotor.Warehouse.Compact;
using Alnotor.Warehouse.Compact.Exchanging;
using Alnotor.Warehouse.Compact.Plugins;
using Java.Lang.Reflect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web;
using static Alnotor.CompactForms.FormStyle;

namespace Alnotor.Warehouse.Compact
{
    public partial class BaseForm : MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        /// <summary>
        /// Maps the lowercased manufacturer and model onto a plugin intent name and a package file
        /// name, and returns both as empty strings when nothing matches. Most branches compare the
        /// model exactly. Some use StartsWith so a whole model family matches, and two manufacturer
        /// cases accept any model. For example, a matching manufacturer with model "n7000r" returns
        /// the pair and also calls LoadPlugin here with a 30-second timeout, so this lookup can
        /// block and change CommonDevice.Current as a side effect.
        /// </summary>
        public override (string PluginName, string FileName) GetMobileComputerPluginInfoIfAvailable()
        {
            // Lowercasing the build values with the invariant culture lets every case label below
            // be written in lower case and compared exactly.
            string manufacturer = Build.Manufacturer.ToLowerInvariant();
            string model = Build.Model.ToLowerInvariant();
            int SDK = (int)Build.VERSION.SdkInt;
            string displayName = Build.Display.ToLowerInvariant();
            string plugin = string.Empty, fileName = string.Empty;
            int sdk = (int)Build.VERSION.SdkInt;

            Log.LogCat(manufacturer + ":" + model, "MOBILESMARTS");

            switch (manufacturer)
            {
                case "handheld":
                case "chainway":
                    if (model == "c4000")
                    {
                        plugin = "alnotor.com.plugin.chainwaybarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Chainway.apk";
                    }
                    break;
                case "idata":
                    // The last alternative is accepted only below Android 11 (R). On R and later
                    // that model falls through and the result stays empty.
                    if (model == "95w series" || model == "70 series" || model == "i3" || model == "idata k1" || model == "k8" || model == "i2" || (model == "idata i3" && sdk < (int)BuildVersionCodes.R))
                    {
                        plugin = "alnotor.com.plugin.idatabarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.iData.apk";
                    }
                    break;
                case "kaicom":
                case "kaili":
                    if (model == "k7" || model == "k901")
                    {
                        plugin = "alnotor.com.plugin.kaicombarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Kaicom.apk";
                    }
                    break;
                case "atol":
                    if (model == "smart.pro")
                    {
                        plugin = "alnotor.com.plugin.AtolSmartProbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.AtolSmartPro.apk";
                    }
                    break;
                case "casio computer co., ltd.":
                    if (model == "it-g400")
                    {
                        plugin = "alnotor.com.plugin.casioitg400barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Casio.apk";
                    }
                    break;
                case "alps":
                    if (model == "atol smart.pro")
                    {
                        plugin = "alnotor.com.plugin.AtolSmartProbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.AtolSmartPro.apk";
                        // Unlike most branches, this one connects the plugin, or queues the
                        // download prompt, during the lookup itself instead of leaving that to the
                        // caller.
                        LoadPlugin(plugin, fileName, TimeSpan.FromSeconds(30));
                    }
                    else if (model == "simphone")
                    {
                        plugin = "alnotor.com.plugin.newlandn2sbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Newland.apk";
                    }
                    else if (model == "n5s")
                    {
                        plugin = "alnotor.com.plugin.newlandn5sbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.NewlandN5S.apk";
                    }
                    else if (model == "thimfone" || model == "n7000-ce")
                    {
                        plugin = "alnotor.com.plugin.newlandn5000barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.N5000.apk";
                    }
                    else if (model == "n7000r")
                    {
                        plugin = "alnotor.com.plugin.newlandn7000rbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.NewlandN7000R.apk";
                        LoadPlugin(plugin, fileName, TimeSpan.FromSeconds(30));
                    }
                    break;
                case "newland":
                case "droi":
                    if (model == "nls-mt65" || model == "nls-mt65w" || model == "nls-mt66" || model == "nls-mt90")
                    {
                        plugin = "alnotor.com.plugin.newlandnlsmt65barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.NLSMT65W.apk";
                    }
                    break;
                case "jb":
                    if (model == "ht380k")
                    {
                        // Reads a system property by reflection on
                        // android.os.SystemProperties.get, because that class isn't part of the
                        // public SDK. A value containing "SOFT" selects the first service name and
                        // anything else selects the second. A reflection failure here isn't caught
                        // inside this method.
                        if (((string)Java.Lang.Class.ForName("android.os.SystemProperties").GetDeclaredMethod("get", Java.Lang.Class.FromType(typeof(Java.Lang.String))).Invoke(null, "ro.jiebao.version")).Contains("SOFT"))
                        {
                            plugin = "com.alnotor.barcoding.DT92BarcodeService";
                            fileName = "com.alnotor.android.MobileSMARTS.v3.DT92.apk";
                        }
                        else
                        {
                            plugin = "alnotor.com.plugin.dt92_3680BarcodeService";
                            fileName = "com.alnotor.android.MobileSMARTS.v3.DT_92_3680.apk";
                        }
                    }
                    else if (model == "jb-ht380d")
                    {
                        plugin = "alnotor.com.plugin.dt94";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.dt94.apk";
                    }
                    break;
                case "bbpos":
                    if (model == "bbpos_wsc10")
                    {
                        // Only the plugin name is set in this branch, so the returned file name
                        // stays empty for this model.
                        plugin = "alnotor.com.plugin.bbposwsc10barcodescanner";
                    }
                    break;
                case "seuic":
                case "autoid":
                    // The plugin is chosen only when CheckTC55IncompatibleFirmware returns false
                    // for the Lollipop MR1 level and the "5.1.1." prefix. Otherwise both strings
                    // stay empty.
                    if (!CheckTC55IncompatibleFirmware(BuildVersionCodes.LollipopMr1, "5.1.1."))
                    {
                        plugin = "alnotor.com.plugin.seuicpdtbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Seuic.apk";
                    }
                    break;
                case "i9":
                    if (model == "i9")
                    {
                        plugin = "alnotor.com.plugin.dt990barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.DT99.apk";
                    }
                    break;
                case "unknown":
                    if (model == "pdt-60p" || model == "pdt-90p")
                    {
                        if (!CheckTC55IncompatibleFirmware(BuildVersionCodes.LollipopMr1, "5.1.1."))
                        {
                            plugin = "alnotor.com.plugin.seuicpdtbarcodescanner";
                            fileName = "com.alnotor.android.MobileSMARTS.v3.Seuic.apk";
                        }
                    }
                    break;
                case "zdj":
                    // A prefix match accepts every model string that begins with these characters,
                    // so model variants with suffixes select the same plugin.
                    if (model.StartsWith("ea360"))
                    {
                        plugin = "alnotor.com.plugin.unitechea360barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Unitechea360.apk";
                    }
                    break;
                case "ubx":
                    if (model.StartsWith("ea600"))
                    {
                        plugin = "alnotor.com.plugin.unitechea600barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Unitechea600.apk";
                    }
                    break;
                case "portable innovation technology":
                    if (model == "st93")
                    {
                        plugin = "alnotor.com.plugin.TouchDroidbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.TouchDroid.apk";
                    }
                    break;
                case "pointmobile":
                case "point mobile co., ltd.":
                    if (model == "pm30" || model == "pm66" || model == "pm75" || model == "pm80" || model == "pm550" || model == "pm451" || model == "pm67")
                    {
                        plugin = "alnotor.com.plugin.PointMobilebarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.PointMobile.apk";
                    }
                    else if (model == "pm450")
                    {
                        plugin = "com.alnotor.barcoding.PM450BarcodeService";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.PM450.apk";
                    }
                    break;
                case "basewin":
                case "qualcomm":
                case "odm":
                    if (model.StartsWith("c6000") || model.StartsWith("c5000"))
                    {
                        plugin = "alnotor.com.plugin.globalposbarcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.GlobalPos.apk";
                        // For the second prefix family only, _strategy becomes a delegate that
                        // turns each key event into a one-element list holding a new KeyEvent
                        // built from just the action and key code. Other fields of the original
                        // event, such as meta state and repeat count, are dropped. The delegate is
                        // passed on when a plugin connects in LoadPlugin and AfterInitHardwareInt,
                        // so it must be set before those run.
                        if (model.StartsWith("c5000"))
                        {
                            _strategy = delegate (KeyEvent e)
                            {
                                List<KeyEvent> list = new List<KeyEvent>();
                                list.Add(new KeyEvent(e.Action, e.KeyCode));
                                return list;
                            };
                        }
                    }
                    else if (model.StartsWith("nls-mt66") || model.StartsWith("nls-mt65"))
                    {
                        plugin = "alnotor.com.plugin.newlandnlsmt65barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.NLSMT65W.apk";
                    }
                    break;
                case "bitatek":
                    if (model == "it4301" || model == "et5001")
                    {
                        plugin = "alnotor.com.plugin.bitatekfreyscanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Bitatek.apk";
                    }
                    break;
                case "supoin":
                case "csi":
                    if (model == "mcs63" || model == "pda" || model == "sht3x-4g" || model == "mobypro" || model == "mobyone" || model == "mobymini")
                    {
                        plugin = "alnotor.com.plugin.supoins63barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.Supoin.apk";
                    }
                    else if (model == "sht")
                    {
                        plugin = "alnotor.com.plugin.supoins63barcodescanner";
                        fileName = "com.alnotor.android.MobileSMARTS.v3.SupoinOld.apk";
                    }
                    break;
                case "sunmi":
                    if (model.StartsWith("l2"))
                    {
                        plugin = "alnotor.com.plugin.SunmiBarcodeScanner";
                        fileName = "com.alnotor.android.MobileSMARTS.Sunmi.apk";
                    }
                    break;
                case "datalogic":
                    // This manufacturer has no model check, so any model it reports gets this
                    // plugin.
                    plugin = "alnotor.com.plugin.datalogicscanner";
                    fileName = "com.alnotor.android.MobileSMARTS.v3.Datalogic.apk";
                    break;
                case "hyatta":
                    plugin = "com.alnotor.MobileSMARTS.Mindeo";
                    fileName = "com.alnotor.android.MobileSMARTS.v3.Mindeo.apk";
                    break;
            }
            // An empty plugin name tells the caller there is no known integration plugin for this
            // device.
            return (plugin, fileName);
        }

        /// <summary>
        /// Sends a stop request to each service that resolves for the given action. Every exception
        /// is logged and swallowed, so a failed stop never reaches the caller.
        /// </summary>
        public void TryStopPlugin(string pluginIntentName)
        {
            // поскольку начиная с Android 11 неявные интенты не работают, сначала ищем прокси для сервиса, который содержит пакет. 
            // Если нет - ищем в зарегистрированных пакетах, создаём явный интент и отправляем самостоятельно
            
            try
            {
                PackageManager packageManager = Alnotor.Common.Context.PackageManager;

                Intent intent = new Intent(pluginIntentName);

                // An empty result means resolution found nothing, and the slower scan of installed
                // packages is used instead. The return keeps the loop below to services that
                // actually resolved.
                IList<ResolveInfo> candidateServices = packageManager.QueryIntentServices(intent, PackageInfoFlags.Services);
                if (candidateServices.Count == 0)
                {
                    FindServiceAndStopServiceInAllPackages(pluginIntentName);
                    return;
                }

                foreach (ResolveInfo ri in candidateServices)
                {
                    StopServiceByIntent(pluginIntentName, ri.ServiceInfo);
                }
            }
            catch (Exception e)
            {
                Log.Write(e, LogType.ERROR);
            }
        }

        private void FindServiceAndStopServiceInAllPackages(string pluginIntentName)
        {
            // Lists all installed packages with their declared services and matches each service's
            // class name against the intent action string. So this fallback finds a plugin only
            // when its service class name equals that string. Packages without services report
            // null, which is skipped, and every match is stopped.
            IList<PackageInfo> pkgList = Alnotor.Common.Context.PackageManager.GetInstalledPackages(PackageInfoFlags.Services);

            foreach (var item in pkgList)
            {
                if(item.Services != null)
                {                    
                    foreach (var svc in item.Services)
                    {
                        if (svc.Name == pluginIntentName)
                        {
                            StopServiceByIntent(pluginIntentName, svc);
                        }
                    }
                }
            }

        }

        private void StopServiceByIntent(string pluginIntentName, ServiceInfo svc)
        {
            try
            {
                // An explicit component made from the package and class name doesn't depend on
                // intent resolution. Errors are logged with the service name, or "null" when svc
                // itself is null.
                ComponentName cName = new ComponentName(svc.PackageName, svc.Name);

                Intent explicitIntent = new Intent();
                explicitIntent.SetComponent(cName);
                StopService(explicitIntent);

            }
            catch (Exception e)
            {
                Log.Write(string.Format(LR.Get("The exception occurred during the closing of the service '{0}'."), svc?.Name ?? "null"), e, LogType.ERROR);
            }

        }

        /// <summary>
        /// Makes sure a device exists, waits for its scanner, and then copies the device's
        /// preferences into app-wide settings. This runs either directly from InitHardware or on a
        /// pool thread from the download dialog in LoadPlugin. An existing CommonDevice.Current,
        /// for example one set by LoadPlugin, is kept. Otherwise a plugin registered for a generic
        /// intent action is tried with the current _strategy.
        /// </summary>
        private void AfterInitHardwareInt()
        {
            if (CommonDevice.Current == null)
            {
                CommonDevice.Current = PluginBarcodeMobileComputer.ConnectPluginMobileComputerByIntent
                    ("com.alnotor.intent.barcodeSdkDevicePlugin", _strategy);
                if (CommonDevice.Current == null)
                {
                    // The camera permission is requested only on the last fallback path, when
                    // neither a known plugin nor the generic plugin produced a device.
                    CheckAndRequestCameraPermission();
                    CommonDevice.Current = AndroidMobileComputer.CreateAndroidMobile();
                }
            }
            // The wait applies to whichever device ended up current, including one connected
            // earlier by LoadPlugin.
            WaitUntilPluginScannerConnected(CommonDevice.Current);

            // The device ID is registered only after the device choice is settled.
            MainApp.RegisterDeviceId();

            var device = CommonDevice.Current;
            if (device != null)
            {
                Common.IsArrows = device.HasArrows;

                // The device's key codes are nullable. Null keeps the existing FormOptions key,
                // and a value replaces it with that Android key code.
                if (device.CustomEnterKeyCode != null)
                {
                    if (device.CustomEnterKeyCode != null)
                        FormOptions.EnterKey = (Keycode)device.CustomEnterKeyCode;
                }

                if (device.CustomEscapeKeyCode != null)
                {
                    if (device.CustomEscapeKeyCode != null)
                        FormOptions.EscapeKey = (Keycode)device.CustomEscapeKeyCode;
                }

                // The flag is inverted: a device that prefers the bottom panel hidden (true) sets
                // ShowBottomPanel to false.
                if (device.PreferredBottomPanelHidden != null)
                {
                    if (device.PreferredBottomPanelHidden != null)
                        MainApp.ShowBottomPanel = !(bool)device.PreferredBottomPanelHidden;
                }
            }
        }

        /// <summary>
        /// Logs the build identity and runs the known-hardware setup. Post-init runs now if a
        /// device is already current or no plugin download was requested. When the plugin is
        /// missing, LoadPlugin sets _loadPluginRequested and leaves Current null, so this call is
        /// skipped and the dialog callback runs it instead.
        /// </summary>
        private void InitHardware()
        {
            Log.Write("Manufacturer: " + Build.Manufacturer.ToLowerInvariant() + " Model: " + Build.Model.ToLowerInvariant());
            InitKnownHardwareInt();

            if (CommonDevice.Current != null || !_loadPluginRequested)
                AfterInitHardwareInt();

            // This line runs whether or not post-init was deferred to the download dialog.
            Alnotor.Log.LogCat("Device ID: " + CommonDevice.GetDeviceId(), "DEVICEID", LogType.SYSTEM);
        }

        /// <summary>
        /// If the plugin is installed, connects to it and waits up to the timeout. On success it
        /// becomes CommonDevice.Current. On timeout the user is notified and Current is left
        /// unchanged, so AfterInitHardwareInt can fall back to the generic paths. If the plugin
        /// isn't installed, a download prompt is queued instead.
        /// </summary>
        private void LoadPlugin(string intentName, string fileName, TimeSpan timeout)
        {
            if (PluginManagerBase.FindPlugins(intentName))
            {
                PluginBarcodeMobileComputer plugin = PluginBarcodeMobileComputer.ConnectPluginMobileComputer(intentName, _strategy);
                // WaitForConnection holds the calling thread for up to the timeout, which is 30
                // seconds when called from the plugin lookup.
                if (!plugin.WaitForConnection(timeout))
                {
                    NotifyPluginConnectionTimedOut(intentName, timeout);
                    return;
                }
                CommonDevice.Current = plugin;
            }
            else
            {
                // The flag is set before the prompt is queued, so a caller checking it afterwards,
                // as InitHardware does, knows that post-init now belongs to the dialog callback.
                _loadPluginRequested = true;

                ThreadPool.QueueUserWorkItem(o =>
                {
                    // This runs on a pool thread because Splash.WaitForInstance waits for a splash
                    // activity that can host the dialog.
                    AndroidX.AppCompat.App.AppCompatActivity splashInstance = Splash.WaitForInstance();

                    // Manufacturer and model are joined with no separator, e.g. "abc" and "x1"
                    // give "abcx1". PDTRequiringDeviceRebootAfterInstallationPlugin entries must
                    // use the same form to match.
                    string pdtName = Build.Manufacturer.ToLower() + Build.Model.ToLower();
                    // The file name fills the first localized template, and the three localized
                    // lines are joined with CRLF into one message.
                    MessageBox.Show(splashInstance,
                        string.Format(LR.Get("Download a plugin for correct equipment operation"), fileName) + "\r\n" +
                        LR.Get("After installation, restart the app. \nIf you refuse to do so, some functions will be limited. ") + "\r\n" +
                        LR.Get("Download?"),
                        LR.Get("Plugin download "), MessageBoxButtons.YesNo,
                        (bres) =>
                        {
                            if (bres)
                            {
                                // Whether the deployment succeeds or fails, AfterInitHardwareInt
                                // and AfterInitHardwareThread still run, so start-up continues
                                // with the plugin or the fallback device.
                                ThreadPool.QueueUserWorkItem(o1 => // чтобы не останавливать загрузку изображения до конца обработки результата. Скачивание запустилось и нам нужно вернуться.
                                {
                                    if (!PluginManagerBase.DeployPluginFromUrl(fileName, splashInstance))
                                    {
                                        MessageBox.Show(LR.Get("Plugin download is not completed. Some device functions may work incorrectly. "),
                                            LR.Get("Plugin download "));
                                    }
                                    AfterInitHardwareInt();
                                    AfterInitHardwareThread();

                                    // The reboot notice is shown only for listed devices, after
                                    // post-init has already run.
                                    if (PDTRequiringDeviceRebootAfterInstallationPlugin.Contains(pdtName))
                                        MessageBox.Show(LR.Get("It is required to reboot the device for the integration plugin to work correctly!") );
                                });
                            }
                            else
                            {
                                // Declining still finishes initialization, so the app continues
                                // through the generic plugin action or the camera-based fallback.
                                AfterInitHardwareInt();
                                AfterInitHardwareThread();
                            }
                        });
                });
            }
        }

        /// <summary>
        /// Logs the failed intent with the timeout in seconds and shows a Yes/No dialog over the
        /// splash screen that links to a help page. Choosing Yes opens that page with an ActionView
        /// intent, and any other answer just closes the dialog.
        /// </summary>
        private void NotifyPluginConnectionTimedOut(string intentName, TimeSpan timeout)
        {
            string helpUri = "https://help.example/support/70235/";

            Log.Write(string.Format(LR.Get("Failed to connect plugin '{0}' in {1} sec"), intentName, timeout.TotalSeconds), LogType.ERROR);
            // Adding strings to an empty StringBuilder yields plain concatenated text. That
            // English text is the key passed to LR.Get, and {0} in the localized result receives
            // the help address.
            string message1 = string.Format(LR.Get((new StringBuilder()
                + " Failed to run integration plugin for your mobile device."
                + " The application may not work correctly without the plugin.\n"
                + "How to solve the problem, <a href\\=\"{0}\">read here</a>."
                ).ToString()), helpUri);
            string title = LR.Get("Failed to run integration plugin");
            MessageBox.Show(Splash.WaitForInstance(),
                message1,
                title,
                MessageBoxButtons.YesNo,
                dialogResult =>
                {
                    if (dialogResult == DialogResult.Yes)
                    {
                        Android.Net.Uri uri = Android.Net.Uri.Parse(helpUri);
                        Intent openLink = new Intent(Intent.ActionView, uri);
                        openLink.AddFlags(ActivityFlags.NewTask);
                        // NewTask is needed because the activity is started from the application
                        // context, not from an activity.
                        global::Android.App.Application.Context.StartActivity(openLink);
                    }
                });
        }

        /// <summary>
        /// Sets the default font sizes in sp from a size table. The "default" entry is applied
        /// first, then an entry keyed "manufacturer model" (joined with a space, e.g. "abc x1")
        /// replaces it when present. If the "default" key is missing, GetValueOrDefault returns a
        /// struct whose four sizes are all zero.
        /// </summary>
        private void InitDefaultFonts()
        {
            void ChangeFontSize(AppTextFontSize size)
            {
                FormStyle.CurrentStyle.DefaultListFont = new Font(DEFAULT_FONT_NAME, size.DefaultListFont, ComplexUnitType.Sp, TypefaceStyle.Normal);
                FormStyle.CurrentStyle.DefaultNormalFont = new Font(DEFAULT_FONT_NAME, size.DefaultNormalFont, ComplexUnitType.Sp, TypefaceStyle.Normal);
                FormStyle.CurrentStyle.DefaultBiggerFont = new Font(DEFAULT_FONT_NAME, size.DefaultBiggerFont, ComplexUnitType.Sp, TypefaceStyle.Normal);
                FormStyle.CurrentStyle.DefaultLargeFont = new Font(DEFAULT_FONT_NAME, size.DefaultLargeFont, ComplexUnitType.Sp, TypefaceStyle.Bold);
            }

            string manufacturerName = Build.Manufacturer.ToLowerInvariant();
            string modelName = Build.Model.ToLowerInvariant();

            ChangeFontSize(_devicesWhichNeedChangeFontSize.GetValueOrDefault("default"));

            if (_devicesWhichNeedChangeFontSize.TryGetValue($"{manufacturerName} {modelName}", out AppTextFontSize appTextFontSize))
            {
                ChangeFontSize(appTextFontSize);
            }
        }

        /// <summary>
        /// After the base reset, starts from the current default font sizes. Without defaults, each
        /// size is replaced by its configured value when that value isn't zero. With defaults, the
        /// default sizes are stored in the "fontSizes" preferences instead. Either way the working
        /// List, Normal, Bigger and Large fonts are rebuilt from the chosen sizes.
        /// </summary>
        public override void ResetFonts(bool defaults = false)
        {
            base.ResetFonts(defaults);

            float listFontSize = FormStyle.CurrentStyle.DefaultListFont.Size;
            float normalFontSize = FormStyle.CurrentStyle.DefaultNormalFont.Size;
            float biggerFontSize = FormStyle.CurrentStyle.DefaultBiggerFont.Size;
            float largeFontSize = FormStyle.CurrentStyle.DefaultLargeFont.Size;
            if (!defaults)
            {
                float listSizeValue = 0;
                float normalSizeValue = 0;
                float biggerSizeValue = 0;
                float largeSizeValue = 0;

                // Zero means the size isn't configured. For example, a configured normal size of
                // 18 with all others zero changes only NormalFont to 18.
                SetFontSizesFromConfiguration(out listSizeValue, out normalSizeValue, out biggerSizeValue, out largeSizeValue);

                if (listSizeValue != 0)
                    listFontSize = listSizeValue;
                if (normalSizeValue != 0)
                    normalFontSize = normalSizeValue;
                if (biggerSizeValue != 0)
                    biggerFontSize = biggerSizeValue;
                if (largeSizeValue != 0)
                    largeFontSize = largeSizeValue;
            }
            else
            {
            	// Casting to int truncates, so a 14.7 size is stored as 14. Commit writes the
            	// values synchronously before the fonts are rebuilt.
            	ISharedPreferencesEditor editor = Android.App.Application.Context.GetSharedPreferences ("fontSizes", FileCreationMode.Private).Edit();
                editor.PutInt("normalSmall", (int)normalFontSize);
                editor.PutInt("normal", (int)biggerFontSize);
                editor.PutInt("large", (int)largeFontSize);
                editor.PutInt("list", (int)listFontSize);
                editor.Commit();
            }

            // Set main text font
            FormStyle.CurrentStyle.ListFont = new Font(DEFAULT_FONT_NAME, listFontSize, TypefaceStyle.Normal);
            // These fonts are built without a unit argument, unlike the default fonts, which
            // InitDefaultFonts creates in sp.
            FormStyle.CurrentStyle.NormalFont = new Font(DEFAULT_FONT_NAME, normalFontSize, TypefaceStyle.Normal);
            FormStyle.CurrentStyle.BiggerFont = new Font(DEFAULT_FONT_NAME, biggerFontSize, TypefaceStyle.Normal);
            FormStyle.CurrentStyle.LargeFont = new Font(DEFAULT_FONT_NAME, largeFontSize, TypefaceStyle.Bold);
        }


        /// <summary>
        /// Returns CommonDevice.Current only when it is an AndroidMobileComputer. In every other
        /// case, a plugin device included, it returns a new generic instance without changing
        /// Current.
        /// </summary>
        public override object CreateDefaultMobileComputer()
        {
            if (CommonDevice.Current != null && CommonDevice.Current is AndroidMobileComputer)
                return CommonDevice.Current;

            return AndroidMobileComputer.CreateAndroidMobile();
        }


        /// <summary>
        /// Decides the flag from two manufacturer and model matches; one of them also needs an SDK
        /// level other than Jelly Bean. Every other device passes false to the reflective setter.
        /// </summary>
        private void SetHardKeyboard()
        {
            bool fHide = false;

            string manufacturerName = Build.Manufacturer.ToLowerInvariant();
            string modelName = Build.Model.ToLowerInvariant();

            switch (manufacturerName)
            {
                case "motorola solutions":
                    if (modelName == "mc32n0")
                    {
                        if (Build.VERSION.SdkInt != BuildVersionCodes.JellyBean)
                        {
                            fHide = true;
                        }
                    }
                    break;
                case "alps":
                    if (modelName == "ww808_emmc")
                    {
                        fHide = true;
                    }
                    break;
            }

            SetHardKeyboard(fHide);
        }

        /// <summary>
        /// Gets the "statusbar" system service and calls its declared getService through reflection
        /// to reach the internal service object. It then calls that object's setHardKeyboardEnabled
        /// with a boxed Java Boolean. A null at any step ends the method quietly, and exceptions
        /// such as denied reflective access are logged and swallowed. FirstOrDefault picks the
        /// first method with the matching name, whatever its overload.
        /// </summary>
        private void SetHardKeyboard(bool fEnable)
        {
            try
            {
                Java.Lang.Object service;
                if ((service = GetSystemService("statusbar")) != null)
                {
                    Method declaredMethod;
                    if ((declaredMethod = service.Class.GetDeclaredMethods().Where(method1 => method1.Name == "getService").FirstOrDefault()) != null)
                    {
                        declaredMethod.Accessible = true;
                        Java.Lang.Object obj;
                        if ((obj = declaredMethod.Invoke(service, null)) != null)
                        {
                            Java.Lang.Boolean value = new Java.Lang.Boolean(fEnable);

                            Method setterMethod;
                            if ((setterMethod = obj.Class.GetMethods().Where(method2 => { return method2.Name == "setHardKeyboardEnabled"; }).FirstOrDefault()) != null)
                                setterMethod.Invoke(obj, new Java.Lang.Object[] { value });
                        }
                    }
                }
            }
            catch
                (Exception e) { Log.Write("SetHardKeyboard", e); }
        }

        /// <summary>
        /// Android creates activities through a parameterless constructor, so one must exist.
        /// </summary>
        public BaseForm()
        {
        }

        /// <summary>
        /// AdjustResize shrinks the window when the soft keyboard opens, so the focused input stays
        /// above it.
        /// </summary>
        private void ApplyAdjustResizeSoftInput()
        {
            Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        /// <summary>
        /// Handles the install-helper result broadcast and invokes the stored action only when the
        /// "resultFlag" extra is true. The action is held through a weak reference, so the receiver
        /// doesn't keep it alive. A null action means nothing is ever invoked.
        /// </summary>
        private class LockReceiver : BroadcastReceiver
        {
            private WeakReference<Action> registerLock;

            public LockReceiver(Action action)
            {
                if (action != null)
                {
                    registerLock = new WeakReference<Action>(action);
                }
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == "alnotor.InstallHelper.Result")
                {
                    bool res = false;
                    // A missing or unreadable extra leaves res false, so the action doesn't run.
                    try
                    {
                        if (intent.HasExtra("resultFlag"))
                        {
                            res = intent.GetBooleanExtra("resultFlag", false);
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                    if (res && registerLock != null && registerLock.TryGetTarget(out Action value) && value != null)
                    {
                        value.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the four default font sizes, in sp, that InitDefaultFonts applies to the list,
        /// normal, bigger and large default fonts.
        /// </summary>
        private struct AppTextFontSize
        {
            internal int DefaultListFont;
            internal int DefaultNormalFont;
            internal int DefaultBiggerFont;
            internal int DefaultLargeFont;

            public AppTextFontSize(int defaultListFont, int defaultNormalFont, int defaultBiggerFont, int defaultLargeFont)
            {
                this.DefaultListFont = defaultListFont;
                this.DefaultNormalFont = defaultNormalFont;
                this.DefaultBiggerFont = defaultBiggerFont;
                this.DefaultLargeFont = defaultLargeFont;
            }
        }
    }
}
