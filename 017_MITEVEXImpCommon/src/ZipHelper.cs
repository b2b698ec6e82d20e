/*
 * Extracts a zip archive into a fresh target folder after checking that no entry path resolves
 * outside that folder.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using MITEVEX.Imp.Common.Helper;

namespace MITEVEX.Imp.Common
{
    public class ZipHelper
    {
        public static void Extract(string zipFilePath, string targetPath)
        {
            // The target is removed first, so its earlier contents are gone even if the archive
            // then fails the check.
            FileHelper.DeleteDir(targetPath);
            var readOptions = new ReadOptions();
            // Entry names are decoded with the system default code page.
            readOptions.Encoding = Encoding.Default;
            using (ZipFile zipfile = ZipFile.Read(zipFilePath, readOptions))
            {
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(targetPath) ? "." : targetPath);
                var baseWithSep = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Every entry is checked before ExtractAll runs, so one escaping name stops the
                // whole extraction before anything is written. An entry that resolves to the
                // folder itself is allowed.
                foreach (ZipEntry entry in zipfile.Entries)
                {
                    var entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                    if (!entryPath.StartsWith(baseWithSep, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(entryPath, basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException(string.Format("{0} is outside of {1}", entry.FileName, basePath));
                    }
                }
                zipfile.ExtractAll(targetPath);
            }
        }
    }
}
