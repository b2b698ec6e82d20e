using System;
using System.IO;
using System.Text;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// 文件及路径工具类
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 用本系统的目录分隔符拼接路径, 空的部分跳过, 各部分首尾多余的分隔符去掉;
        /// 后面的部分是绝对路径时以它为准.
        /// </summary>
        public static string FormatPath(params string[] parts)
        {
            var sb = new StringBuilder();
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                // A rooted later part restarts the result, but a part starting with "\" is
                // appended as relative. E.g. ("C:\a","D:\b") gives "D:\b", and ("C:\a","\b") gives
                // "C:\a\b".
                if (sb.Length > 0 && Path.IsPathRooted(part) && !part.StartsWith("\\"))
                {
                    sb.Clear();
                }
                if (sb.Length == 0)
                {
                    // The first part keeps leading separators (root, UNC) and loses trailing ones.
                    sb.Append(part.TrimEnd('\\', '/'));
                    if (sb.Length == 0)
                    {
                        // A first part of separators only, e.g. "/", keeps one character so the
                        // root is not lost.
                        sb.Append(part.Substring(0, 1));
                    }
                    continue;
                }
                // Only the kept root can end with a separator: ("/","x") gives "/x", not "//x".
                if (sb[sb.Length - 1] != '\\' && sb[sb.Length - 1] != '/')
                {
                    sb.Append(Path.DirectorySeparatorChar);
                }
                // Later parts are trimmed at both ends; separators inside them stay as written.
                sb.Append(part.Trim('\\', '/'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 就地规范路径, 同 FormatPath(path)
        /// </summary>
        public static void FormatPath(ref string path)
        {
            path = FormatPath(path);
        }

        /// <summary>
        /// 取路径中的文件名(两种分隔符都认); 路径为null时返回null.
        /// </summary>
        public static string GetFileName(string path)
        {
            return path == null ? null : SplitDirAndFile(path).FileName;
        }

        /// <summary>
        /// 把路径分为目录和文件名; 目录保留末尾的分隔符.
        /// </summary>
        public static DirAndFile SplitDirAndFile(string path)
        {
            // With no separator i is -1, so Dir is "" and FileName is the whole path. A null path
            // throws.
            var i = path.LastIndexOfAny(new[] { '\\', '/' });
            return new DirAndFile { Dir = path.Substring(0, i + 1), FileName = path.Substring(i + 1) };
        }

        /// <summary>
        /// 文件大小不超过限定值时返回true. 限定值为字节数, 可带K、M、G单位(如 "10M").
        /// </summary>
        public static bool CompareFileSize(string filePath, string maxSize)
        {
            // Trailing B's are dropped first, so "10MB" equals "10M". "1.5K" allows 1536 bytes.
            var s = maxSize.Trim().ToUpper().TrimEnd('B');
            long unit = 1;
            if (s.EndsWith("K")) unit = 1024;
            else if (s.EndsWith("M")) unit = 1024 * 1024;
            else if (s.EndsWith("G")) unit = 1024 * 1024 * 1024;
            if (unit > 1)
            {
                s = s.Substring(0, s.Length - 1);
            }
            return new FileInfo(filePath).Length <= (long)(Convert.ToDouble(s) * unit);
        }

        public class DirAndFile
        {
            public string Dir { get; set; }

            public string FileName { get; set; }
        }
    }
}
