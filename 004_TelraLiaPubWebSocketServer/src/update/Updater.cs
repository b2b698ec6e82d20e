/*
 * Works out which application files need replacing by comparing the server's AutoUpdate.xml with
 * the local update config, and can refresh the updater executable and its config in place. The
 * constructor fixes the server base URL once, and every download appends a relative file name to
 * it. needUpdate and updateUpdater both fetch files through DownloadFile, which stages each file
 * under an "Update" folder beneath the application base directory. For application files it then
 * moves the staged copy into the base directory. needUpdate's list is meant to be passed on to
 * updateUpdater.
 */
using TelraLia.Pub.AutoUpdate.Core;
using TelraLia.Pub.Config;
using ESBasic.Serialization;
using TelraLia.Pub.Utils.helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;

namespace TelraLia.Pub.WebSocketServer.update {

    public partial class Updater {
        /// <summary>
        /// Base URL that file names are appended to directly, so it must end with a separator for
        /// the joined URLs to be valid.
        /// </summary>
        private string serverURL;
        private static LoggerHelper logger = new LoggerHelper("WebSocketUpdater");
        /// <summary>
        /// Reads the URL by reflection from another assembly's static GetValueByKey; the local
        /// user-bundle setting is read only when that assembly cannot be found
        /// (FileNotFoundException).
        /// </summary>
        public Updater() {
            try
            {
                // new 一个 Assembly 对象，指定为 Renlera.PreInput.Core.dll
                Assembly oAssembly = Assembly.Load("Renlera.PreInput.Core");
                if (oAssembly != null)
                {
                    Type oType = oAssembly.GetType("Renlera.PreInput.Core.ConfigHelper");
                    MethodInfo oMethodInfo = oType.GetMethod("GetValueByKey");
                    if (oMethodInfo != null)
                    {
                        // 调用 oMethod 指定的这个方法
                        serverURL = (String)oMethodInfo.Invoke(null, new object[] { "UpdateUrlNew", "Appsetting" });
                    }
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                if (serverURL == null || "".Equals(serverURL))
                    serverURL = ConfigHelper.GetConfig(ConfigItem.UserBundle, "App/Update/UpdateUrlNew");
            }
        }

        /// <summary>
        /// Returns -1 when the server config cannot be fetched or parsed, 0 when both ClientVersion
        /// values match, and otherwise a count of changed, removed and added files; list holds only
        /// the paths to download, so the count can exceed the list length.
        /// </summary>
        public int needUpdate(out List<string> list) {
            List<string> distincts = new List<string>();
            UpdateConfig serverConfig;
            try {
                // Staged only, not moved into the application directory, so the server copy never
                // overwrites the local config.
                FileInfo info = this.DownloadFile("AutoUpdate.xml", false);
                if (info == null) {
                    list = new List<string>();
                    return -1;
                }
                serverConfig = (UpdateConfig)AgileConfiguration.Load(info.FullName);
            }
            catch (Exception e) {
                list = new List<string>();
                return -1;
            }

            UpdateConfig localConfig = new UpdateConfig();
            // With no local config, a default one is saved and compared, so a differing server
            // version marks every server file as new.
            if (!File.Exists(UpdateConfig.ConfigPath)) 
            {
                localConfig.Save();
            } 
            else
            {
                try
                {
                    localConfig = (UpdateConfig)AgileConfiguration.Load(UpdateConfig.ConfigPath);
                }
                catch (Exception ex) {
                    localConfig = new UpdateConfig();
                }
            }

            // Reached only if Load yields null; then every server file is listed and 1 is returned
            // regardless of how many files there are.
            if (localConfig == null) {
                foreach (FileUnit rnFile in serverConfig.FileList) {
                    distincts.Add(rnFile.FileRelativePath);
                }
                list = distincts;
                return 1;
            }
            int count = 0;
            // Example: local {a v1, b}, server {a v2, c}, different ClientVersion: a differs
            // (listed, count 1), b is gone from the server (count 2, not listed), c is new
            // (listed, count 3), so the method returns 3 with list [a, c].
            if (serverConfig.ClientVersion != localConfig.ClientVersion) 
            {
                foreach (FileUnit rnFile in localConfig.FileList)
                {
                    FileUnit n = ContainsFile(rnFile.FileRelativePath, serverConfig.FileList);
                    if (n != null)
                    {
                        if (rnFile.FileSize != n.FileSize || !rnFile.Version.Equals(n.Version)) 
                        {
                            distincts.Add(n.FileRelativePath);
                            count++;
                        }
                    }
                    else
                    {
                        // A file dropped from the server is counted but not listed, since there is
                        // nothing to download for it.
                        count++;
                    }
                }
                //考察是否又增加文件
                foreach (FileUnit rnFile in serverConfig.FileList) {
                    FileUnit existFile = ContainsFile(rnFile.FileRelativePath, localConfig.FileList);
                    if (existFile == null)
                    {
                        distincts.Add(rnFile.FileRelativePath);
                        count++;
                    }
                }
            }
            list = distincts;
            return count;
        }

        /// <summary>
        /// Any one of the four updater-related names triggers the refresh; only the executable and
        /// its config are then fetched. Returns true when none of them is listed.
        /// </summary>
        public bool updateUpdater(List<string> list) {
            bool updateResult = true;
            if (list.Contains(@"TelraLia.Pub.AutoUpdate.Updater.exe") || list.Contains(@"TelraLia.Pub.AutoUpdate.Updater.exe.config")
                || list.Contains(@"TelraLia.Pub.AutoUpdate.Core.dll") || list.Contains(@"TelraLia.Pub.AutoUpdate.Core.dll.config")) {
                try
                {
                   FileInfo fileUpdater = this.DownloadFile("TelraLia.Pub.AutoUpdate.Updater.exe", true);
                   // A null return from DownloadFile throws here and is caught below, so it also
                   // yields false.
                   updateResult = updateResult && fileUpdater.Exists;
                }
                catch (System.Exception e) {
                    updateResult = false;
                    logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "更新TelraLia.Pub.AutoUpdate.Updater.exe失败",e);
                }

                try
                {
                    // A failed config download is only logged and does not change the result.
                    DownloadFile("TelraLia.Pub.AutoUpdate.Updater.exe.config", true);
                }
                catch (Exception e)
                {
                    logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "更新TelraLia.Pub.AutoUpdate.Updater.exe.config失败", e);
                }
                
                // Reloads settings after the files have been replaced on disk.
                ConfigHelper.Reload();
            }
            return updateResult;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive string equality; returns the first match or
        /// null.
        /// </summary>
        private FileUnit ContainsFile(string fileName, IList<FileUnit> fileObjects) 
        {
            foreach (FileUnit fileObject in fileObjects) 
            {
                if (fileObject.FileRelativePath == fileName)
                {
                    return fileObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads serverURL + fileName to BaseDirectory\Update\fileName; with bAppFile true,
        /// moves it to BaseDirectory\fileName and returns that location. Returns null only when the
        /// response status is not OK.
        /// </summary>
        private FileInfo DownloadFile(string fileName,bool bAppFile)
        {
            string tmpDirStr = System.AppDomain.CurrentDomain.BaseDirectory;
            string tmpRemberPath = tmpDirStr + "Update\\" + fileName;
            FileInfo file = new FileInfo(tmpRemberPath);

            // Read-only files must be made writable first or Delete throws; the stale copy is
            // removed so the new download starts clean.
            if (file.Exists) {
                if (file.IsReadOnly)
                {
                    file.IsReadOnly = false;
                }
                file.Delete();
            }

            // fileName may contain subfolders, so the parent directory is created first.
            if (!file.Directory.Exists) {
                file.Directory.Create();
            }

            // Example: "sub\a.dll" becomes serverURL + "sub/a.dll".
            string url = serverURL + fileName.Replace(@"\", "/");
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            // HttpWebRequest throws WebException for error statuses, so the null branch only sees
            // other non-OK successes or redirects.
            if (response.StatusCode == HttpStatusCode.OK) {
                using (Stream httpStream = response.GetResponseStream())//得到输入流
                {
                    using (Stream localStream = new FileStream(tmpRemberPath, FileMode.Create))//创建本地文件写入流
                    {
                        byte[] bytes = new byte[2048];//定义了拷贝文件的大小
                        int currentLength = httpStream.Read(bytes, 0, bytes.Length);
                        while (currentLength > 0)
                        {
                            localStream.Write(bytes, 0, currentLength);
                            currentLength = httpStream.Read(bytes, 0, bytes.Length);
                        }
                        localStream.Flush();
                    }
                }
                if (bAppFile) {
                    // MoveTo fails if the target exists, which is why any existing application
                    // file is deleted first.
                    FileInfo appFile = new FileInfo(tmpDirStr + fileName);
                    if (appFile.Exists)
                    {
                        if (appFile.IsReadOnly)
                        {
                            appFile.IsReadOnly = false;
                        }
                        appFile.Delete();
                    }

                    if (!appFile.Directory.Exists)
                    {
                        appFile.Directory.Create();
                    }
                    file = new FileInfo(tmpRemberPath);
                    string appFilePath = appFile.FullName;
                    file.MoveTo(appFilePath);
                    appFile = new FileInfo(appFilePath);
                    return appFile;
                }
                else
                {
                    file = new FileInfo(tmpRemberPath);
                    return file;
                }
                
            } else {
                return null;
            }
        }
    }
}
