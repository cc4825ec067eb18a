// Stand-in for the Urovo scanner drivers: plain device classes, no vendor SDK.
using Android.Content;
using Android.Views;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Compact.Hardware.Urovo
{
    public class UrovoMobileComputer : MobileComputer
    {
        public UrovoMobileComputer() { }
    }

    public class UrovoDT50MobileComputer : MobileComputer
    {
        public UrovoDT50MobileComputer(Context context) { }
        public override Keycode? CustomEscapeKeyCode => Keycode.Clear;
    }
}

namespace Alnotor.Compact.Hardware.Urovo.i6200s
{
    public class UrovoET28MobileComputer : MobileComputer
    {
        public UrovoET28MobileComputer() { }
    }
}

namespace Alnotor.Compact.Core.Urovo.i6200s
{
    public class Urovo9000MobileComputer : MobileComputer
    {
        public Urovo9000MobileComputer(Context context) { }
    }

    public class UrovoUBXSQ46MobileComputer : MobileComputer
    {
        public UrovoUBXSQ46MobileComputer(Context context) { }
    }

    public class UrovoSDKMobileComputer : MobileComputer
    {
        public UrovoSDKMobileComputer(Context context) { }
    }
}

namespace Alnotor.Compact.Core.UrovoV5100
{
    public class UrovoV5100MobileComputer : MobileComputer
    {
        public UrovoV5100MobileComputer(Context context) { }
    }
}
