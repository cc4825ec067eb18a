// Stand-in for Android.Util of Mono.Android: display metrics, TypedValue, logcat Log.
namespace Android.Util
{
    public enum ComplexUnitType { Sp = 2 }

    public enum DisplayMetricsDensity { Low = 120, Xhigh = 320 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        public void SetTo(DisplayMetrics o) => (WidthPixels, HeightPixels, Density, DensityDpi, Xdpi, Ydpi) = (o.WidthPixels, o.HeightPixels, o.Density, o.DensityDpi, o.Xdpi, o.Ydpi);
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }

    public static class Log
    {
        static int Write(char priority, string tag, string msg)
        {
            string line = priority + "/" + tag + ": " + msg;
            Android.Host.HostEnvironment.Logcat(line);
            return line.Length;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }
}
