/*
 * Static file-system helpers for copying, deleting, moving, renaming and reading files. SaveFile
 * also writes an XElement under a base folder without letting the file name lead outside it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.VisualBasic.Devices;

namespace MITEVEX.Imp.Common.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Copies only the top-level files of srcPath and skips subfolders. File.Copy without
        /// overwrite throws if a file of that name already exists in dstPath.
        /// </summary>
        public static void XCopy(string srcPath, string dstPath)
        {
            if (!Directory.Exists(dstPath))
            {
                Directory.CreateDirectory(dstPath);
            }

            string[] files;
            string destFile;
            string fileName;
            files = Directory.GetFiles(srcPath);
            foreach (var file in files)
            {
                fileName = Path.GetFileName(file);
                destFile = Path.Combine(dstPath, fileName);
                File.Copy(file, destFile);
            }
        }

        public static void DeleteDir(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                Directory.Delete(dirPath, true);
            }
        }

        /// <summary>
        /// Both paths are made absolute, so a fileName such as ..\x.xml resolves outside basePath
        /// and is rejected. An empty savePath means the current directory. FileMode.Create replaces
        /// an existing file.
        /// </summary>
        internal static void SaveFile(string savePath, string fileName, XElement ele)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(savePath) ? "." : savePath);
            var path = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator stops a sibling folder such as C:\out2 from passing a prefix
            // test against C:\out.
            var baseWithSep = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!path.StartsWith(baseWithSep, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("{0} is outside of {1}", fileName, basePath));
            }
            using (var fs = File.Open(path, FileMode.Create, FileAccess.Write))
            {
                ele.Save(new StreamWriter(fs), SaveOptions.None);
            }
        }

        /// <summary>
        /// RenameFile takes a bare new name rather than a path, so the file stays in tempPath.
        /// </summary>
        internal static void ReName(string tempPath, string originalFileName, string newFileName)
        {
            var c = new Computer();
            c.FileSystem.RenameFile(Path.Combine(tempPath, originalFileName), newFileName);
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Removes top-level files only; subfolders and their files remain.
        /// </summary>
        public static void DeleteDirFiles(string savePath)
        {
            var files = Directory.GetFiles(savePath);
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Keeps the file name in targetPath; File.Move throws if the target already exists.
        /// </summary>
        public static void Move(string file, string targetPath)
        {
            var dest = Path.Combine(targetPath, Path.GetFileName(file));
            File.Move(file, dest);
        }

        public static string GetText(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                return sr.ReadToEnd();
            }
        }

    }
}
