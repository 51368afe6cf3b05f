namespace PCMigration.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes timestamped lines to PCMigration.log under the user's local application data.
    /// Pages log from engine and worker threads, so every write takes the same lock.
    /// </summary>
    public static class LogTools
    {
        private static readonly object LogLock = new object();
        private static StreamWriter writer;
        private static bool stopped = false;

        public static void LOGGER_DEBUG(string message)
        {
            Write("DEBUG", message);
        }

        public static void LOGGER_INFO(string message)
        {
            Write("INFO", message);
        }

        public static void LOGGER_WARN(string message)
        {
            Write("WARN", message);
        }

        public static void LOGGER_ERROR(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Flushes and closes the log file; later calls write nothing.
        /// </summary>
        public static void StopLogger()
        {
            lock (LogLock)
            {
                stopped = true;
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        private static void Write(string level, string message)
        {
            lock (LogLock)
            {
                if (stopped)
                {
                    return;
                }

                if (writer == null)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PCMigration");
                    Directory.CreateDirectory(folder);
                    writer = new StreamWriter(Path.Combine(folder, "PCMigration.log"), true);
                    writer.AutoFlush = true;
                }

                writer.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message));
            }
        }
    }
}
