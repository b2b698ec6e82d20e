/*
 * Describes one file tracked for updates: its relative path, size, last update time, and a version
 * string hashed from its content by FileUnitUtil. Equals, GetHashCode and CompareTo all use the
 * relative path alone, so entries for the same path match even when their versions differ.
 */
using System;

namespace TelraLia.Pub.AutoUpdate.Core
{
    public class FileUnit : IComparable<FileUnit>
    {
        public FileUnit()
        {
        }

        /// <summary>
        /// Reads the whole file under FileUnitUtil.appPath to hash it, so the file must already
        /// exist there or opening the FileStream throws.
        /// </summary>
        public FileUnit(string file, int size, DateTime updateTime)
        {
            this.fileRelativePath = file;
            this.version = FileUnitUtil.getFileVersion(file);
            this.fileSize = size;
            this.lastUpdateTime = updateTime;
        }

        private string fileRelativePath;

        public string FileRelativePath
        {
            get { return fileRelativePath; }
            set { fileRelativePath = value; }
        }
   
        
        private int fileSize;

        public int FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        /// <summary>
        /// Keeps the time of construction when the parameterless constructor is used.
        /// </summary>
        private DateTime lastUpdateTime = DateTime.Now;

        public DateTime LastUpdateTime
        {
            get { return lastUpdateTime; }
            set { lastUpdateTime = value; }
        }

        private string version;

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Rehashes the file's current content and overwrites Version, so a changed file gets a new
        /// value.
        /// </summary>
        public string reComputeVersion()
        {
            this.version = FileUnitUtil.getFileVersion(this.FileRelativePath);
            return version;
        }

        public override bool Equals(object obj)
        {
            FileUnit fu = obj as FileUnit;
            if (fu == null)
            {
                return false;
            }
            else
            {
                return this.fileRelativePath == fu.fileRelativePath;
            }
        }

        #region IComparable<FileUnit> 成员

        public int CompareTo(FileUnit other)
        {
            return this.fileRelativePath.CompareTo(other.fileRelativePath);
        }

        #endregion

        public override int GetHashCode()
        {
            return this.fileRelativePath.GetHashCode();
        }
    }
}
