/*
 * Describes an application the client can open and caches each one as an XML file, named by its
 * Id, in MainPath/ExchangeCache. Save and SearchEarlyConnectedApps share that folder and
 * DataExchanging.Serializer. Both fill the configuration and documents paths with
 * MainPath/Documents/<Id> when none is stored. Listing skips files that are unreadable or have no
 * Id, can drop applications that the product Config filters out, and sorts by display name.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Alnotor.Connectivity.CloudLite;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Infrastructure
{
    /// <summary>
    /// One application ("database") the client can open, cached as MainPath/ExchangeCache/&lt;Id&gt;.xml.
    /// </summary>
    public class AppInstanceInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string AppTypeId { get; set; }

        public bool IsDemo { get; set; }

        /// <summary>host:port of the Mobile SMARTS server.</summary>
        public string MSServerAddress { get; set; }

        public string SafeDataServerUrl { get; set; }

        public bool IsCloudExchangeMode { get; set; }

        public bool HasServerAuth { get; set; }

        /// <summary>Folder of Environment.xml: MainPath/Documents/&lt;Id&gt;.</summary>
        public string ConfigurationPath { get; set; }

        public string DocumentsPath { get; set; }

        [XmlIgnore]
        public CloudLiteInfo CloudLiteInformation { get; set; }

        public static string ExchangeCachePath
        {
            get { return Path.Combine(PathConfiguration.MainPath, "ExchangeCache"); }
        }

        public string GetDocumentsPath()
        {
            // Falls back to the configuration folder when DocumentsPath is null or empty.
            return string.IsNullOrEmpty(DocumentsPath) ? ConfigurationPath : DocumentsPath;
        }

        public override string ToString()
        {
            // This display name is also used for sorting; Id is shown when Name is empty.
            return string.IsNullOrEmpty(Name) ? Id : Name;
        }

        public static void FillPathes(AppInstanceInfo info)
        {
            // Both paths become the same folder, for example Id "a1" gives MainPath/Documents/a1,
            // and any existing values are overwritten.
            var path = Path.Combine(PathConfiguration.MainPath, "Documents", info.Id);
            info.ConfigurationPath = path;
            info.DocumentsPath = path;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(ConfigurationPath))
            {
                FillPathes(this);
            }

            Directory.CreateDirectory(ExchangeCachePath);
            // Both folders must exist before the file is written. An existing file for the same Id
            // is replaced, and an empty Id writes ".xml", which the listing later skips.
            Directory.CreateDirectory(ConfigurationPath);
            File.WriteAllText(Path.Combine(ExchangeCachePath, Id + ".xml"), DataExchanging.Serializer.Serialize(this));
        }

        /// <summary>The applications cached in ExchangeCache (all, or only those the product configuration allows).</summary>
        public static AppInstanceInfoList SearchEarlyConnectedApps(bool needAll)
        {
            var result = new AppInstanceInfoList();
            if (!Directory.Exists(ExchangeCachePath))
            {
                return result;
            }

            foreach (var file in Directory.GetFiles(ExchangeCachePath, "*.xml"))
            {
                try
                {
                    // Each file is read on its own, so a parse error only logs and skips that file
                    // and one broken cache file does not hide the rest.
                    var info = DataExchanging.Serializer.Deserialize(File.ReadAllText(file)) as AppInstanceInfo;
                    if (info == null || string.IsNullOrEmpty(info.Id))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(info.ConfigurationPath))
                    {
                        FillPathes(info);
                    }

                    // With needAll the product filter is bypassed; otherwise Config.IsAppFiltered
                    // drops applications of another type.
                    if (needAll || !Alnotor.Warehouse.Compact.Config.Config.Instance.IsAppFiltered(info))
                    {
                        result.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Can't read " + file, ex);
                }
            }

            // Orders by ToString in current culture, ignoring case, so an application without a
            // Name sorts by its Id.
            result.Sort((a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase));
            return result;
        }
    }
}
