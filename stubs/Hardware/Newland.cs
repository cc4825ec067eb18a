// Stand-in for the Newland scanner drivers (NQuire price checkers, NLS terminals): plain device classes, no vendor SDK.
using Android.Content;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Compact.Hardware.Newland
{
    public class NQ1000MobileComputer : MobileComputer
    {
        public NQ1000MobileComputer() { }
        public override bool IsPriceChecker => true;
    }
}

namespace Alnotor.Warehouse.Compact.Newland
{
    public class Nq1000_II_MobileComputer : MobileComputer
    {
        public Nq1000_II_MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }

    public class Nq700MobileComputer : MobileComputer
    {
        public Nq700MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }

    public class Nq350MobileComputer : MobileComputer
    {
        public Nq350MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }

    public class Nq300MobileComputer : MobileComputer
    {
        public Nq300MobileComputer(Context context) { }
        public override bool IsPriceChecker => true;
    }

    public class NFT10MobileComputer : MobileComputer
    {
        public NFT10MobileComputer(Context context) { }
    }

    public class N7MobileComputer : MobileComputer
    {
        public N7MobileComputer(Context context) { }
    }
}
