/*
 * Stores and reads text files below one data folder, chosen by GetDataFolder from the ClickOnce
 * data directory or the application base directory. SaveAppDataToFile and ReadAppDataFile both
 * take a path relative to that folder with '/' as separator and resolve the folder again on every
 * call. Saving overwrites the file and reports failure as false; reading reports a missing file or
 * any failure as an empty string.
 */
using System;
using System.IO;
using System.Deployment.Application;
using System.Diagnostics;


namespace Microsoft.SW.Common.Storage
{
    /// <summary>
    /// ClickOnce部署下数据目录管理
    /// </summary>
    public class ClickOnceApplicationDataHelper
    {
        public static string GetDataFolder()
        {
            string dataFolder = string.Empty;
            // The ClickOnce data directory exists only in a network deployment; otherwise "data"
            // under the application base directory is used.
            // Through AppInstallHelper, so this method also runs under Mono, which has no ClickOnce.
            if (ClickOnce.AppInstallHelper.IsClickOnceAppRun)
            { //网络部署在客户端，该方法才可行
                dataFolder = ClickOnce.AppInstallHelper.DataDirectory;
            }
            else
            {//本机
                dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            }
            return dataFolder;
        }


        /// <summary>
        /// 保存数据到应用程序子目录
        /// </summary>
        /// <param name="data">要保存的数据</param>
        /// <param name="file">子目录数据文件</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool SaveAppDataToFile(string data, string file)
        {
            string dataFolder = GetDataFolder();
            // Every part but the last is a directory: 'cfg/user/a.xml' creates cfg and cfg/user
            // under the data folder as needed, then writes a.xml inside cfg/user. With no '/', no
            // directory is created, so the data folder must already exist or the open fails.
            string[] array = file.Split('/');
            if (array != null && array.Length > 0)
            {
                // Directory creation runs before the try block, so its exceptions reach the caller
                // instead of becoming false.
                for (int i = 0; i < array.Length - 1; i++)
                {
                    dataFolder = Path.Combine(dataFolder, array[i]);
                    if (!Directory.Exists(dataFolder))
                    {
                        Directory.CreateDirectory(dataFolder);
                    }
                }
                file = Path.Combine(dataFolder, array[array.Length - 1]);

                Microsoft.SW.Common.LoggerUtility.LogHelper.Log<ClickOnceApplicationDataHelper>("写入：" + file, Microsoft.SW.Common.LoggerUtility.LogCategory.Debug);
            }



            // FileMode.Create truncates an existing file, so earlier content is replaced, not
            // appended to.
            try
            {
                //复制数据到DataDirectory
                using (FileStream fs = File.Open(file, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(data);
                        sw.Close();
                    }
                    fs.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.SW.Common.LoggerUtility.LogHelper.Log<ClickOnceApplicationDataHelper>(ex.ToString(), Microsoft.SW.Common.LoggerUtility.LogCategory.Exception);
                return false;
            }
        }

        /// <summary>
        /// 读取在DataDirectoty下数据文件，内容为字符串
        /// </summary>
        /// <param name="file">DataDirectoty下子目录数据</param>
        /// <returns>返回字符换，读取失败，返回string.Empty</returns>
        public static string ReadAppDataFile(string file)
        {
            string dataFolder = GetDataFolder();
            string strData = string.Empty;
            try
            {
                // The '/' separators become backslashes and the path is joined to the folder with
                // a backslash, e.g. 'cfg/a.xml' becomes '<data folder>\cfg\a.xml'.
                file = file.Replace("/", "\\");
                file = string.Format("{0}\\{1}", dataFolder, file);
                Microsoft.SW.Common.LoggerUtility.LogHelper.Log<ClickOnceApplicationDataHelper>("读取：" + file, Microsoft.SW.Common.LoggerUtility.LogCategory.Debug);
                // Checked first, so OpenOrCreate below only opens an existing file, and a missing
                // file yields string.Empty without being created.
                if (File.Exists(file))
                {
                    using (FileStream readFile = File.Open(file, FileMode.OpenOrCreate))
                    {
                        using (StreamReader sr = new StreamReader(readFile))
                        {
                            strData = sr.ReadToEnd();
                            sr.Close();
                        }
                        readFile.Close();
                    }
                }
                return strData;
            }
            catch
            {
            }
            return string.Empty;

        }
    }
}
