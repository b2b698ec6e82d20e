using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using Microsoft.Practices.Prism.Logging;
using MITEVEX.Interface;

namespace Microsoft.SW.Common.LoggerUtility
{
    /// <summary>
    /// The client log: one file per day, log\yyyy-MM-dd.log under the client folder.
    /// </summary>
    [Export(typeof(ILogger))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Logger : ILogger
    {
        /// <summary>
        /// Static, so every Logger instance, even one with a different folder, writes one at a
        /// time.
        /// </summary>
        private static readonly object _lock = new object();

        public Logger()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log"))
        {
        }

        public Logger(string logDirectory)
        {
            LogDirectory = logDirectory;
        }

        public string LogDirectory { get; private set; }

        public void Log<T>(string message, Category category)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now, category, typeof(T).FullName, message, Environment.NewLine);
            lock (_lock)
            {
                Directory.CreateDirectory(LogDirectory);
                // The name takes the date at write time, so each line goes to the file of its own
                // day and a new day starts a new file.
                File.AppendAllText(Path.Combine(LogDirectory, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), line, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Deletes the log files last written more than the given days ago.
        /// </summary>
        public void LogClear(int days)
        {
            lock (_lock)
            {
                if (!Directory.Exists(LogDirectory))
                {
                    return;
                }
                // With days 0 or below the limit is now or later, so every log file, today's
                // included, is deleted.
                DateTime limit = DateTime.Now.AddDays(-days);
                foreach (string file in Directory.GetFiles(LogDirectory, "*.log"))
                {
                    if (File.GetLastWriteTime(file) < limit)
                    {
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
