/*
 * Sends each message to logcat and appends a timestamped line to the log file through one writer
 * that is opened on first use and guarded by a lock. Every overload ends in Write(message, ex,
 * type), which defaults to Info, or to Error when an exception is given. A failed file write
 * closes the writer so the next call reopens it, and a Write after Shutdown also reopens it.
 */
using System;
using System.IO;
using System.Threading;

namespace Alnotor
{
    /// <summary>
    /// Application log: MainPath/Log/log.txt and logcat. Thread-safe.
    /// </summary>
    public static class Log
    {
        public enum LogType
        {
            FullDebug,
            DEBUG,
            Info,
            /// <summary>
            /// Aliases share a value, so info, ERROR and ERR are logged exactly as Info and Error.
            /// </summary>
            info = Info,
            SYSTEM,
            Error,
            ERROR = Error,
            ERR = Error,
            Critical
        }

        private const string Tag = "MobileSMARTS";
        private static readonly object _lock = new object();
        private static StreamWriter _writer;

        public static string FileName
        {
            get { return Path.Combine(Alnotor.Warehouse.PathConfiguration.MainPath, "Log", "log.txt"); }
        }

        public static void Write(string message)
        {
            Write(message, null, LogType.Info);
        }

        public static void Write(string message, LogType type)
        {
            Write(message, null, type);
        }

        public static void Write(string message, Exception ex)
        {
            Write(message, ex, LogType.Error);
        }

        public static void Write(Exception ex)
        {
            Write(null, ex, LogType.Error);
        }

        public static void Write(Exception ex, LogType type)
        {
            Write(null, ex, type);
        }

        public static void Write(string message, Exception ex, LogType type)
        {
            var text = message ?? "";
            if (ex != null)
                text = (text.Length > 0 ? text + ": " : "") + ex;

            LogCat(text, Tag, type);

            // Gives lines such as "2024-01-05 09:03:07.120 [Error] [12] Save: …", where the third
            // field is the managed thread id.
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}", DateTime.Now, LevelName(type),
                Thread.CurrentThread.ManagedThreadId, text);
            lock (_lock)
            {
                try
                {
                    if (_writer == null)
                    {
                        var file = FileName;
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        // Opens in append mode, so earlier runs' lines stay; AutoFlush pushes each
                        // line to the file without a Flush call.
                        _writer = new StreamWriter(file, true) { AutoFlush = true };
                    }
                    _writer.WriteLine(line);
                }
                catch (Exception)
                {
                    // the log must never break the app
                    CloseWriter();
                }
            }
        }

        public static void LogCat(string message, string tag)
        {
            LogCat(message, tag, LogType.Info);
        }

        public static void LogCat(string message, string tag, LogType type)
        {
            try
            {
                switch (type)
                {
                    // Error and Critical go to the error level, the two debug types to debug, and
                    // Info, SYSTEM and any other value to info.
                    case LogType.Error:
                    case LogType.Critical:
                        global::Android.Util.Log.Error(tag, message ?? "");
                        break;
                    case LogType.FullDebug:
                    case LogType.DEBUG:
                        global::Android.Util.Log.Debug(tag, message ?? "");
                        break;
                    default:
                        global::Android.Util.Log.Info(tag, message ?? "");
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void LogCatDiag(string message, string tag)
        {
            LogCat(message, tag, LogType.DEBUG);
        }

        public static void Shutdown()
        {
            lock (_lock)
            {
                CloseWriter();
            }
        }

        private static void CloseWriter()
        {
            try
            {
                _writer?.Dispose();
            }
            catch (Exception)
            {
            }
            // Cleared even when Dispose throws, so the next Write creates a new writer rather than
            // reusing a broken one.
            _writer = null;
        }

        private static string LevelName(LogType type)
        {
            switch (type)
            {
                case LogType.FullDebug: return "FullDebug";
                case LogType.DEBUG: return "Debug";
                case LogType.SYSTEM: return "System";
                case LogType.Error: return "Error";
                case LogType.Critical: return "Critical";
                // Covers Info and its alias, plus any value outside the enum.
                default: return "Info";
            }
        }
    }
}
