// Stand-in for the CipherLab scanner drivers: plain device classes, no vendor SDK.
using Android.Content;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Hardware.CipherLab
{
    public class CipherLab9700MobileComputer : MobileComputer
    {
        public CipherLab9700MobileComputer(Context context) { }
    }

    public class CipherLabRK25MobileComputer : MobileComputer
    {
        public CipherLabRK25MobileComputer(Context context) { }
    }

    public class CipherLabRK95MobileComputer : MobileComputer
    {
        public CipherLabRK95MobileComputer(Context context) { }
    }

    public class CipherLabRS50MobileComputer : MobileComputer
    {
        public CipherLabRS50MobileComputer(Context context) { }
    }

    public class CipherLabRS30MobileComputer : MobileComputer
    {
        public CipherLabRS30MobileComputer(Context context) { }
    }
}
