// Stand-in for Android.Content.Res (Resources, Configuration, ColorStateList, assets), Android.Resource and the resources half of Android.Content.Context of Mono.Android.
using System;
using System.IO;
using Android.Content.Res;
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

namespace Android.Content
{
    public abstract partial class Context
    {
        /// <summary>
        /// Every context shares the one Resources object here, unlike Android, where an app context
        /// has its own resources apart from the system ones.
        /// </summary>
        public Resources Resources => Resources.System;
        public AssetManager Assets => Resources.Assets;
        public Resources.Theme Theme { get; } = new Resources.Theme();

        public void SetTheme(int resid)
        {
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1, Landscape = 2 }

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

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public int DefaultColor { get; private set; }

        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList { DefaultColor = color };
    }

    public class AssetManager : Java.Lang.Object
    {
        static string Dir(string path) => Path.Combine(Host.HostEnvironment.AssetsDir, path);

        public Stream Open(string fileName) => File.OpenRead(Dir(fileName));

        public string[] List(string path) => Directory.Exists(Dir(path)) ? Array.ConvertAll(Directory.GetFileSystemEntries(Dir(path)), Path.GetFileName) : new string[0];
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        readonly DisplayMetrics metrics = new DisplayMetrics { Density = 2f, DensityDpi = DisplayMetricsDensity.Xhigh, Xdpi = 320f, Ydpi = 320f };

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
            if (config != Configuration)
                (Configuration.Orientation, Configuration.Locale) = (config.Orientation, config.Locale);
        }

        public string GetString(int id, params Java.Lang.Object[] formatArgs) => LayoutLoader.GetString(id, formatArgs);

        /// <summary>
        /// Every id gives 96 in this stub; Android looks up the dimension and throws
        /// NotFoundException for an unknown id.
        /// </summary>
        public int GetDimensionPixelSize(int id) => 96;

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Always false in this stub, so no theme attribute resolves, unlike Android, which
            /// fills outValue from the theme.
            /// </summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
        }
    }
}
