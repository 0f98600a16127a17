/*
 * Process-wide logger reached through getInstance. Each line gets a timestamp with milliseconds
 * and the level name, and Common.LogEnabled decides at each call whether the line also goes to the
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DeviceUpdater
{
    /// <summary>
    /// Writes every line to Trace; while Common.LogEnabled is set it also appends the line to
    /// DeviceUpdater.log beside the executable.
    /// </summary>
    class Logger
    {
        public enum LOG_LEVEL
        {
            DEBUG = 0,
            INFO = 1,
            ERROR = 2
        };

        private const string LOG_FILE = "DeviceUpdater.log";
        private static Logger instance = null;
        /// <summary>
        /// Guards both the creation of the instance and each append to the file, so lines from
        /// different threads do not interleave in the file.
        /// </summary>
        private static readonly object padlock = new object();

        private Logger()
        {
        }

        public static Logger getInstance()
        {
            lock (padlock)
            {
                if (instance == null)
                {
                    instance = new Logger();
                }
                return instance;
            }
        }

        public void writeLog(string message)
        {
            writeLog(message, LOG_LEVEL.INFO);
        }

        public void writeLog(string message, LOG_LEVEL level)
        {
            // The level is formatted by name, as DEBUG, INFO or ERROR.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            Trace.WriteLine(line);

            if (Common.LogEnabled)
            {
                lock (padlock)
                {
                    // The path is built from the application's base directory, not the working
                    // directory; AppendAllText creates the file when it is missing.
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LOG_FILE), line + Environment.NewLine);
                }
            }
        }
    }
}
