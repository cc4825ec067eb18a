// Stand-in for Android.Content.Res (Resources, Configuration, ColorStateList) and Android.Resource of Mono.Android.
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Attribute
        {
            public const int TextColorPrimary = 16842806;
            public const int TextColorSecondary = 16842808;
        }

        public sealed class Dimension
        {
            public const int AppIconSize = 17104896;
        }

    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }

    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            Orientation = o.Orientation;
            Locale = o.Locale;
        }

        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public Java.Util.Locale Locale { get; set; }

        public void SetLocale(Java.Util.Locale locale)
        {
            Locale = locale;
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(int color)
        {
            DefaultColor = color;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(Android.Host.HostEnvironment.BaseDir, "Assets", fileName));

        public string[] List(string path)
        {
            var dir = System.IO.Path.Combine(Android.Host.HostEnvironment.BaseDir, "Assets", path);
            if (!Directory.Exists(dir))
                return new string[0];
            return Array.ConvertAll(Directory.GetFileSystemEntries(dir), System.IO.Path.GetFileName);
        }
    }

    public class Resources : Java.Lang.Object
    {
        // one set of resources and one screen for the whole process: 720x1280 px at 320 dpi, portrait until rotated
        public static Resources System { get; } = new Resources();
        readonly DisplayMetrics metrics = new DisplayMetrics { Density = 2f, ScaledDensity = 2f, DensityDpi = DisplayMetricsDensity.Xhigh, Xdpi = 320f, Ydpi = 320f };

        Resources()
        {
        }

        public Configuration Configuration { get; } = new Configuration();

        public AssetManager Assets { get; } = new AssetManager();

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                bool land = Configuration.Orientation == Orientation.Landscape;
                metrics.WidthPixels = land ? 1280 : 720;
                metrics.HeightPixels = land ? 720 : 1280;
                return metrics;
            }
        }

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            if (config != null && config != Configuration)
            {
                Configuration.Orientation = config.Orientation;
                Configuration.Locale = config.Locale;
            }
        }

        public string GetString(int id) => LayoutLoader.GetString(id);

        public string GetString(int id, params Java.Lang.Object[] formatArgs) => LayoutLoader.JavaFormat(LayoutLoader.GetString(id), formatArgs);

        public Drawable GetDrawable(int id) => new BitmapDrawable(this, BitmapFactory.DecodeResource(this, id));

        public int GetDimensionPixelSize(int id) => 96;

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            internal Theme()
            {
            }

            internal int ResId { get; set; }

            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;

            public void ApplyStyle(int resId, bool force)
            {
                ResId = resId;
            }
        }
    }
}
