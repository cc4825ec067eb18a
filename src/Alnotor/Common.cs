using System;
using System.IO;
using System.Threading;
using Android.Content;

namespace Alnotor
{
    /// <summary>
    /// Process-wide state shared by the app's parts.
    /// </summary>
    public static class Common
    {
        private static int _nextId = 0x00100000;

        /// <summary>The main activity (set once it starts).</summary>
        public static Context Context { get; set; }

        /// <summary>The activity in the foreground (BaseForm or Splash), null between them.</summary>
        public static Context ActiveContext { get; set; }

        /// <summary>Id of the opened database.</summary>
        public static string AppBaseId { get; set; }

        public static bool IsUsbConnected { get; set; }

        /// <summary>The device has arrow keys.</summary>
        public static bool IsArrows { get; set; }

        /// <summary>Hardware assemblies are compiled in; nothing to keep from a linker here.</summary>
        public static void LinkerDoNotLink()
        {
            Log.Write("Hardware support linked", Log.LogType.DEBUG);
        }

        /// <summary>Creates the data folders.</summary>
        public static void RunOnStartup()
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(Alnotor.Warehouse.PathConfiguration.MainPath, "Log"));
            }
            catch (Exception ex)
            {
                Log.Write("Common.RunOnStartup", ex);
            }
        }

        /// <summary>A unique id for a view created in code.</summary>
        public static int GetNextId()
        {
            return Interlocked.Increment(ref _nextId);
        }
    }
}
