/*
 * Every level method builds its text and passes it to Write, which takes the same lock as Init, so
 * a line reaches the console and the file whole, and never half-opened state. Lines logged before
 * Init reach the console only.
 */
using System;
using System.Diagnostics;
using System.IO;
using Mars.Common.Wiring;

namespace Mars.Common.Logging
{
    /// <summary>
    /// Writes each line with its time and level to the console's error stream and, once Init has
    /// run, to the process's log file in AppInfo.LogsDir.
    /// </summary>
    public static class Log
    {
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Null until Init runs; once set it stays open for the life of the process.
        /// </summary>
        private static TextWriter file;

        public static void Init()
        {
            lock (syncRoot)
            {
                // A second Init returns here, before the "Log started" line, so the file is opened
                // and announced once.
                if (file != null)
                    return;
                Directory.CreateDirectory(AppInfo.LogsDir);
                var path = Path.Combine(AppInfo.LogsDir, Process.GetCurrentProcess().ProcessName + ".log");
                // Opened for appending, so earlier runs' lines stay; AutoFlush puts each line into
                // the file as soon as it is written.
                file = new StreamWriter(path, true) { AutoFlush = true };
            }
            Info("Log started");
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void DebugFormat(string format, params object[] args)
        {
            // string.Format throws FormatException when the format names an argument that args
            // lacks.
            Write("DEBUG", string.Format(format, args));
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void InfoFormat(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        private static void Write(string level, string message)
        {
            // The level is padded to five characters, so "INFO" and "WARN" line up with "DEBUG"
            // and "ERROR".
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} {2}", DateTime.Now, level, message);
            lock (syncRoot)
            {
                Console.Error.WriteLine(line);
                if (file != null)
                    file.WriteLine(line);
            }
        }
    }
}
