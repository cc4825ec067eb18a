/*
 * Translates UI texts by looking up each English text in one dictionary. InitializeAssets,
 * Initialize and InitializeBaseOnly each build a fresh dictionary outside the lock, then swap it
 * in under the lock together with the chosen language code. Each build starts from the asset file
 * for one language, and the database's file for that language overrides its keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Alnotor
{
    /// <summary>
    /// Localisation: English source texts are the keys; translations come from Localization/&lt;lang&gt;.xml
    /// (&lt;localization&gt;&lt;add key="" value=""/&gt;&lt;/localization&gt;) in the app assets and in the database
    /// folder (&lt;documents&gt;/Localization), whose file names the database's language.
    /// </summary>
    public static class LR
    {
        public class LocalizationAssets
        {
            public string LanguageCode { get; set; }
        }

        private static readonly object _lock = new object();
        /// <summary>
        /// Only ever replaced as a whole, never edited after the swap, so a reader under the lock
        /// always sees one complete set.
        /// </summary>
        private static Dictionary<string, string> _strings = new Dictionary<string, string>();

        public static LocalizationAssets CurrentLocalizationAssets { get; private set; }

        /// <summary>
        /// Returns the key itself when it has no entry or an empty value, e.g. Get("Save") with no
        /// entry gives "Save"; only a null key gives null.
        /// </summary>
        public static string Get(string key)
        {
            if (key == null)
                return null;
            string value;
            lock (_lock)
            {
                if (_strings.TryGetValue(key, out value) && !string.IsNullOrEmpty(value))
                    return value;
            }
            return key;
        }

        public static string GetLog(string key)
        {
            return Get(key);
        }

        /// <summary>Built-in translations for the device language, from the app assets.</summary>
        public static void InitializeAssets()
        {
            var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var strings = ReadAssets(lang);
            lock (_lock)
            {
                _strings = strings;
                // Null when the device language has no asset file or an empty one, which makes a
                // later InitializeBaseOnly return at once.
                CurrentLocalizationAssets = strings.Count > 0 ? new LocalizationAssets { LanguageCode = lang } : null;
            }
        }

        /// <summary>The database's language and translations (its Localization folder) over the built-in ones; without them the device language.</summary>
        public static void Initialize(string documentsPath)
        {
            var file = FindDatabaseFile(documentsPath);
            // The language comes from the found file's name, so finding Localization/de.xml loads
            // the German assets plus that file.
            if (file != null)
                Load(Path.GetFileNameWithoutExtension(file), file);
            else
                InitializeAssets();
        }

        /// <summary>After the database ("base") was opened: reloads its translations, keeping the chosen language.</summary>
        public static void InitializeBaseOnly(string documentsPath)
        {
            var lang = CurrentLocalizationAssets?.LanguageCode;
            if (lang == null || string.IsNullOrEmpty(documentsPath))
                return;
            var file = Path.Combine(documentsPath, "Localization", lang + ".xml");
            // With no database file for the language, this reloads the assets alone and drops
            // database translations loaded earlier.
            Load(lang, File.Exists(file) ? file : null);
        }

        private static void Load(string lang, string databaseFile)
        {
            // If the database file fails to load, the error is logged, the asset entries are still
            // swapped in, and the language still switches.
            var strings = ReadAssets(lang);
            try
            {
                if (databaseFile != null)
                    Read(XDocument.Load(databaseFile), strings);
            }
            catch (Exception ex)
            {
                Log.Write("LR " + databaseFile, ex);
            }
            lock (_lock)
            {
                _strings = strings;
                CurrentLocalizationAssets = new LocalizationAssets { LanguageCode = lang };
            }
        }

        private static string FindDatabaseFile(string documentsPath)
        {
            try
            {
                var dir = string.IsNullOrEmpty(documentsPath) ? null : Path.Combine(documentsPath, "Localization");
                if (dir == null || !Directory.Exists(dir))
                    return null;
                var lang = CurrentLocalizationAssets?.LanguageCode ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                var preferred = Path.Combine(dir, lang + ".xml");
                // Falls back to the first XML file by name, e.g. with de.xml and fr.xml present
                // and language "en", it picks de.xml, and Initialize switches to "de".
                return File.Exists(preferred) ? preferred : Directory.GetFiles(dir, "*.xml").OrderBy(f => f).FirstOrDefault();
            }
            catch (Exception)
            {
                // Any I/O error counts as no database translations, so Initialize falls back to
                // the device language.
                return null;
            }
        }

        private static Dictionary<string, string> ReadAssets(string lang)
        {
            var result = new Dictionary<string, string>();
            try
            {
                var context = global::Android.App.Application.Context;
                // A language with no asset file throws here, and the caught exception leaves the
                // result empty.
                using (var stream = context.Assets.Open("Localization/" + lang + ".xml"))
                {
                    Read(XDocument.Load(stream), result);
                }
            }
            catch (Exception)
            {
                // no built-in translation for this language
            }
            return result;
        }

        private static void Read(XDocument doc, Dictionary<string, string> target)
        {
            foreach (var add in doc.Root.Elements("add"))
            {
                var key = (string)add.Attribute("key");
                if (key != null)
                    target[key] = (string)add.Attribute("value") ?? "";
            }
        }
    }
}
