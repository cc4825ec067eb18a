// Stand-in for the ATOL scanner drivers (Smart terminals, price checker): plain device classes, no vendor SDK.
using Android.Content;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Compact.Core.SmartLite
{
    public class AtolSmartLiteMobileComputer : MobileComputer
    {
        public AtolSmartLiteMobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Hardware.Atol.SmartSlim
{
    public class AtolSmartSlimPlusMobileComputer : MobileComputer
    {
        public AtolSmartSlimPlusMobileComputer(Context context) { }
    }

    public class AtolSmartSlimMobileComputer : MobileComputer
    {
        public AtolSmartSlimMobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Hardware.Atol.AtolSmartPrime
{
    public class AtolSmartPrimeMobileComputer : MobileComputer
    {
        public AtolSmartPrimeMobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.Atol
{
    public class AtolKioskMobileComputer : MobileComputer
    {
        public AtolKioskMobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }
}
