/*
 * Holds the list of tracked files and a client version number, and writes them to AutoUpdate.xml
 * in the application directory through the base class's Save.
 */
using System;
using System.Collections.Generic;
using ESBasic.Serialization;

namespace TelraLia.Pub.AutoUpdate.Core
{
    public class UpdateConfig : AgileConfiguration
    {
        public static string ConfigPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + "AutoUpdate.xml";
            }
        }

        private IList<FileUnit> fileList = new List<FileUnit>();

        public IList<FileUnit> FileList
        {
            get { return fileList; }
            set { fileList = value; }
        }

        /// <summary>
        /// A single number for the whole client, separate from the per-file hash versions.
        /// </summary>
        private long clientVersion;

        public long ClientVersion
        {
            get { return clientVersion; }
            set { clientVersion = value; }
        }

        public void Save()
        {
            base.Save(ConfigPath);
        }
    }
}
