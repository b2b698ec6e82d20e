// Stand-in for ESBasic (third-party, not served): a thread-safe file logger that never throws.
using System;
using System.IO;

namespace ESBasic.Loggers
{
    public class FileAgileLogger
    {
        private readonly string filePath;

        public FileAgileLogger(string filePath)
        {
            this.filePath = filePath;
        }

        public void LogWithTime(string msg)
        {
            Append(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, msg));
        }

        public void Log(Exception ee, string location, ErrorLevel level)
        {
            Append(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}", DateTime.Now, level, location, ee));
        }

        public void Log(string errorType, string msg, string location, ErrorLevel level)
        {
            Append(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2} {3}: {4}", DateTime.Now, level, errorType, location, msg));
        }

        private void Append(string line)
        {
            try
            {
                lock (this)
                {
                    var dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(filePath, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
