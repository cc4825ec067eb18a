using System.IO;

namespace Alnotor.Warehouse
{
    /// <summary>
    /// Folders of the installation on the device storage.
    /// </summary>
    public static class PathConfiguration
    {
        /// <summary>Root data folder: &lt;external storage&gt;/Alnotor.</summary>
        public static string MainPath
        {
            get { return Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Alnotor"); }
        }
    }
}
