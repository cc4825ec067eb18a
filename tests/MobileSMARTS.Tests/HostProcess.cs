/*
 * Runs one example host for a test: a folder tree under the temp path, a dotnet child process
 * started on it, and its standard output (screen text) and standard error (log) gathered line by
 * line by event handlers on other threads. The public constructor only makes the folders, so a
 * test can seed files before Start launches a process on that root; Run does both in one step.
 * Send records how much output already exists, so WaitFor checks only later lines, while
 * WaitForLog always searches the whole log. The assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileSMARTS.Tests
{
    // Runs the example host (the README's start command) as a user would: options in, console commands and screen text.
    public sealed class HostProcess : IDisposable
    {
        /// <summary>
        /// Null for hosts made with the public constructor, which start no process; Dispose checks
        /// for that.
        /// </summary>
        readonly Process _process;
        readonly List<string> _lines = new List<string>();
        readonly List<string> _log = new List<string>();
        /// <summary>
        /// Count of output lines that existed when the last command was sent; WaitFor looks only at
        /// lines from this index on, and 0 means the whole output.
        /// </summary>
        int _mark;

        public string Root { get; }
        public string Storage => Path.Combine(Root, "storage");
        public string Data => Path.Combine(Root, "data");
        public string MainPath => Path.Combine(Storage, "Alnotor");

        public HostProcess(string root = null)
        {
            // A null root gives a new folder named from a fresh GUID, so every test gets its own
            // storage and data.
            Root = root ?? Path.Combine(Path.GetTempPath(), "ms-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Storage);
            Directory.CreateDirectory(Data);
        }

        HostProcess(string root, string[] args) : this(root)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
            // Storage and data folders always come first, ahead of the test's own options.
            foreach (string a in new[] { "--storage", Storage, "--data", Data }.Concat(args))
                info.ArgumentList.Add(a);
            _process = Process.Start(info);
            // Null Data marks the end of a stream; lines are appended under lock because readers
            // on the test thread take snapshots at the same time.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        // Starts the host on this folder (a new process on the same storage and data, as after a restart).
        public HostProcess Start(params string[] args) => new HostProcess(Root, args);

        public static HostProcess Run(params string[] args) => new HostProcess(null, args);

        public string Output { get { lock (_lines) return string.Join("\n", _lines); } }
        public string Log { get { lock (_log) return string.Join("\n", _log); } }

        public void Send(string command)
        {
            lock (_lines) _mark = _lines.Count;
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
        }

        // Waits until the output printed since the last command contains the text.
        public void WaitFor(string text, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                lock (_lines)
                    if (_lines.Skip(_mark).Any(l => l.Contains(text)))
                        return;
                if (_process.HasExited)
                    break;
                Thread.Sleep(50);
            }
            Assert.Fail($"'{text}' not shown.\n--- output ---\n{Output}\n--- log ---\n{Log}");
        }

        /// <summary>
        /// Unlike WaitFor, this ignores the mark, so a line logged before the last command also
        /// satisfies it.
        /// </summary>
        public void WaitForLog(string text, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end && !Log.Contains(text))
                Thread.Sleep(50);
            Assert.True(Log.Contains(text), $"'{text}' not in the log.\n--- log ---\n{Log}");
        }

        // Waits for the exit, then for the last output and log lines.
        public bool WaitForExit(int seconds = 30)
        {
            // The timeout is given in seconds and converted to milliseconds; false means the
            // process is still running.
            if (!_process.WaitForExit(seconds * 1000))
                return false;
            _process.WaitForExit();
            return true;
        }

        public int ExitCode => _process.ExitCode;

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                // Kills the whole process tree; the exception is swallowed in case the process
                // ends between the HasExited check and the kill.
                try { _process.Kill(true); } catch (InvalidOperationException) { }
                _process.WaitForExit();
            }
        }
    }
}
