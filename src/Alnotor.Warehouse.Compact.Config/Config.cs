/*
 * Holds product settings read from Config.xml in the app's assets and decides which cached
 * applications the product may show. Instance is read at type initialisation and replaced by
 * LoadAssetsExtentions, and a failed read leaves the defaults. The class also copies the demo
 * application tree from the assets folder Demo into MainPath.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Alnotor.Infrastructure;
using Alnotor.Warehouse;
using Android.Content.Res;

namespace Alnotor.Warehouse.Compact.Config
{
    /// <summary>
    /// Product configuration: defaults until LoadAssetsExtentions reads Assets/Config.xml.
    /// </summary>
    public class Config
    {
        private const string DemoAssetsFolder = "Demo";

        // The product configuration is known from the start (read from the assets); LoadAssetsExtentions reads it again.
        public static Config Instance { get; private set; } = Read();

        /// <summary>Type of the applications this product works with; null allows every application.</summary>
        public string AppTypeId { get; set; }

        /// <summary>
        /// This default stays when Config.xml leaves out the element or cannot be read.
        /// </summary>
        public bool NeedExtractDemo { get; set; } = true;

        public bool NeedDeviceId { get; set; }

        public bool NeedAutoStartGPS { get; set; }

        public bool IsAppFiltered(AppInstanceInfo app)
        {
            if (app == null)
            {
                return true;
            }

            // Example: product type "A" filters out an application of type "B" but keeps one of
            // type "A" or one with no type, and no product type keeps all of them. A null
            // application is always filtered.
            return !string.IsNullOrEmpty(AppTypeId) && !string.IsNullOrEmpty(app.AppTypeId) && AppTypeId != app.AppTypeId;
        }

        public static void LoadAssetsExtentions()
        {
            // Replaces the instance as a whole, so a caller holding the old reference keeps the
            // old values.
            Instance = Read();
        }

        private static Config Read()
        {
            var config = new Config();
            try
            {
                XElement root;
                using (var stream = Assets.Open("Config.xml"))
                {
                    root = XDocument.Load(stream).Root;
                }

                // A missing element gives null and an empty one gives "", and both allow every
                // application.
                config.AppTypeId = (string)root.Element("AppTypeId");
                // A missing element keeps the default. An unparseable value throws, which leaves
                // this and later settings at their defaults while earlier ones stay as read.
                config.NeedExtractDemo = (bool?)root.Element("NeedExtractDemo") ?? config.NeedExtractDemo;
                config.NeedDeviceId = (bool?)root.Element("NeedDeviceId") ?? config.NeedDeviceId;
                config.NeedAutoStartGPS = (bool?)root.Element("NeedAutoStartGPS") ?? config.NeedAutoStartGPS;
            }
            catch (Exception ex)
            {
                Log.Write("Assets/Config.xml is not read: " + ex.Message);
            }

            return config;
        }

        /// <summary>Copies the demo application (Assets/Demo: ExchangeCache and Documents) into MainPath.</summary>
        public static void ExtractDemoConfig()
        {
            try
            {
                // Example: the asset Demo/ExchangeCache/x.xml lands at
                // MainPath/ExchangeCache/x.xml, and existing files are overwritten.
                CopyAssets(Assets, DemoAssetsFolder, PathConfiguration.MainPath);
                MainApp.NotifyFileChanged(PathConfiguration.MainPath);
            }
            catch (Exception ex)
            {
                Log.Write("ExtractDemoConfig", ex);
            }
        }

        private static AssetManager Assets
        {
            // Common.Context is preferred, and the application context is used when it is null.
            get { return (Common.Context ?? global::Android.App.Application.Context).Assets; }
        }

        private static void CopyAssets(AssetManager assets, string assetPath, string target)
        {
            foreach (var name in assets.List(assetPath))
            {
                var source = assetPath + "/" + name;
                var destination = Path.Combine(target, name);
                // An entry that lists children is treated as a folder and copied recursively; one
                // with no children is opened as a file.
                if (assets.List(source).Length > 0)
                {
                    CopyAssets(assets, source, destination);
                    continue;
                }

                // The target folder is created only when a file goes into it.
                Directory.CreateDirectory(target);
                using (var input = assets.Open(source))
                using (var output = File.Create(destination))
                {
                    input.CopyTo(output);
                }
            }
        }
    }
}
