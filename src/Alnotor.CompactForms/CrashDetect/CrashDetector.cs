/*
 * Detects an unclean end of the previous run with a marker file in the main path.
 * MainActivity.OnResume writes the file through OnApplicationRunning, OnApplicationClosing deletes
 * it, and IsCrashedPreviously only checks that it exists. Every file operation swallows its
 * exceptions, so a storage failure reads as no crash. When a crash is found, SendCrashLogs asks
 * the user; on Yes it hands the Log folder files plus logcat.log to a share intent. The completion
 * event fires for either answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alnotor.Warehouse;
using Android.App;
using Android.Content;
using Android.OS;

namespace Alnotor.CompactForms.CrashDetect
{
    /// <summary>A marker file exists while the app runs; found at start-up it means the last run ended without OnApplicationClosing.</summary>
    public static class CrashDetector
    {
        /// <summary>
        /// Raised after the crash question is answered, Yes or No; the sender is the bundle that
        /// was passed to SendCrashLogs.
        /// </summary>
        public static event EventHandler CrashLogsSendingCompleteOrCanceled;

        private static string MarkerPath => Path.Combine(PathConfiguration.MainPath, "running.marker");

        public static bool IsCrashedPreviously(Context context)
        {
            bool crashed = false;
            try
            {
                crashed = File.Exists(MarkerPath);
            }
            catch (Exception)
            {
            }
            return crashed;
        }

        internal static void OnApplicationRunning(Context context)
        {
            try
            {
                Directory.CreateDirectory(PathConfiguration.MainPath);
                // The content is the round-trip time of the write, but only the file's existence
                // is ever read back.
                File.WriteAllText(MarkerPath, DateTime.Now.ToString("o"));
            }
            catch (Exception)
            {
            }
        }

        public static void OnApplicationClosing(Activity activity)
        {
            try
            {
                if (File.Exists(MarkerPath))
                    File.Delete(MarkerPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Offers to send the log files of the crashed run, then raises CrashLogsSendingCompleteOrCanceled (sender = bundle).</summary>
        public static void SendCrashLogs(Activity activity, Bundle bundle)
        {
            MessageBox.Show(activity,
                LR.Get("The app was closed unexpectedly last time. Send the log files to the support?"),
                LR.Get("Crash detected"), MessageBoxButtons.YesNo,
                (bool send) =>
                {
                    if (send)
                        SendLogs(activity);
                    // Runs after SendLogs returns, so it does not wait for the share target to
                    // finish.
                    CrashLogsSendingCompleteOrCanceled?.Invoke(bundle, EventArgs.Empty);
                });
        }

        private static void SendLogs(Activity activity)
        {
            try
            {
                // the device log (logcat) goes with the log files
                (activity as MainActivity)?.DumpLogcat();
                string logDir = Path.Combine(PathConfiguration.MainPath, "Log");
                string[] files = Directory.Exists(logDir) ? Directory.GetFiles(logDir) : new string[0];
                string logcat = Path.Combine(PathConfiguration.MainPath, "logcat.log");
                var intent = new Intent(Intent.ActionSendMultiple);
                intent.Type = "text/plain";
                intent.PutExtra(Intent.ExtraSubject, "Crash logs");
                // The text also lists the paths, one per line.
                intent.PutExtra(Intent.ExtraText, string.Join("\n", files) + "\n" + logcat);
                var streams = new List<IParcelable>();
                foreach (string file in files.Append(logcat))
                    streams.Add(AndroidX.Core.Content.FileProvider.GetUriForFile(activity, "com.alnotor.android.MobileSMARTS.v3.provider", new Java.IO.File(file)));
                intent.PutParcelableArrayListExtra(Intent.ExtraStream, streams);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                activity.StartActivity(intent);
            }
            catch (Exception e)
            {
                // Any failure is logged, and the completion event still fires afterwards.
                Log.Write("SendCrashLogs", e, Log.LogType.Error);
            }
        }
    }
}
