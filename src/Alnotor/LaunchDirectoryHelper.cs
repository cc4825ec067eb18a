/*
 * Asks the media scanner to index every file under a folder, recursively. It broadcasts one scan
 * request per file on a thread-pool thread, so the caller does not wait for the directory walk.
 */
using System;
using System.IO;
using System.Threading;
using Android.Content;

namespace Alnotor
{
    /// <summary>
    /// Makes the files of a folder visible to a PC connected over USB (media scan).
    /// </summary>
    public static class LaunchDirectoryHelper
    {
        public static void NotifyDirChanged(string path)
        {
            var context = Common.Context;
            // Without a main activity context or an existing folder, nothing is scanned and no
            // error is raised.
            if (context == null || string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;

            ThreadPool.QueueUserWorkItem(o =>
            {
                // An exception from the walk or from a broadcast stops the remaining files and is
                // only logged.
                try
                {
                    foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        NotifyFileChanged(context, file);
                }
                catch (Exception ex)
                {
                    Log.Write("NotifyDirChanged " + path, ex);
                }
            });
        }

        public static void NotifyFileChanged(Context context, string file)
        {
            var uri = global::Android.Net.Uri.FromFile(new global::Java.IO.File(file));
            context.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, uri));
        }
    }
}
