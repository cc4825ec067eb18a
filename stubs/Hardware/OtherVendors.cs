// Stand-in for the scanner drivers of the other vendors: plain device classes, no vendor SDK.
using Android.Content;
using Android.OS;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Compact.Hardware
{
    public class CK100MobileComputer : MobileComputer
    {
        public CK100MobileComputer() { }
        public override bool IsPriceChecker => true;
    }
}

namespace Alnotor.Compact.Hardware.iData
{
    public class iData25MobileComputer : MobileComputer
    {
        public iData25MobileComputer(Context context, bool option) { }
    }

    public class iDataT1MobileComputer : MobileComputer
    {
        public iDataT1MobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.Bluebird
{
    public class EF400MobileComputer : MobileComputer
    {
        public EF400MobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Hardware.CheckWay.MobileComputers
{
    public class CheckWayID1101MobileComputer : MobileComputer
    {
        public CheckWayID1101MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }
}

namespace Alnotor.Compact.Hardware.CSI
{
    public class Z83MobileComputer : MobileComputer
    {
        public Z83MobileComputer() { }
        public override bool IsPriceChecker => true;
    }

    public class CSIMobileOneComputer : MobileComputer
    {
        public CSIMobileOneComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.M3
{
    public class M3MobileComputer : MobileComputer
    {
        public M3MobileComputer(Context context) { }
    }

    public class M3us20wMobileComputer : MobileComputer
    {
        public M3us20wMobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.Aisino
{
    public class AisinoMobileComputer : MobileComputer
    {
        public AisinoMobileComputer() { }
    }
}

namespace Alnotor.Compact.Core.Hytera
{
    public class HyteraMobileComputer : MobileComputer
    {
        public HyteraMobileComputer() { }
    }
}

namespace Alnotor.Compact.Hardware.Sunmi
{
    public class SunmiM2MaxMobileComputer : MobileComputer
    {
        public SunmiM2MaxMobileComputer() { }
    }
}

namespace Alnotor.Warehouse.Compact.PiTECH
{
    public class PiTECHMobileComputer : MobileComputer
    {
        public PiTECHMobileComputer() { }
    }
}

namespace Alnotor.Warehouse.Compact.Alps
{
    public class AlpsMobileComputer : MobileComputer
    {
        public AlpsMobileComputer() { }
        public override bool HasArrows => true;
    }
}

namespace Alnotor.Compact.Hardware.Mertech
{
    public class P8MobileComputer : MobileComputer
    {
        public P8MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }
}

namespace Alnotor.Compact.Hardware.Simvol
{
    public class SimvolRK3399MobileComputer : MobileComputer
    {
        public SimvolRK3399MobileComputer() { }
    }
}

namespace Alnotor.Warehouse.Compact.MobilebaseDS9
{
    public class MobileBaseDS9MobileComputer : MobileComputer
    {
        public MobileBaseDS9MobileComputer(Context context, bool option = true) { }
    }

    public class MobileBaseDS5MobileComputer : MobileComputer
    {
        public MobileBaseDS5MobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.AzurPOS
{
    public class AzurPosMobileComputer : MobileComputer
    {
        public AzurPosMobileComputer() { }
    }
}

namespace Alnotor.Compact.Hardware.Amber
{
    public class AMBER_EM0xMobileComputer : MobileComputer
    {
        public AMBER_EM0xMobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }
}

namespace Alnotor.Compact.Hardware.Kozen.L200
{
    public class KozenL200MobileComputer : MobileComputer
    {
        public KozenL200MobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.BixolonXQ840
{
    public class BixolonXQ840MobileComputer : MobileComputer
    {
        public BixolonXQ840MobileComputer(Context context, Looper looper) { }
    }
}

namespace Alnotor.Compact.Hardware.UnitechElectronics
{
    public static class UnitechService
    {
        private class UnitechMobileComputer : MobileComputer
        {
        }

        public static MobileComputer InitializeMobileComputer(Context context)
        {
            return new UnitechMobileComputer();
        }
    }
}
