// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, blank bitmaps, no drawing.
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int r, int g, int b)
        {
            argb = (255 << 24) | ((r & 255) << 16) | ((g & 255) << 8) | (b & 255);
        }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static implicit operator int(Color c) => c.argb;
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        public string FamilyName { get; private init; }
        public TypefaceStyle Style { get; private init; }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface { FamilyName = familyName, Style = style };
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config { Argb8888 }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => CreateBitmap(dstWidth, dstHeight, Config.Argb8888);
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InScaled { get; set; } = true;
        }

        /// <summary>
        /// Any resource id gives the same blank 128 by 128 bitmap in this stub; Android decodes the
        /// image the id names.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts = null) => Bitmap.CreateBitmap(128, 128, Bitmap.Config.Argb8888);

        /// <summary>
        /// Any non-empty file counts as an image here and gives a blank 128 by 128 bitmap, where
        /// Android returns null for content it cannot decode.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) && new FileInfo(pathName).Length > 0 ? DecodeResource(null, 0) : null;
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Java.Lang.Object paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Alpha { get; set; } = 255;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
        }
    }
}
