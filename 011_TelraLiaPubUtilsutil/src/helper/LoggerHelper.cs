using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace TelraLia.Pub.Utils.helper
{
    /// <summary>
    /// 命名日志: 写入 &lt;程序目录&gt;Log\&lt;名称&gt;\&lt;yyyyMMdd&gt;.log, 一天一个文件.
    /// 日志本身的错误不向外抛出.
    /// </summary>
    public class LoggerHelper
    {
        /// <summary>
        /// Static, so writes from every logger in the process are serialized.
        /// </summary>
        private static readonly object fileLock = new object();

        private readonly string name;

        public LoggerHelper(string name)
        {
            this.name = name;
        }

        public void WriteDebugLog(MethodBase m, string msg)
        {
            Write("DEBUG", m, msg, null);
        }

        public void WriteDebugLog(MethodBase m, string format, params object[] args)
        {
            // Formats only when args are given, so a message containing braces and no args is
            // written literally.
            Write("DEBUG", m, args == null || args.Length == 0 ? format : string.Format(format, args), null);
        }

        public void WriteInfoLog(MethodBase m, string msg)
        {
            Write("INFO", m, msg, null);
        }

        public void WriteErrLog(MethodBase m, string msg, Exception ex)
        {
            Write("ERROR", m, msg, ex);
        }

        private void Write(string level, MethodBase m, string msg, Exception ex)
        {
            try
            {
                var dir = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"), name);
                var line = new StringBuilder();
                // Layout: time [thread id] LEVEL Type.Method - message; a null method leaves the
                // names empty.
                line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}.{4} - {5}", DateTime.Now,
                    System.Threading.Thread.CurrentThread.ManagedThreadId, level,
                    m == null || m.DeclaringType == null ? "" : m.DeclaringType.FullName, m == null ? "" : m.Name, msg);
                if (ex != null)
                {
                    // The exception's full ToString goes on the following lines.
                    line.AppendLine().Append(ex);
                }
                line.AppendLine();
                lock (fileLock)
                {
                    // Created on every write, so a deleted folder comes back.
                    Directory.CreateDirectory(dir);
                    // The file name reads DateTime.Now again, so a line written around midnight
                    // may land in the next day's file.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), line.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
