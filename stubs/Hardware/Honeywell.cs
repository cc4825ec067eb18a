// Stand-in for the Honeywell scanner drivers (Data Collection SDK): plain device classes, no vendor SDK.
using Android.Content;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse.Compact.Honeywell
{
    public class HoneywellDataCollectionMobileComputer : MobileComputer
    {
        public HoneywellDataCollectionMobileComputer(Context context, bool option) { }
    }

    public class HoneywellMobileComputer : MobileComputer
    {
        public HoneywellMobileComputer() { }
    }

    public class HoneywellCK65MobileComputer : MobileComputer
    {
        public HoneywellCK65MobileComputer(Context context) { }
    }

    public class HoneywellEDA51KMobileComputer : MobileComputer
    {
        public HoneywellEDA51KMobileComputer(Context context) { }
    }

    public class HoneywellCT40MobileComputer : MobileComputer
    {
        public HoneywellCT40MobileComputer(Context context) { }
    }

    public class HoneywellCT30MobileComputer : MobileComputer
    {
        public HoneywellCT30MobileComputer(Context context) { }
    }

    public class HoneywellCT60MobileComputer : MobileComputer
    {
        public HoneywellCT60MobileComputer(Context context) { }
    }
}
