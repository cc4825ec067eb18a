// Stand-in for the Zebra (and Motorola Solutions) scanner drivers (EMDK, DataWedge): plain device classes, no vendor SDK.
using Android.App;
using Android.Content;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Compact.Hardware.Zebra
{
    public class ZebraDataWedgeMobileComputer : MobileComputer
    {
        public ZebraDataWedgeMobileComputer(Context context, bool option) { }
    }

    public class MC33MobileComputer : MobileComputer
    {
        public MC33MobileComputer(Context context) { }
    }

    public class TC20MobileComputer : MobileComputer
    {
        public TC20MobileComputer(Context context) { }
    }

    public class TC21MobileComputer : MobileComputer
    {
        public TC21MobileComputer(Context context) { }
    }

    public class TC25MobileComputer : MobileComputer
    {
        public TC25MobileComputer(Context context) { }
    }

    public class TC55MobileComputer : MobileComputer
    {
        public TC55MobileComputer(Context context) { }
    }

    public class TC52MobileComputer : MobileComputer
    {
        public TC52MobileComputer(Context context) { }
    }

    public class TC56MobileComputer : MobileComputer
    {
        public TC56MobileComputer(Context context) { }
    }

    public class TC8000MobileComputer : MobileComputer
    {
        public TC8000MobileComputer(Context context) { }
    }

    public class TC75MobileComputer : MobileComputer
    {
        public TC75MobileComputer(Context context) { }
    }

    public class EC30MobileComputer : MobileComputer
    {
        public EC30MobileComputer(Context context) { }
    }

    public class EC55MobileComputer : MobileComputer
    {
        public EC55MobileComputer(Context context) { }
    }

    public class MC93MobileComputer : MobileComputer
    {
        public MC93MobileComputer(Context context) { }
    }

    public class MC2200MobileComputer : MobileComputer
    {
        public MC2200MobileComputer(Context context) { }
    }

    public class WT6000MobileComputer : MobileComputer
    {
        public WT6000MobileComputer(Context context, bool option) { }
    }

    public class ZebraMobileComputer : MobileComputer
    {
        public ZebraMobileComputer(Context context) { }
    }

    public class MotorolaMobileComputer : MobileComputer
    {
        public MotorolaMobileComputer() { }
    }

    public class MC32N0MobileComputer : MobileComputer
    {
        public MC32N0MobileComputer(Activity activity) { }
        public override bool HasArrows => true;
    }
}

namespace Alnotor.Warehouse.Compact.ZebraMC36
{
    public class ZebraMC36MobileComputer : MobileComputer
    {
        public ZebraMC36MobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Hardware.EmdkX.CC600
{
    public class CC600MobileComputer : MobileComputer
    {
        public CC600MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }
}
