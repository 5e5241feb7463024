/*
 * Appends installer diagnostics to one UTF-8 text file whose path is resolved once, when the class
 * is first used. Every write recreates the directory and file if they are missing, then appends
 * under a process-wide lock, and every failure is swallowed so logging cannot throw into installer
 * code. StartSession writes a header block with process details, Write timestamps one entry with
 * an optional exception, and LogAsync is a synchronous wrapper over Write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace pl.elmetix.MyDeskViewerIns
{
    internal static class InstallerFileLog
    {
        private static readonly object Sync = new();
        private static readonly string _logPath = ResolveLogPath();

        public static string LogPath => _logPath;

        public static void StartSession(IEnumerable<string>? args = null)
        {
            try
            {
                EnsureLogFile();

                StringBuilder sb = new();
                sb.AppendLine();
                sb.AppendLine("============================================================");
                sb.AppendLine($"MyDeskViewer installer session started: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
                sb.AppendLine($"PID: {Environment.ProcessId}");
                sb.AppendLine($"Process: {Environment.ProcessPath ?? "<unknown>"}");
                sb.AppendLine($"BaseDirectory: {AppContext.BaseDirectory}");
                sb.AppendLine($"CurrentDirectory: {Environment.CurrentDirectory}");
                sb.AppendLine($"OS: {Environment.OSVersion}");
                sb.AppendLine($"64-bit process: {Environment.Is64BitProcess}");
                sb.AppendLine("Arguments: " + string.Join(" ", args ?? Array.Empty<string>()));
                sb.AppendLine("Log file: " + LogPath);
                sb.AppendLine("============================================================");

                WriteRaw(sb.ToString());
            }
            catch
            {
                // Logging must never block installation.
            }
        }

        /// <summary>
        /// Completes synchronously and ignores extended; an empty or whitespace prefix leaves the
        /// source bare, otherwise prefix App.xaml.cs with source OnStartup becomes
        /// App.xaml.cs/OnStartup.
        /// </summary>
        public static Task LogAsync(string prefix, string source, string message, bool extended = false)
        {
            Write(string.IsNullOrWhiteSpace(prefix) ? source : prefix + "/" + source, message);
            return Task.CompletedTask;
        }

        public static void Write(string source, string message, Exception? ex = null)
        {
            try
            {
                EnsureLogFile();

                StringBuilder sb = new();
                sb.Append($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{source}] ");
                // A null message still produces a line holding only the timestamp and source.
                sb.AppendLine(message ?? "");

                if (ex is not null)
                {
                    sb.AppendLine(ex.ToString());
                }

                WriteRaw(sb.ToString());
            }
            catch
            {
                // Ignore logger failures.
            }
        }

        public static void WriteRaw(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            try
            {
                EnsureLogFile();

                // The lock orders appends from threads in this process only; EnsureLogFile runs
                // outside it.
                lock (Sync)
                {
                    File.AppendAllText(LogPath, text, Encoding.UTF8);
                }
            }
            catch
            {
                // Ignore logger failures.
            }
        }

        public static bool OpenInNotepad()
        {
            try
            {
                EnsureLogFile();
                // The path is quoted so a directory with spaces stays one argument; returns false
                // if notepad cannot be started.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "notepad.exe",
                    Arguments = "\"" + LogPath + "\"",
                    UseShellExecute = true
                });
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void EnsureLogFile()
        {
            string? directory = Path.GetDirectoryName(LogPath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Creating an empty file here lets OpenInNotepad open a log that has no entries yet.
            if (!File.Exists(LogPath))
            {
                File.WriteAllText(LogPath, "", Encoding.UTF8);
            }
        }

        private static string ResolveLogPath()
        {
            try
            {
                // Tries the fixed C:\SYS location first; any failure there, including a denied
                // write, falls back to a temp subfolder, and if that cannot be created, to the
                // temp folder itself.
                Directory.CreateDirectory(@"C:\SYS");

                // Keep a stable, easy-to-find file name.
                string candidate = Path.Combine(@"C:\SYS", "MyDeskViewerIns-install.log");

                // OpenOrCreate does not truncate, so probing keeps earlier sessions' entries while
                // proving the file can be opened for writing.
                using (new FileStream(candidate, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                    // Probe ACL / write permission.
                }

                return candidate;
            }
            catch
            {
                try
                {
                    string fallbackDirectory = Path.Combine(Path.GetTempPath(), "elmetix.pl", "MyDeskViewerIns");
                    Directory.CreateDirectory(fallbackDirectory);
                    return Path.Combine(fallbackDirectory, "MyDeskViewerIns-install.log");
                }
                catch
                {
                    return Path.Combine(Path.GetTempPath(), "MyDeskViewerIns-install.log");
                }
            }
        }
    }
}
