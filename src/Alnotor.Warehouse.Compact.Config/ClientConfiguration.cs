/*
 * Keeps a client configuration XML document in memory and exposes its sections as key/value views.
 * ClientConfiguration loads the file once, falling back to an empty <configuration> root, and
 * makes every lookup and change under one lock. ConfigurationSection holds only the section name
 * and forwards reads and writes to its owner. Changes stay in memory until SaveDocument writes the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Alnotor.Warehouse.Compact.Config
{
    /// <summary>
    /// Client configuration MainPath/ClientConfig.xml: &lt;configuration&gt; with one element per section
    /// (appSettings, style, android) holding &lt;add key="" value=""/&gt;.
    /// </summary>
    public class ClientConfiguration
    {
        private readonly object _lock = new object();
        private readonly XDocument _document;

        public ClientConfiguration(string fileName)
        {
            FileName = fileName;
            try
            {
                if (File.Exists(fileName))
                    _document = XDocument.Load(fileName);
            }
            catch (Exception ex)
            {
                Log.Write("Can't read " + fileName, ex);
            }
            // A missing, unreadable or rootless file yields an empty root, so later Root access
            // has a root to work on and the first save creates the file.
            if (_document == null || _document.Root == null)
                _document = new XDocument(new XElement("configuration"));
        }

        public string FileName { get; private set; }

        /// <summary>The section; an empty one when the file has none.</summary>
        public ConfigurationSection this[string section]
        {
            // Each access returns a new lightweight view, and nothing is added to the document
            // until a value is set.
            get { return new ConfigurationSection(this, section); }
        }

        public ConfigurationSection AppSettings
        {
            get { return this["appSettings"]; }
        }

        public void SaveDocument()
        {
            lock (_lock)
            {
                // The parent folder is created first, and the full path lets a bare file name
                // resolve against the current directory.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
                _document.Save(FileName);
            }
        }

        internal string GetValue(string section, string key)
        {
            lock (_lock)
            {
                // A missing section, missing key or missing value attribute all read as null.
                var add = FindAdd(section, key);
                return add == null ? null : (string)add.Attribute("value");
            }
        }

        internal void SetValue(string section, string key, string value)
        {
            lock (_lock)
            {
                var add = FindAdd(section, key);
                if (add != null)
                {
                    // Setting null on an existing key removes its value attribute, so it then
                    // reads as null; a new key set to null is stored with an empty value and reads
                    // as "".
                    add.SetAttributeValue("value", value);
                    return;
                }
                var element = _document.Root.Element(section);
                if (element == null)
                    _document.Root.Add(element = new XElement(section));
                element.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value ?? "")));
            }
        }

        private XElement FindAdd(string section, string key)
        {
            var element = _document.Root.Element(section);
            // Keys compare exactly and case-sensitively, and with duplicate keys only the first
            // add counts. Callers hold the lock.
            return element?.Elements("add").FirstOrDefault(a => (string)a.Attribute("key") == key);
        }
    }

    public class ConfigurationSection
    {
        private readonly ClientConfiguration _owner;

        internal ConfigurationSection(ClientConfiguration owner, string name)
        {
            _owner = owner;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The value, or null when the key is absent.</summary>
        public string this[string key]
        {
            get { return _owner.GetValue(Name, key); }
            set { _owner.SetValue(Name, key, value); }
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            bool result;
            // bool.TryParse accepts "true" or "false" in any letter case; anything else, such as
            // "1" or a missing key, returns defaultValue.
            return bool.TryParse(this[key], out result) ? result : defaultValue;
        }
    }
}
