/*
 * Picks the hardware driver for the handheld or terminal the app is running on and stores it in
 * CommonDevice.Current, where the rest of the program can reach it. InitKnownHardwareInt first
 * gives a plugin the chance to claim the device. Otherwise it lowercases the Android build
 * manufacturer and model and walks a two-level decision: manufacturer first, then exact model
 * names or model prefixes. For several devices it also sets MainApp.ShowBottomPanel to false,
 * changing shared UI state as well as the device object. If nothing matches, CommonDevice.Current
 * is not assigned here and keeps whatever value it already had.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using System.Threading;
using System.Security.Cryptography;
using Alnotor.CompactForms;
using Android.Graphics;
using Alnotor.Compact.Hardware;
using Alnotor.Compact.Hardware.iData;
using Alnotor.Compact.Hardware.Newland;
using Newland = Alnotor.Warehouse.Compact.Newland;
using Alnotor.Compact.Core.Atol;
using Alnotor.Barcoding;
using Alnotor.Compact.Core.M3;
using Android.Views;
using Alnotor.Compact.Core.Aisino;
using Alnotor.Compact.Hardware.Chainway;
using Alnotor.Compact.Hardware.Zebra;
using Alnotor.Compact.Core.Chainway;
using Alnotor.Compact.Core.Urovo;
using Alnotor.Compact.Hardware.CSI;
using Alnotor.Compact.Hardware.Kozen;
using Alnotor.Compact.Hardware.Sunmi;
using Alnotor.Compact.Hardware.UnitechElectronics;
using Alnotor.Compact.Hardware.Urovo;
using Alnotor.Hardware.CipherLab;
using Alnotor.Compact.Core.Bluebird;
using Alnotor.Warehouse.Compact;
using Alnotor.Warehouse.Compact.Honeywell;
using Alnotor.Compact.Core.Hytera;
using Alnotor.Compact.Hardware.CheckWay.MobileComputers;

namespace Alnotor.Warehouse.Compact
{
    #region BrokerForm
    public partial class BaseForm : MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        /// <summary>
        /// Chooses the device object by matching the manufacturer and then the model. Each branch
        /// either assigns CommonDevice.Current once and stops, or assigns nothing. The constructors
        /// get different context objects: Common.Context, this.ApplicationContext, the activity
        /// itself for MC32N0, or no context at all. That choice belongs to each device class and
        /// should be kept when adding or moving a case.
        /// </summary>
        private void InitKnownHardwareInt()
        {
            // A plugin that reports success takes priority over every built-in mapping below. In
            // that case CommonDevice.Current and MainApp.ShowBottomPanel are not touched here.
            if (InitPluginIfAvailable())
                return;
            // Both build strings are lowercased with the invariant culture, so every case label
            // below has to be written in lowercase to match. For example, a manufacturer "Zebra
            // Technologies" becomes "zebra technologies".
            var manufacturer = Android.OS.Build.Manufacturer.ToLowerInvariant();
            var model = Android.OS.Build.Model.ToLowerInvariant();
            // Several manufacturer labels share one model switch because the same hardware reports
            // different vendor strings. An unlisted manufacturer falls out of the switch with no
            // device assigned.
            switch (manufacturer)
            {
                case "unitech_electronics":
                    CommonDevice.Current = UnitechService.InitializeMobileComputer(Common.Context);
                    break;
                // Some iData A25 units report the generic manufacturer "android". They get the
                // same driver and flag as the "a25" case under "idata".
                case "android":
                    if (model == "a25")
                        CommonDevice.Current = new iData25MobileComputer(Common.Context, true);
                    break;
                // Every iData model gets a device. The listed A25/i3 models pass true, T1 has its
                // own class, and any other model falls to the A25 class with false.
                case "idata":
                    switch (model)
                    {
                        case "a25":
                        case "idata i3":
                            CommonDevice.Current = new iData25MobileComputer(Common.Context, true);
                            break;

                        case "idata t1":
                            CommonDevice.Current = new iDataT1MobileComputer(Common.Context);
                            break;
                        default:
                            CommonDevice.Current = new iData25MobileComputer(Common.Context, false);
                            break;
                    }
                    break;
                // The exact check for "nq1000-ii" must stay before the "nq1000" prefix test,
                // because "nq1000-ii" also starts with "nq1000". Reversed, it would get
                // NQ1000MobileComputer. Both "nq300" and "nq350" map to the Nq350 class, while
                // "nquire 300" maps to Nq300. Any other Newland model assigns nothing.
                case "newland":
                    if(model == "nq1000-ii")
                    {
                        CommonDevice.Current = new Newland.Nq1000_II_MobileComputer(Common.Context);
                    }
                    else if (model.StartsWith("nq1000"))
                        CommonDevice.Current = new NQ1000MobileComputer();
                    else if (model.StartsWith("nq700"))
                        CommonDevice.Current = new Newland.Nq700MobileComputer(Common.Context);
                    else if (model == "nq300" || model == "nq350")
                        CommonDevice.Current = new Newland.Nq350MobileComputer(Common.Context);
                    else if (model == "nquire 300")
                        CommonDevice.Current = new Newland.Nq300MobileComputer(Common.Context);
                    else if (model == "nls-nft10")
                        CommonDevice.Current = new Newland.NFT10MobileComputer(Common.Context);
                    else if (model == "nls-n7")
                        CommonDevice.Current = new Newland.N7MobileComputer(Common.Context);
                    // Reached by every Newland model, whether or not one of the checks above
                    // matched.
                    break;
                case "bluebird":
                    if (model == "ef400")
                        CommonDevice.Current = new EF400MobileComputer(Common.Context);
                    break;
                // The manufacturer string "sinovoip" is matched together with the exact model
                // "checkway-id1101". Any other sinovoip model leaves the device unset.
                case "sinovoip":
                    if (model == "checkway-id1101")
                        CommonDevice.Current = new CheckWayID1101MobileComputer(this.ApplicationContext);
                    break;
                case "poslab":
                    if (model == "pchk-z83")
                        CommonDevice.Current = new Z83MobileComputer();
                    break;
                // Rockchip-based boards are told apart mostly by model prefix, tested in order.
                // "rk3288" must match exactly, while "rk3399" is a prefix, so a model such as
                // "rk3399-x" is taken too.
                case "rockchip":
                    if (model.StartsWith("ck100"))
                        CommonDevice.Current = new CK100MobileComputer();
                    else if (model.StartsWith("nq1000"))
                        CommonDevice.Current = new NQ1000MobileComputer();
                    else if (model.StartsWith("nq700"))
                        CommonDevice.Current = new Newland.Nq700MobileComputer(Common.Context);
                    else if (model == "rk3288")
                        CommonDevice.Current = new Alnotor.Compact.Hardware.Mertech.P8MobileComputer(Common.Context);
                    else if (model.StartsWith("rk3399"))
                        CommonDevice.Current = new Alnotor.Compact.Hardware.Simvol.SimvolRK3399MobileComputer();
                    break;
                // Every m3mobile or emdoor model gets a device. Only the "m3us20w", "m3us20x" and
                // "m3sl20" group gets M3us20wMobileComputer. The listed M3/SL10 models and the
                // default all build M3MobileComputer.
                case "m3mobile":
                case "emdoor":
                    switch (model)
                    {
                        case "m3sm15w":
                        case "m3sm15n":
                        case "m3sm15x":
                        case "m3ul20x":
                        case "m3ul20w":
                        case "m3ul20f":
                        case "sl10":
                        case "sl10-n":
                        case "sl10-w":
                        case "sl10k-n":
                        case "sl10k-w":
                        case "m3sl10":
                            CommonDevice.Current = new M3MobileComputer(this.ApplicationContext);
                            break;
                        case "m3us20w":
                        case "m3us20x":
                        case "m3sl20":
                            CommonDevice.Current = new M3us20wMobileComputer(this.ApplicationContext);
                            break;
                        default:
                            CommonDevice.Current = new M3MobileComputer(this.ApplicationContext);
                            break;
                    }
                    break;
                case "vanstone":
                    if (model == "a90")
                        CommonDevice.Current = new AisinoMobileComputer();
                    break;
                // The Smart.Lite, Smart.Slim Plus and Smart.Slim variants each accept two
                // spellings of the model name and hide the bottom panel. Smart Prime keeps the
                // panel. An unlisted Atol model assigns nothing.
                case "atol":
                    switch (model)
                    {
                        case "smart.lite":
                        case "atol smart.lite":
                            CommonDevice.Current = new Alnotor.Compact.Core.SmartLite.AtolSmartLiteMobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;

                        case "smart.slim plus":
                        case "smart_slim_plus":
                            CommonDevice.Current = new Alnotor.Compact.Hardware.Atol.SmartSlim.AtolSmartSlimPlusMobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;

                        // The empty line between these two labels does not split them.
                        // "smart.slim" falls through to the same Smart.Slim branch as "atol
                        // smart.slim".
                        case "smart.slim":

                        case "atol smart.slim":
                            CommonDevice.Current = new Alnotor.Compact.Hardware.Atol.SmartSlim.AtolSmartSlimMobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "smart_prime":
                            CommonDevice.Current = new Alnotor.Compact.Hardware.Atol.AtolSmartPrime.AtolSmartPrimeMobileComputer(this.ApplicationContext);
                            break;

                    }
                    break;
                case "hytera":
                    if (model == "ptc760")
                        CommonDevice.Current = new HyteraMobileComputer();
                    break;
                // Devices reporting "zdmid" are matched by model to Newland drivers: "nquire1000"
                // gets the same NQ1000 class as the Newland and Rockchip branches. Other models
                // assign nothing.
                case "zdmid":
                    switch (model)
                    {
                        case "nquire1000":
                            CommonDevice.Current = new NQ1000MobileComputer();
                            break;
                        case "nq700":
                            CommonDevice.Current = new Newland.Nq700MobileComputer(Common.Context);
                            break;
                    }
                    break;
                // Chainway hardware can report any of these four manufacturer strings, so the
                // model alone decides the driver. "c61", "c66" and "c60" share the C60 class with
                // the flag true. The model "handheld" maps to the C6000 class.
                case "handheld":
                case "sim":
                case "wtk":
                case "chainway":
                    switch (model)
                    {
                        case "c61":
                        case "c66":
                        case "c60":
                            CommonDevice.Current = new ChainwayC60MobileComputer(this.ApplicationContext, true);
                            break;
                        case "c71":
                            CommonDevice.Current = new ChainwayC71MobileComputer(this.ApplicationContext);
                            break;
                        case "c72":
                        case "c72e":
                        case "c70":
                        case "c76":
                            CommonDevice.Current = new Alnotor.Compact.Core.Chainway.ChainwayC72MobileComputer(this.ApplicationContext);
                            break;

                        case "c6000":
                        case "handheld":
                            CommonDevice.Current = new ChainwayC6000MobileComputer(this.ApplicationContext);
                            break;

                        // "c4000" is matched but deliberately assigns nothing, so
                        // CommonDevice.Current keeps its earlier value rather than taking another
                        // Chainway class.
                        case "c4000":
                            break;

                        case "c4050-q4":
                        case "c4050":
                            CommonDevice.Current = new ChainwayC4050MobileComputer(this.ApplicationContext);
                            break;

                    }
                    break;
                // CipherLab models can report "cipherlab", "mobiwire" or "coship". All of them
                // except "9700a" hide the bottom panel. The class names do not follow the model
                // names one to one: "cipherlab rs30" and "mercury" build the RS50 class, and
                // "rs35" builds the RS30 class.
                case "cipherlab":
                case "mobiwire":
                case "coship":
                    switch (model)
                    {
                        case "9700a":
                            CommonDevice.Current = new Alnotor.Hardware.CipherLab.CipherLab9700MobileComputer(this.ApplicationContext);
                            break;
                        case "rk25":
                        case "rk25wo":
                            CommonDevice.Current = new Alnotor.Hardware.CipherLab.CipherLabRK25MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "rk95":
                            CommonDevice.Current = new Alnotor.Hardware.CipherLab.CipherLabRK95MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "cipherlab rs30":
                        case "mercury":
                            CommonDevice.Current = new Alnotor.Hardware.CipherLab.CipherLabRS50MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "rs50":
                        case "rs51_hs":
                            CommonDevice.Current = new Alnotor.Hardware.CipherLab.CipherLabRS50MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "rs35":
                            CommonDevice.Current = new Alnotor.Hardware.CipherLab.CipherLabRS30MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;

                    }
                    break;
                // The "cc6" prefix is tested before the exact-name switch. Its break leaves the
                // manufacturer case at once, so the switch below is skipped. For example, a model
                // "cc600" gets the CC600 driver.
                case "zebra technologies":
                    if (model.StartsWith("cc6"))
                    {
                        CommonDevice.Current = new Alnotor.Compact.Hardware.EmdkX.CC600.CC600MobileComputer(this.ApplicationContext);
                        break;
                    }
                    // Unlike most manufacturers here, any Zebra model gets a device. Names not
                    // listed fall to the generic ZebraMobileComputer at the default label.
                    switch (model)
                    {
                        case "tc26":
                            // The TC26 uses the DataWedge-based class with the flag true rather
                            // than a class of its own.
                            CommonDevice.Current = new ZebraDataWedgeMobileComputer(this.ApplicationContext, true);
                            break;
                        case "mc36":
                            CommonDevice.Current = new ZebraMC36.ZebraMC36MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "mc33":
                            CommonDevice.Current = new MC33MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "tc20":
                            CommonDevice.Current = new TC20MobileComputer(this.ApplicationContext);
                            break;
                        case "tc21":
                            CommonDevice.Current = new TC21MobileComputer(this.ApplicationContext);
                            break;
                        case "tc25":
                            CommonDevice.Current = new TC25MobileComputer(this.ApplicationContext);
                            break;
                        // The device is created first and then the firmware check runs for the
                        // TC55. The check is given SDK level 19, cast to BuildVersionCodes, and
                        // the build marker "4.4.X.". The same constants are repeated inside scoped
                        // blocks for tc51 and tc56, so a change to one copy must be made to all
                        // three.
                        case "tc55":
                            CommonDevice.Current = new TC55MobileComputer(this.ApplicationContext);
                            {
                                const string BuildError = "4.4.X.";
                                const int VersionWithFlaw = 19;
                                CheckTC55IncompatibleFirmware((BuildVersionCodes)VersionWithFlaw, BuildError);
                            }
                            break;
                        case "tc52":
                            CommonDevice.Current = new TC52MobileComputer(this.ApplicationContext);
                            break;
                        // The TC51 reuses the TC56 class and runs the same firmware check as the
                        // TC55 and TC56.
                        case "tc51":
                            CommonDevice.Current = new TC56MobileComputer(this.ApplicationContext);
                            {
                                const string BuildError = "4.4.X.";
                                const int VersionWithFlaw = 19;
                                CheckTC55IncompatibleFirmware((BuildVersionCodes)VersionWithFlaw, BuildError);
                            }
                            break;
                        case "tc56":
                            CommonDevice.Current = new TC56MobileComputer(this.ApplicationContext);
                            {
                                const string BuildError = "4.4.X.";
                                const int VersionWithFlaw = 19;
                                CheckTC55IncompatibleFirmware((BuildVersionCodes)VersionWithFlaw, BuildError);
                            }
                            break;
                        case "tc8000":
                            CommonDevice.Current = new TC8000MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "tc75":
                            CommonDevice.Current = new TC75MobileComputer(this.ApplicationContext);
                            break;
                        case "ec30":
                            CommonDevice.Current = new EC30MobileComputer(this.ApplicationContext);
                            break;
                        case "ec55":
                            CommonDevice.Current = new EC55MobileComputer(this.ApplicationContext);
                            break;
                        case "mc93":
                            CommonDevice.Current = new MC93MobileComputer(this.ApplicationContext);
                            break;
                        case "mc2200":
                            CommonDevice.Current = new MC2200MobileComputer(this.ApplicationContext);
                            break;
                        // The WT6000 and WT6300 share one class and differ only in the boolean
                        // argument: false for "wt6000", true for "wt6300".
                        case "wt6000":
                            CommonDevice.Current = new WT6000MobileComputer(this.ApplicationContext, false);
                            break;
                        case "wt6300":
                            CommonDevice.Current = new WT6000MobileComputer(this.ApplicationContext, true);
                            break;
                        default:
                            CommonDevice.Current = new ZebraMobileComputer(this.ApplicationContext);
                            break;
                    }
                    break;
                // Motorola-branded devices are handled apart from Zebra ones, including a "tc55"
                // label with a different class. An unlisted Motorola model assigns nothing.
                case "motorola solutions":
                    switch (model)
                    {
                        case "mc40n0":
                        case "tc55":
                        case "et1":
                            CommonDevice.Current = new MotorolaMobileComputer();
                            break;
                        // The bottom panel is hidden for every MC32N0 before the SDK check, so
                        // both branches below share it. The generic Motorola class is used only
                        // when SdkInt equals JellyBean exactly; any other SDK level, lower or
                        // higher, takes the else branch.
                        case "mc32n0":
                            MainApp.ShowBottomPanel = false;
                            if (Android.OS.BuildVersionCodes.JellyBean == Android.OS.Build.VERSION.SdkInt)
                            {
                                CommonDevice.Current = new MotorolaMobileComputer();
                            }
                            else
                            {
                                // The call to hide the soft keyboard goes through
                                // FormStack.Invoke, and the null-conditional on Window skips it
                                // when no window exists yet. This MC32N0 class takes the activity
                                // itself rather than the application context.
                                FormStack.Invoke(() => Window?.SetSoftInputMode(SoftInput.StateAlwaysHidden), false);
                                CommonDevice.Current = new MC32N0MobileComputer(this);
                            }
                            break;
                    }

                    break;
                // Both long and short Foxconn manufacturer strings reach one switch. The CN51 and
                // D75E use the data-collection class with false, and the Dolphin 70E uses the
                // plain Honeywell class. All three hide the bottom panel.
                case "foxconn":
                case "foxconn international holdings limited":
                    switch (model)
                    {
                        case "cn51 nn0":
                        case "d75e":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellDataCollectionMobileComputer(
                                this.ApplicationContext, false);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "dolphin 70e black":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellMobileComputer();
                            MainApp.ShowBottomPanel = false;
                            break;
                    }

                    break;
                // Honeywell devices can also report the long manufacturer string listed here. The
                // first group passes false and the second group passes true to the same
                // data-collection class, and both hide the bottom panel. The CT40, CT30 and CT60
                // families keep the panel.
                case "honeywell":
                case "universal global scientific industrial co., ltd.":
                    switch (model)
                    {
                        case "eda52":
                        case "eda50":
                        case "eda60":
                        case "eda70":
                        case "eda51":
                        case "glory50":
                        case "scanpal eda50":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellDataCollectionMobileComputer(
                                this.ApplicationContext, false);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "eda60k":
                        case "eda61k":
                        case "eda50k":
                        case "cx75 bn0":
                        case "cx75 an0":
                        case "cx75 ac0":
                        case "cn80":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellDataCollectionMobileComputer(
                                this.ApplicationContext, true);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "ck65":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellCK65MobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "eda51k":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellEDA51KMobileComputer(this.ApplicationContext);
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "ct40":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellCT40MobileComputer(this.ApplicationContext);
                            break;
                        // "eda5s" and "ct30p" share the CT30 class, and "eda71_g" shares the CT60
                        // class.
                        case "eda5s":
                        case "ct30p":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellCT30MobileComputer(this.ApplicationContext);
                            break;
                        case "ct60":
                        case "eda71_g":
                            CommonDevice.Current = new Alnotor.Warehouse.Compact.Honeywell.HoneywellCT60MobileComputer(this.ApplicationContext);
                            break;
                    }
                    break;
                // Only the "lpt82" model is recognised for this manufacturer, and it hides the
                // bottom panel.
                case "pitech":
                    switch (model)
                    {
                        case "lpt82":
                            CommonDevice.Current = new PiTECH.PiTECHMobileComputer();
                            MainApp.ShowBottomPanel = false;
                            break;
                    }
                    break;
                // "alps" covers unrelated hardware, so each model maps to a different vendor's
                // class: a Chainway C60, the Alps class, a PiTECH unit or the CSI Mobile One. Only
                // the Alps and PiTECH entries hide the panel.
                case "alps":
                    switch (model)
                    {
                        case "c60_qhd_4inch":
                            CommonDevice.Current = new ChainwayC60MobileComputer(this.ApplicationContext, true);
                            break;
                        case "ww808_emmc":
                            CommonDevice.Current = new Alps.AlpsMobileComputer();
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "magcomm82_slt_cb_kk":
                            CommonDevice.Current = new PiTECH.PiTECHMobileComputer();
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "pda":
                        case "moby_one":
                            CommonDevice.Current = new CSIMobileOneComputer(this.ApplicationContext);
                            break;
                    }
                    break;
                // Daishin models are matched by prefix in the order ds9, ds2, ds5. The DS9 and DS2
                // share one class: "ds2…" uses the overload with false and keeps the bottom panel,
                // while "ds9…" hides it.
                case "daishin":
                    if (model.StartsWith("ds9"))
                    {
                        CommonDevice.Current = new Alnotor.Warehouse.Compact.MobilebaseDS9.MobileBaseDS9MobileComputer(this.ApplicationContext);
                        MainApp.ShowBottomPanel = false;
                    }
                    else if (model.StartsWith("ds2"))
                    {
                        CommonDevice.Current =
                            new Alnotor.Warehouse.Compact.MobilebaseDS9.MobileBaseDS9MobileComputer(this.ApplicationContext, false);
                    }
                    else if (model.StartsWith("ds5"))
                    {
                        CommonDevice.Current = new Alnotor.Warehouse.Compact.MobilebaseDS9.MobileBaseDS5MobileComputer(this.ApplicationContext);
                        MainApp.ShowBottomPanel = false;
                    }
                    break;
                // Some units report the manufacturer as "unknown", so only the model identifies
                // them. Most of the listed Urovo models hide the bottom panel, but "i6200 series"
                // builds the same class and keeps the panel.
                case "unknown":
                    switch (model)
                    {
                        case "ks8223":
                            CommonDevice.Current = new Alnotor.Compact.Core.AzurPOS.AzurPosMobileComputer();
                            break;
                        case "v5000s":
                        case "i6200s":
                        case "sq41":
                        case "sq42":
                        case "sq43":
                        case "sq44":
                        case "sq50":
                        case "sq51":
                        case "sq60":
                            CommonDevice.Current = new UrovoMobileComputer();
                            MainApp.ShowBottomPanel = false;
                            break;
                        case "i6200 series":
                            CommonDevice.Current = new UrovoMobileComputer();
                            break;
                    }
                    break;
                // Four Urovo models are mapped by exact name. Every other "urovo" or "ubx" model
                // goes to the default label and always ends with a device.
                case "urovo":
                case "ubx":
                    switch (model)
                    {
                        case "i9000s":
                            CommonDevice.Current = new Alnotor.Compact.Core.Urovo.i6200s.Urovo9000MobileComputer(Common.Context);
                            break;

                        case "sq46":
                        case "u2":
                            CommonDevice.Current = new Alnotor.Compact.Core.Urovo.i6200s.UrovoUBXSQ46MobileComputer(this.ApplicationContext);
                            break;
                        case "et28":
                            CommonDevice.Current = new Alnotor.Compact.Hardware.Urovo.i6200s.UrovoET28MobileComputer();
                            break;
                        case "sq31q":
                            CommonDevice.Current = new Alnotor.Compact.Core.UrovoV5100.UrovoV5100MobileComputer(this.ApplicationContext);
                            break;
                        default:
                            // In this branch, "dt50" is a prefix test, while "dt30", "dt40" and
                            // "rt40" must match exactly. Any remaining model gets the generic
                            // UrovoMobileComputer.
                            if (model?.StartsWith("dt50") == true)
                            {
                                CommonDevice.Current = new UrovoDT50MobileComputer(Common.Context);
                                // This break leaves the model switch, and the method then ends at
                                // the manufacturer case's break. It has the same effect as the
                                // return used by the nested path below.
                                break;
                            }

                            switch (model)
                            {
                                case "dt30":
                                case "dt40":
                                case "rt40":
                                    CommonDevice.Current = new Alnotor.Compact.Core.Urovo.i6200s.UrovoSDKMobileComputer(Common.Context);
                                    break;
                                default:
                                    CommonDevice.Current = new UrovoMobileComputer();
                                    break;
                            }
                            // Returning here ends the method directly. Nothing follows the outer
                            // switch, so the outcome is the same as breaking out.
                            return;
                    }

                    break;
                // Qualcomm boards are identified by model. "c60" and "c66" get the Chainway C60
                // class, and "msm8909" gets the Amber class.
                case "qualcomm":
                    switch (model)
                    {
                        case "c60":
                        case "c66":
                            CommonDevice.Current = new ChainwayC60MobileComputer(this.ApplicationContext, true);
                            break;
                        case "msm8909":
                            CommonDevice.Current = new Alnotor.Compact.Hardware.Amber.AMBER_EM0xMobileComputer(Common.Context);
                            break;
                        default:
                            // The model is already lowercase, so the extra ToLower does not change
                            // the result. Any model starting with "i6", such as "i6310", gets
                            // UrovoMobileComputer; other Qualcomm models assign nothing.
                            if (model.ToLower().StartsWith("i6"))
                                CommonDevice.Current = new UrovoMobileComputer();
                            break;
                    }
                    break;
                // Only the model string "m2__max", with a double underscore, is matched. Every
                // other Sunmi model leaves the device unset.
                case "sunmi":
                    switch (model)
                    {
                        case "m2__max":
                            CommonDevice.Current = new SunmiM2MaxMobileComputer();
                            break;
                        default:
                            break;
                    }
                    break;
                // Four model strings, including both "kozen p5" and "p5", share the L200 class.
                case "kozen":
                    switch (model)
                    {
                        case "l200":
                        case "kozen p5":
                        case "p5":
                        case "s5":
                            CommonDevice.Current = new Alnotor.Compact.Hardware.Kozen.L200.KozenL200MobileComputer(Common.Context);
                            break;
                    }
                    break;
                case "allwinner":
                    {
                        // This compares the raw Build.Model case-insensitively, which gives the
                        // same result as comparing the lowercased model. For example, "Quad-Core
                        // A64 P3" matches and builds the Atol kiosk class.
                        if ("quad-core a64 p3".Equals(Android.OS.Build.Model, StringComparison.OrdinalIgnoreCase))
                        {
                            CommonDevice.Current = new Alnotor.Compact.Core.Atol.AtolKioskMobileComputer(this.ApplicationContext);
                        }
                        else if (model.Equals("xq-840") || model.Equals("xq-84x"))
                        {
                            CommonDevice.Current = new Alnotor.Compact.Core.BixolonXQ840
                                .BixolonXQ840MobileComputer(this.ApplicationContext, this.MainLooper);
                        }
                        break;
                    }
            }
        }
    }
    #endregion
}
