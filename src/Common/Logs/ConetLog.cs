namespace ConetCommon.Logs
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes log lines to the console, and ErrorAndFileOutput lines also to ConetLog.txt in the
    /// temp folder.
    /// </summary>
    public static class ConetLog
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// Writes one log line; null is written as an empty line.
        /// </summary>
        public static void Print(LogLevels level, LogTypes type, object message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] [{type}] {message}";
            Console.WriteLine(line);
            if (level == LogLevels.ErrorAndFileOutput)
            {
                lock (FileLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "ConetLog.txt"), line + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Logs the message as an error when the condition is false.
        /// </summary>
        public static void Assert(bool condition, LogTypes type, string message)
        {
            if (!condition)
            {
                Print(LogLevels.Error, type, "Assert: " + message);
            }
        }
    }
}
