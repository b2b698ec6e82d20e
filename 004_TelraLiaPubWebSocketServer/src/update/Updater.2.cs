using ESBasic.Security;
using TelraLia.Pub.AutoUpdate.Core;
using TelraLia.Pub.FullUpdate;
using TelraLia.Pub.Config;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.WebSocketServer.util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace TelraLia.Pub.WebSocketServer.update
{
    public class Updater
    {
        private static LoggerHelper logger = new LoggerHelper("WebSocketUpdater");

        private string serverURL;

        public Updater()
        {
            try
            {   
                System.Reflection.Assembly assemblyObj = System.Reflection.Assembly.Load("Renlera.PreInput.Core");
                if (assemblyObj != null)
                {
                    System.Type configServiceType = assemblyObj.GetType("Renlera.PreInput.Core.ConfigHelper");
                    System.Reflection.MethodInfo method = configServiceType.GetMethod("GetValueByKey");
                    if (method != null)
                    {
                        serverURL = (string)method.Invoke(null, new object[] { "UpdateUrlNew", "Appsetting" });
                    }
                }
            } catch (System.IO.FileNotFoundException ex)
            {
                if (serverURL == null || string.Empty.Equals(serverURL))
                {
                    //这里ConfigHelper需要特殊处理，因为应用程序安装目录是程序框架引用插件的格式，而不是控件在插件下
                    serverURL = TelraLia.Pub.Config.ConfigHelper.GetConfig(ConfigItem.ECompClient, "App/Update/UpdateUrlNew");
                    
                }
            }
        }
        public int needUpdate(out List<string> list)
        {
            List<string> _list = new List<string>();
            UpdateConfig hostConfig;
            FileInfo hostConfigFile;
            try
            { //检查线上的AutoUpdate.xml
                hostConfigFile = DownloadFile("AutoUpdate.xml", false); ;
                if (hostConfigFile == null)
                {//如果没有下载到就表明不需要更新。
                    list = new List<string>();
                    return -1;
                }
                hostConfig = (UpdateConfig)ESBasic.Serialization.AgileConfiguration.Load(hostConfigFile.FullName);
            }
            catch (Exception exp)
            { //如果在文件下载或者序列化的时候发生错误，则放弃更新。
                list = new List<string>();
                return -1;
            }
            UpdateConfig tmpLocalConf = new UpdateConfig();
            //检查本地的AutoUpdate.xml

            if (!File.Exists(UpdateConfig.ConfigPath))
            {//如果本地AutoUpdate.xml不存在
                tmpLocalConf.Save();   //将tmpLocalConf序列化保存到本地。
            }
            else
            {
                try
                {//如果本地AutoUpdate.xml存在
                    tmpLocalConf = (UpdateConfig)ESBasic.Serialization.AgileConfiguration.Load(UpdateConfig.ConfigPath);
                }
                catch (Exception)
                { //如果在序列化本地AutoUpdate.xml发生错误，则将tmpLocalConf重新初始化。
                    tmpLocalConf = new UpdateConfig();
                }
            }
            if (tmpLocalConf == null)
            {//这种情况一般不会出现，tmpLocalConf已经得到了正确处理。
                foreach (FileUnit f in hostConfig.FileList)
                {
                    _list.Add(f.FileRelativePath);
                }
                list = _list;
                return 1;   //认为全部需要更新，正常流程不会走这里。
            }

            FileUnit removedFile;
            FileUnit newFile;
            int updateFilesNum = 0;
            if (hostConfig.ClientVersion != tmpLocalConf.ClientVersion)
            {
                //先找出本次更新中修改或者删除的文件。
                foreach (FileUnit oldFile in tmpLocalConf.FileList)
                {
                    removedFile = ContainsFile(oldFile.FileRelativePath, hostConfig.FileList);
                    if (removedFile != null)
                    {
                        if (oldFile.FileSize != removedFile.FileSize || (!oldFile.Version.Equals(removedFile.Version)))
                        {//如果发生修改，则更新客户端文件。
                            _list.Add(removedFile.FileRelativePath);
                            updateFilesNum++;
                        }
                    }
                    else
                    {//如果发生删除，则直接更新到AutoUpdate.xml文件。
                        updateFilesNum++;
                    }
                }

                //再查找本次更新中新增的文件。
                foreach (FileUnit remoteFile in hostConfig.FileList)
                {
                    newFile = ContainsFile(remoteFile.FileRelativePath, tmpLocalConf.FileList);
                    if (newFile == null)
                    {
                        _list.Add(remoteFile.FileRelativePath);
                        updateFilesNum++;
                    }
                }
            }
            list = _list;
            return updateFilesNum;
        }

        public bool updateUpdater(List<string> list)
        {
            bool updateSucc = true;
            if (list.Contains("TelraLia.Pub.AutoUpdate.Updater.exe") 
                || list.Contains("TelraLia.Pub.AutoUpdate.Updater.exe.config")
                || list.Contains("TelraLia.Pub.AutoUpdate.Core.dll")
                || list.Contains("TelraLia.Pub.AutoUpdate.Core.dll.config"))
            {//如果要更新自动更新控件
                try
                {
                    FileInfo file = DownloadFile("TelraLia.Pub.AutoUpdate.Updater.exe", true);
                    updateSucc = updateSucc && file.Exists;
                }
                catch (Exception updaterException)
                {
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "更新TelraLia.Pub.AutoUpdate.Updater.exe失败", updaterException);
                }

                try
                {
                    DownloadFile("TelraLia.Pub.AutoUpdate.Updater.exe.config", true);
                }
                catch (Exception updaterException)
                {
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "更新TelraLia.Pub.AutoUpdate.Updater.exe.config失败", updaterException);
                }
                TelraLia.Pub.Config.ConfigHelper.Reload();
            }
            return updateSucc;
        }
        private FileUnit ContainsFile(string fileName, IList<FileUnit> fileObjects)
        {
            foreach (FileUnit f in fileObjects)
            {
                if (f.FileRelativePath == fileName)
                {
                    return f;
                }
            }
            return null;
        }


        #region - 下载客户端程序包 -

        public bool isNeedUpdate(ref bool isCertUpdateFlag)
        {
            isCertUpdateFlag = false;
            string checkURL = TelraLia.Pub.Config.ConfigHelper.GetConfig(ConfigItem.ECompClient, "App/Update/InstallCheclUrl");
            if (checkURL == null || string.IsNullOrEmpty(checkURL))
            {
                checkURL = "http://app.update.example/sat/iKeyUpdateInfo.txt";
            }
            byte[] bytes = FileReader.HttpDownload(checkURL);
            if (bytes == null || bytes.Length == 0)
            {
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "没有获取到版本信息。");
                return false;
            }
            string updateInfoStr = System.Text.Encoding.UTF8.GetString(bytes).Trim();
            if (!(updateInfoStr.StartsWith("{") && updateInfoStr.EndsWith("}")))
            {
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "数据格式有误。");
                return false;
            }
            UpdateInfo updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(updateInfoStr);
            bool isNeedUpdate = false;
            string installerVer = RegUtil.GetInstallerVer();
            //安装过程中出现问题后，会导致注册表异常，没有安装器版本号。
            if (installerVer == null || string.IsNullOrEmpty(installerVer))
            {
                installerVer = "0.0.0";
                isNeedUpdate = true;
            }
            if (!isNeedUpdate)
            {
                //考虑到以后可能有接扩展字段的形式
                int pos = installerVer.IndexOf('_');
                string currInstallerVer = pos > 0 ? installerVer.Substring(0, pos) : installerVer;
                pos = updateInfo.Ver.IndexOf('_');
                string targetInstallerVer = pos > 0 ? updateInfo.Ver.Substring(0, pos) : updateInfo.Ver;
                //把格式补全，避免相除不是4位导致的比较失败。
                if (new Version(FormatVerString(currInstallerVer)) < new Version(FormatVerString(targetInstallerVer)))
                {
                    isNeedUpdate = true;
                }
                //要是当前ver大于最新的，不需要更新。
                if (!isNeedUpdate && new Version(FormatVerString(currInstallerVer)) == new Version(FormatVerString(targetInstallerVer))
                    && !installerVer.Equals(updateInfo.Ver))
                {
                    isNeedUpdate = true;
                }
            }
            if (isNeedUpdate)
            {
                string info = updateInfo.Info;
                if (info != null && !string.IsNullOrEmpty(info) && info.Equals("CertificateUpdate"))
                {
                    isCertUpdateFlag = true;
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "此版本有证书更新，需要提示必须更新。" + isCertUpdateFlag.ToString());
                }
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "控件版本为" + installerVer + ",最新版本为" + updateInfo.Ver);
            }
            else
            {
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "控件已经是最新版本不需要更新。"); ;
            }
            return isNeedUpdate;
        }

        private string FormatVerString(string verStr)
        {
            while (verStr.Split(new char[] { '.' }).Length < 4)
            {
                verStr += ".0";
            }
            return verStr;
        }
        /// <summary>
        /// Download File to Root or Temp directory.
        /// 下载更新文件到文件相应路径或者临时目录里面。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bAppFile">If true, this file should be copied directly to the client installation folder.</param>
        private FileInfo DownloadFile(string fileName, bool bAppFile)
        {
            //程序所在地址
            string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
            //下载文件存储地址
            string adress = "";
            //根目录的更新文件是直接在根目录进行更新，所以在这里要先存储一个吓在文件。
            if (bAppFile)
            {
                adress = appPath + "Update\\" + fileName;
            }
            else
            {
                adress = appPath + "Update\\" + fileName;
            }
            FileInfo file = new FileInfo(adress);
            if (file.Exists)
            {
                if (file.IsReadOnly)
                {
                    file.IsReadOnly = false;
                }
                file.Delete();
            }
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            //远程文件地址
            string fileUrl = serverURL + fileName.Replace('\\', '/');
            var request = (HttpWebRequest)WebRequest.Create(fileUrl);
            var response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                long length = response.ContentLength;
                using (Stream stream = response.GetResponseStream())
                {
                    using (Stream outStream = new FileStream(adress, FileMode.Create))
                    {
                        var buffer = new byte[2048];
                        var read = stream.Read(buffer, 0, buffer.Length);
                        while (read > 0)
                        {
                            outStream.Write(buffer, 0, read);
                            read = stream.Read(buffer, 0, buffer.Length);
                        }
                        outStream.Flush();
                    }
                }
                if (bAppFile)
                {//如果是更新控件文件，则再拷贝到临时目录下面。
                    FileInfo tempFile = new FileInfo(appPath + fileName);
                    if (tempFile.Exists)
                    {
                        if (tempFile.IsReadOnly)
                        {
                            tempFile.IsReadOnly = false;
                        }
                        tempFile.Delete();
                    }
                    if (!tempFile.Directory.Exists)
                    {
                        tempFile.Directory.Create();
                    }
                    file = new FileInfo(adress);
                    var targetPathFile = tempFile.FullName;
                    file.MoveTo(targetPathFile);

                    tempFile = new FileInfo(targetPathFile);
                    return tempFile;

                }
                file = new FileInfo(adress);
                return file;
            }
            return null;
        }
        #endregion
    }
}
