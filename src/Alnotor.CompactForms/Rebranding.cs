/*
 * Loads branding images and a brand name from files under PathConfiguration.MainPath. The
 * installation-wide folder and the per-database folder use the same file names. Every lookup reads
 * the disk again, and it returns null when the folder name is empty, the file is absent or reading
 * fails. Failures are logged and never thrown. Without branding files, callers can build default
 * images from drawable resources with Compose. Compose places the drawables side by side. The
 * Has*Applied flags are only stored here; Form and FormStack read HasBrandNameApplied to keep a
 * brand name as the title.
 */
using System;
using System.IO;
using Alnotor.Warehouse;
using Android.Content.Res;
using Android.Graphics;

namespace Alnotor.CompactForms
{
    /// <summary>
    /// Branding files: installation-wide in MainPath/Branding, per database in MainPath/Documents/&lt;base&gt;/Branding
    /// (Logo.png = action-bar caption, Splash.png, BrandName.txt). Absent files mean no branding.
    /// </summary>
    public static class Rebranding
    {
        private const string LogoFile = "Logo.png";
        private const string SplashFile = "Splash.png";
        private const string BrandNameFile = "BrandName.txt";

        public static bool HasLogoCaptionApplied { get; set; }
        public static bool HasLogoSplashApplied { get; set; }
        public static bool HasBrandNameApplied { get; set; }

        private static string BrandingFolder => System.IO.Path.Combine(PathConfiguration.MainPath, "Branding");

        private static string BaseBrandingFolder(string baseFolder)
        {
            // A null or empty base name yields no folder, which makes the per-database getters
            // return null.
            if (string.IsNullOrEmpty(baseFolder))
                return null;
            return System.IO.Path.Combine(PathConfiguration.MainPath, "Documents", baseFolder, "Branding");
        }

        private static Bitmap LoadBitmap(string folder, string fileName)
        {
            if (folder == null)
                return null;
            string path = System.IO.Path.Combine(folder, fileName);
            try
            {
                // BitmapFactory.DecodeFile returns null for a file it cannot decode, so an
                // unreadable image also yields null.
                return File.Exists(path) ? BitmapFactory.DecodeFile(path) : null;
            }
            catch (Exception e)
            {
                Log.Write("Rebranding: " + path, e, Log.LogType.Error);
                return null;
            }
        }

        private static string ReadBrandName(string folder)
        {
            if (folder == null)
                return null;
            string path = System.IO.Path.Combine(folder, BrandNameFile);
            try
            {
                // Surrounding whitespace and newlines are trimmed. A file that is empty or only
                // whitespace counts as having no brand name.
                string name = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
                return string.IsNullOrEmpty(name) ? null : name;
            }
            catch (Exception e)
            {
                Log.Write("Rebranding: " + path, e, Log.LogType.Error);
                return null;
            }
        }

        public static Bitmap GetBaseLogotypeCaption(string baseFolder) => LoadBitmap(BaseBrandingFolder(baseFolder), LogoFile);

        public static Bitmap GetLogotypeCaption() => LoadBitmap(BrandingFolder, LogoFile);

        /// <summary>
        /// The argument is used as the database folder name, the same way as the baseFolder
        /// parameter of the other per-database getters.
        /// </summary>
        public static Bitmap GetBaseLogotypeSplash(string appId) => LoadBitmap(BaseBrandingFolder(appId), SplashFile);

        public static Bitmap GetLogotypeSplash() => LoadBitmap(BrandingFolder, SplashFile);

        public static bool HasBaseBrandName(string baseFolder) => ReadBrandName(BaseBrandingFolder(baseFolder)) != null;

        public static string GetBaseBrandName(string baseFolder) => ReadBrandName(BaseBrandingFolder(baseFolder));

        /// <summary>
        /// Reads the file on every access and does not look at HasBrandNameApplied.
        /// </summary>
        public static bool HasBrandName => ReadBrandName(BrandingFolder) != null;

        public static string GetBrandName() => ReadBrandName(BrandingFolder);

        public static Bitmap GetLogotypeCaptionDefault(Resources resources, int left, int middle, int right, BitmapFactory.Options options)
        {
            return Compose(resources, options, left, middle, right);
        }

        public static Bitmap GetLogotypeSplashDefault(Resources resources, int first, int second, int third)
        {
            return Compose(resources, null, first, second, third);
        }

        /// <summary>Draws the drawables side by side into one bitmap.</summary>
        private static Bitmap Compose(Resources resources, BitmapFactory.Options options, params int[] ids)
        {
            // Resources that fail to decode are left null and skipped, so the width counts only
            // the parts that loaded.
            var parts = new Bitmap[ids.Length];
            int width = 0, height = 0;
            for (int i = 0; i < ids.Length; i++)
            {
                parts[i] = options != null
                    ? BitmapFactory.DecodeResource(resources, ids[i], options)
                    : BitmapFactory.DecodeResource(resources, ids[i]);
                if (parts[i] == null)
                    continue;
                width += parts[i].Width;
                height = Math.Max(height, parts[i].Height);
            }
            // Clamped to at least 1x1 because Bitmap.CreateBitmap rejects a zero size, for example
            // when no resource decodes.
            var result = Bitmap.CreateBitmap(Math.Max(width, 1), Math.Max(height, 1), Bitmap.Config.Argb8888);
            var canvas = new Canvas(result);
            int x = 0;
            foreach (Bitmap part in parts)
            {
                if (part == null)
                    continue;
                // Parts are top-aligned, left to right. For 40x20, 100x30 and 40x20 the result is
                // 180x30, with the parts at x=0, 40 and 140.
                canvas.DrawBitmap(part, x, 0, null);
                x += part.Width;
            }
            return result;
        }
    }
}
