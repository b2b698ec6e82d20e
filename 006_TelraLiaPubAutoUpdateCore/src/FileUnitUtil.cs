/*
 * Computes a file's version as the Base64 text of the MD5 hash of its bytes, by default under the
 * application directory plus the configured Directory setting and IkeyUpdate.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;

namespace TelraLia.Pub.AutoUpdate.Core
{
   public class FileUnitUtil
    {
        private readonly static MD5 md5 = new MD5CryptoServiceProvider();

        public readonly static string appPath = AppDomain.CurrentDomain.BaseDirectory
            + ConfigurationManager.AppSettings["Directory"] //不能写“/”
            + "IkeyUpdate\\"; //不能写“/”

        public static string getFileVersion(string fileRelativePath)
        {
            return getFileVersion(appPath, fileRelativePath);
        }

        public static string getFileVersion(string basePath, string fileRelativePath)
        {
            // The base path is joined without a separator, so it must end with one.
            using (FileStream fs = new FileStream(basePath+fileRelativePath, FileMode.Open, FileAccess.Read))
            {
                md5.Initialize();
                byte[] b = md5.ComputeHash(fs); 
                // MD5 gives 16 bytes, so the version is always 24 characters.
                string versionString = Convert.ToBase64String(b);
                return versionString;
            }
        }
    }
}
