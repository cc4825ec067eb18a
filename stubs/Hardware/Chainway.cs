// Stand-in for the Chainway scanner drivers: plain device classes, no vendor SDK.
using Android.Content;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Compact.Hardware.Chainway
{
    public class ChainwayC60MobileComputer : MobileComputer
    {
        public ChainwayC60MobileComputer(Context context, bool option) { }
    }

    public class ChainwayC71MobileComputer : MobileComputer
    {
        public ChainwayC71MobileComputer(Context context) { }
    }

    public class ChainwayC6000MobileComputer : MobileComputer
    {
        public ChainwayC6000MobileComputer(Context context) { }
    }

    public class ChainwayC4050MobileComputer : MobileComputer
    {
        public ChainwayC4050MobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.Chainway
{
    public class ChainwayC72MobileComputer : MobileComputer
    {
        public ChainwayC72MobileComputer(Context context) { }
    }
}
