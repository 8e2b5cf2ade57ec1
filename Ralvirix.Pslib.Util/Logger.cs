using System;
using System.Diagnostics;
using System.IO;

namespace Ralvirix.Pslib.Util
{
    /// <summary>
    /// Static file logger shared by the program, the service and every part.
    /// A message is written only when its level lies between the minimum and the maximum level.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Log output level, from the lowest to the highest
        /// </summary>
        public enum LogLevel
        {
            DEBUG,
            INFORMATION,
            WARNING,
            ERROR,
            FATAL
        }

        private static readonly object _lockObject = new object();
        private static string _logFileName;
        /// <summary>
        /// With these defaults DEBUG messages are dropped until SetLogLevel lowers the minimum.
        /// </summary>
        private static LogLevel _minLevel = LogLevel.INFORMATION;
        private static LogLevel _maxLevel = LogLevel.FATAL;

        /// <summary>
        /// Set the folder of the log file. The file is named after the process; with no folder no file is written.
        /// </summary>
        /// <param name="folder">Output folder of the log file</param>
        public static void SetLogfileName(string folder)
        {
            // A null or empty folder turns logging off. Write then returns before formatting
            // anything.
            if (string.IsNullOrEmpty(folder))
            {
                _logFileName = null;
                return;
            }
            Directory.CreateDirectory(folder);
            // The file is named after the process, so each executable that shares this logger
            // writes its own file.
            _logFileName = Path.Combine(folder, Process.GetCurrentProcess().ProcessName + ".log");
        }

        /// <summary>
        /// Set the log output level
        /// </summary>
        /// <param name="min">Min level</param>
        /// <param name="max">Max level</param>
        public static void SetLogLevel(LogLevel min, LogLevel max)
        {
            // No check is made here. If min is above max, no level passes and nothing is logged.
            _minLevel = min;
            _maxLevel = max;
        }

        public static void Debug(string message)
        {
            Write(LogLevel.DEBUG, message);
        }

        public static void Info(string message)
        {
            Write(LogLevel.INFORMATION, message);
        }

        public static void Error(string message)
        {
            Write(LogLevel.ERROR, message);
        }

        /// <summary>
        /// These aliases go through the same level filter as Debug, Info and Error.
        /// </summary>
        public static void DebugLogger(string message)
        {
            Debug(message);
        }

        public static void InfoLogger(string message)
        {
            Info(message);
        }

        public static void ErrorLogger(string message)
        {
            Error(message);
        }

        private static void Write(LogLevel level, string message)
        {
            // Levels compare by their enum order, DEBUG lowest and FATAL highest, and both bounds
            // are inclusive.
            if (_logFileName == null || level < _minLevel || level > _maxLevel)
            {
                return;
            }

            // The line is built outside the lock so the lock covers only the file append.
            string line = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}",
                DateTime.Now, level, System.Threading.Thread.CurrentThread.ManagedThreadId, message, Environment.NewLine);
            // The lock serializes appends from threads of this process so that lines do not
            // interleave.
            lock (_lockObject)
            {
                try
                {
                    File.AppendAllText(_logFileName, line);
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }
    }
}
