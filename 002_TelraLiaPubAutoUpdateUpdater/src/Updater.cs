using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using TelraLia.Pub.AutoUpdate;
using TelraLia.Pub.AutoUpdate.Core;
using ESBasic;
using ESBasic.Loggers;

namespace TelraLia.Pub.AutoUpdate.Updater
{
    /// <summary>
    /// 更新类
    /// </summary>
    public class Updater
    {
        private ESBasic.Loggers.FileAgileLogger logger = new FileAgileLogger(AppDomain.CurrentDomain.BaseDirectory + "Log\\UpdateLog0.txt");//将记录放在AutoUpdate.Updater.exe上

        /// <summary>
        /// 待更新的文件数量
        /// </summary>
        public event CbGeneric<int> ToBeUpdatedFilesCount;

        /// <summary>
        /// 更新开始
        /// </summary>
        public event CbGeneric UpdateStarted;

        /// <summary>
        /// 当前将要更新的文件
        /// </summary>
        public event CbGeneric<int, string, ulong> FileToBeUpdated;

        /// <summary>
        /// 携带着：<待更新文件总数,已处理文件数>
        /// </summary>
        public event CbGeneric<ulong, ulong> CurrentFileUpdatingProgress;

        /// <summary>
        /// 更新中断
        /// </summary>
        public event CbGeneric<string> UpdateDisruptted;

        /// <summary>
        /// 更新完成
        /// </summary>
        public event CbGeneric UpdateCompleted;

        /// <summary>
        /// 不能连接到更新服务器
        /// </summary>
        public event CbGeneric ConnectionInterrupted;

        public event CbGeneric<string> ErrInfo;

        private UpdateConfig updateConfig = new UpdateConfig();

        private string serverURL;

        public Updater(string serverURL)
        {
            // ErrInfo always has this logging handler attached. That keeps the unguarded ErrInfo
            // calls in GetUpdateInfo from failing on an empty event.
            this.UpdateStarted += new CbGeneric(Updater_UpdateStarted);
            this.UpdateCompleted += new CbGeneric(Updater_UpdateCompleted);
            this.ErrInfo += new CbGeneric<string>(Updater_UpdateDisruptted);

            this.serverURL = serverURL;
        }

        void Updater_UpdateCompleted()
        {
            logger.LogWithTime("Update completed！");
        }

        void Updater_UpdateDisruptted(string fileTransDisrupttedType)
        {
            logger.LogWithTime(string.Format("Update Failed！Cause：{0}。", fileTransDisrupttedType));
        }

        void Updater_UpdateStarted()
        {
            logger.LogWithTime(string.Format("Update starting. There is {0} files to be updated ......", this.fileCount));
        }


        private int fileCount;

        private int haveUpgradeCount;

        /// <summary>
        /// 开始更新
        /// </summary>
        public void Start()
        {
            // With no local config file, the defaults are written to disk. Otherwise the saved one
            // is loaded.
            if (!File.Exists(UpdateConfig.ConfigPath))
            {
                this.updateConfig.Save();
            }
            else
            {
                this.updateConfig = (UpdateConfig)ESBasic.Serialization.AgileConfiguration.Load(UpdateConfig.ConfigPath);
            }

            CbGeneric fundUpTask = new CbGeneric(this.UdpateThread);
            // BeginInvoke runs the update on a thread-pool thread, so Start returns at once. Every
            // event is raised from that thread.
            fundUpTask.BeginInvoke(null, null);

        }


        private void UdpateThread()
        {
            try
            {
                //获取需要更新的文件
                long ver = this.GetUpdateInfo(out this.downLoadFileRelativeList, out this.removedFileList);
                // A negative value means the failure was already reported through ErrInfo.
                if (ver < 0) return;
                this.fileCount = this.downLoadFileRelativeList.Count;
                //通知UI层需要更新的文件总数
                if (this.ToBeUpdatedFilesCount != null)
                {
                    this.ToBeUpdatedFilesCount(this.fileCount + removedFileList.Count);
                }

                if (this.fileCount == 0
                    && removedFileList.Count == 0)
                {
                    return;
                }
                // CurrentFileUpdatingProgress, FileToBeUpdated and ConnectionInterrupted are
                // raised without a null check, so handlers must be attached before Start. The
                // progress total counts downloads only, while ToBeUpdatedFilesCount also counts
                // removals.
                this.CurrentFileUpdatingProgress(Convert.ToUInt64(this.fileCount), 0);
                if (this.UpdateStarted != null)
                {
                    this.UpdateStarted();
                }

                int failedCount = 0;
                if (this.fileCount > 0)
                {
                    foreach (var item in this.downLoadFileRelativeList)
                    {

                        // The post-increment passes a zero-based index to FileToBeUpdated, then
                        // reports the count. For the first file that is index 0 and progress 1 of
                        // fileCount.
                        this.FileToBeUpdated(this.haveUpgradeCount++, item.FileRelativePath, Convert.ToUInt64(item.FileSize));
                        //安装更新组件时，跳过更新
                        if ("TelraLia.Pub.AutoUpdate.Core.dll".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         || "TelraLia.Pub.AutoUpdate.Core.pdb".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         || "TelraLia.Pub.AutoUpdate.Core.dll.config".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         || "TelraLia.Pub.AutoUpdate.Updater.exe".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         || "TelraLia.Pub.AutoUpdate.Updater.pdb".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         || "TelraLia.Pub.AutoUpdate.Updater.exe.config".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         || "ESBasic.dll".Equals(item.FileRelativePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.CurrentFileUpdatingProgress(Convert.ToUInt64(this.fileCount), Convert.ToUInt64(this.haveUpgradeCount));
                        }
                        else if (item.Version != null
                            && File.Exists(AppDomain.CurrentDomain.BaseDirectory + item.FileRelativePath)
                            && item.Version.Equals(FileUnitUtil.getFileVersion(AppDomain.CurrentDomain.BaseDirectory, item.FileRelativePath)))
                        {
                            this.CurrentFileUpdatingProgress(Convert.ToUInt64(this.fileCount), Convert.ToUInt64(this.haveUpgradeCount));
                        }
                        else
                        {
                            FileInfo fileInfo = this.DownloadFile(item.FileRelativePath, true);

                            // A failed file leaves its config entry untouched, so the next run
                            // compares it again.
                            if (fileInfo == null)
                            {
                                failedCount++;
                                this.CurrentFileUpdatingProgress(Convert.ToUInt64(this.fileCount), Convert.ToUInt64(this.haveUpgradeCount));
                            }
                            else
                            {
                                // Any entry equal to item is removed before the new one is added,
                                // so the list holds one entry for it. The config is saved after
                                // each file, so files already installed stay recorded if a later
                                // step throws.
                                this.updateConfig.FileList.Remove(item);
                                this.updateConfig.FileList.Add(item);
                                this.updateConfig.Save();

                                this.CurrentFileUpdatingProgress(Convert.ToUInt64(this.fileCount), Convert.ToUInt64(this.haveUpgradeCount));
                            }
                        }
                    }
                }

                if (removedFileList.Count > 0)
                {
                    foreach (FileUnit fileUnit in removedFileList)
                    {
                        if (!"TelraLia.Pub.AutoUpdate.Core.dll".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                            && !"TelraLia.Pub.AutoUpdate.Core.pdb".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                            && !"TelraLia.Pub.AutoUpdate.Core.dll.config".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                            && !"TelraLia.Pub.AutoUpdate.Updater.exe".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         && !"TelraLia.Pub.AutoUpdate.Updater.pdb".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         && !"TelraLia.Pub.AutoUpdate.Updater.exe.config".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase)
                         && !"ESBasic.dll".Equals(fileUnit.FileRelativePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            FileInfo fileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + fileUnit.FileRelativePath);
                            // A file is deleted only when it exists and resolves inside the
                            // current working directory. Its config entry is dropped either way.
                            if (fileInfo.Exists && IsInsideFolder(Directory.GetCurrentDirectory(), fileInfo.FullName))
                            {
                                // FileInfo.Delete throws on a read-only file, so the flag is
                                // cleared first.
                                if (fileInfo.IsReadOnly)
                                {
                                    fileInfo.IsReadOnly = false;
                                }
                                fileInfo.Delete();
                            }
                            this.updateConfig.FileList.Remove(fileUnit);
                            this.updateConfig.Save();
                        }
                    }
                }

                if (this.fileCount > 0 || removedFileList.Count > 0)
                {
                    // Keeping the old ClientVersion after a failure makes the version comparison
                    // in GetUpdateInfo differ next time, so the file lists are rebuilt.
                    if (failedCount == 0)
                    {//有文件下载失败时不记录新版本, 下次更新重试
                        this.updateConfig.ClientVersion = ver;
                    }
                    this.updateConfig.Save();
                    // "Update" is resolved against the current directory and removed recursively.
                    // This only happens when something was downloaded or removed.
                    DirectoryInfo directoryInfo = new DirectoryInfo("Update");
                    directoryInfo.Delete(true);
                }

                //通知转圈圈窗体关闭
                if (this.UpdateCompleted != null)
                {
                    this.UpdateCompleted();
                }
            }
            catch (Exception exp)
            {
                // Any exception in the run ends with ConnectionInterrupted followed by
                // UpdateDisruptted("1").
                this.logger.Log(exp, "AutoUpdate.Updater.Updater.UdpateThread", ErrorLevel.High);
                //通知转圈圈窗体关闭
                this.ConnectionInterrupted();
                if (this.UpdateDisruptted != null)
                {
                    this.UpdateDisruptted("1");
                }
            }
        }


     
        /// <summary>
        /// 从服务器获取更新信息。downLoadFileNameList 用于记录本次更新要下载的文件；removeFileNameList 用于记录本次更新要删除的文件。 返回值：服务器最新版本
        /// </summary>
        /// <returns></returns>
        private long GetUpdateInfo(out IList<FileUnit> downLoadFileNameList, out IList<FileUnit> removeFileNameList)
        {
            downLoadFileNameList = new List<FileUnit>();
            removeFileNameList = new List<FileUnit>();
            UpdateConfig serverConfig;
            try
            {
                // The false flag keeps the server list in the staging folder instead of moving it
                // over the application directory.
                FileInfo fileInfo = this.DownloadFile(@"AutoUpdate.xml", false);
                if (fileInfo == null)
                {
                    ErrInfo("读取AutoUpdate.xml出错!");
                    return -1;
                }

                try
                {
                    serverConfig = (UpdateConfig)ESBasic.Serialization.AgileConfiguration.Load(fileInfo.FullName);
                }
                catch (Exception exp)
                {
                    ErrInfo("解析AutoUpdate.xml出错!"+exp.Message);
                    return -1;
                }
            }
            catch (Exception exp)
            {
                this.logger.Log(exp, "AutoUpdate.Updater.Updater.GetUpdateInfo", ErrorLevel.High);
                ErrInfo("内部错误!" + exp.Message);
                return -1;
            }

            // The local list is reloaded from AutoUpdate.xml in the current directory, replacing
            // what Start loaded. The server copy was staged under Update\, so it does not
            // overwrite this file.
            updateConfig = (UpdateConfig)ESBasic.Serialization.AgileConfiguration.Load("AutoUpdate.xml");

            // When the versions match, both lists stay empty and UdpateThread returns at the empty
            // check. In that case neither UpdateStarted nor UpdateCompleted is raised.
            if (serverConfig.ClientVersion != updateConfig.ClientVersion)
            {
                foreach (FileUnit fileUnit in updateConfig.FileList)
                {
                    FileUnit serverFileUnit = this.ContainsFile(fileUnit.FileRelativePath, serverConfig.FileList);
                    if (serverFileUnit != null)
                    {
                        // The download list gets the server entry, so the server's size and
                        // version are the ones saved later. Local entries must carry a non-null
                        // Version here.
                        if (fileUnit.FileSize != serverFileUnit.FileSize
                            || !fileUnit.Version.Equals(serverFileUnit.Version))
                        {
                            downLoadFileNameList.Add(serverFileUnit);
                        }
                    }
                    else
                    {
                        // A file listed locally but absent on the server is queued for deletion.
                        removeFileNameList.Add(fileUnit);
                    }

                }
                foreach (FileUnit item in serverConfig.FileList)
                {
                    FileUnit clientFileUnit = ContainsFile(item.FileRelativePath, updateConfig.FileList);
                    if (clientFileUnit == null)
                    {
                        downLoadFileNameList.Add(item);
                    }

                }
            }

            for (int i = 0; i < downLoadFileNameList.Count; i++)
            {
                FileUnit fileUnit = downLoadFileNameList[i];
                // Contains matches the control name anywhere in the relative path, including
                // subfolders.
                if (fileUnit.FileRelativePath.Contains("TelraLia.Pub.WebSocket.ActiveX.dll")
                    || fileUnit.FileRelativePath.Contains("Renlera.PreInput.ActiveX.dll"))
                {
                    String pModuleName = this.isIEOpen();
                    if (!string.Empty.Equals(pModuleName))
                    {
                        System.Windows.Forms.DialogResult dlr = 
                            System.Windows.Forms.MessageBox.Show("本次更新的内容包含ActiveX控件,请关闭IE内核浏览器重试!\r\n您也可以通过开始菜单中的'客户端控件更新工具'\r\n相关进程信息:" + pModuleName, "提示",
                            System.Windows.Forms.MessageBoxButtons.RetryCancel);
                        if (dlr == System.Windows.Forms.DialogResult.Retry)
                        {
                            // Setting i to -1 makes the loop increment bring it back to 0, so the
                            // whole list is scanned again and the process check reruns. The method
                            // leaves this loop only when no process holds either control or the
                            // user cancels, and Cancel ends the application.
                            i = -1;//ReTry
                        }
                        else
                        {
                            System.Environment.Exit(0);
                        }
                    }
                }
            }
            return serverConfig.ClientVersion;

        }

        private FileUnit ContainsFile(string fileName, IList<FileUnit> fileObjects)
        {
            foreach (FileUnit fileObject in fileObjects)
            {
                // The path comparison is ordinal and case-sensitive.
                if (fileObject.FileRelativePath == fileName)
                {
                    return fileObject;
                }
            }
            return null;
        }

        private FileInfo DownloadFile(string fileName, bool bAppFile)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            string localFile = baseDirectory + "Update\\" + fileName;
            // The staging path and, for application files, the final path must both resolve inside
            // their folders. A relative path that climbs out of either one is logged and treated
            // as a failed download.
            if (!IsInsideFolder(baseDirectory + "Update\\", localFile)
                || (bAppFile && !IsInsideFolder(baseDirectory, baseDirectory + fileName)))
            {
                this.logger.LogWithTime(string.Format("DownloadFile Failed！Invalid path：{0}。", fileName));
                return null;
            }
            FileInfo localFileInfo = new FileInfo(localFile);
            if (localFileInfo.Exists)
            {
                if (localFileInfo.IsReadOnly)
                {
                    localFileInfo.IsReadOnly = false;
                }
                localFileInfo.Delete();
            }
            if (!localFileInfo.Directory.Exists)
            {
                localFileInfo.Directory.Create();
            }

            // serverURL is used as a prefix, so it must end with a slash. Backslashes in relative
            // paths become URL slashes.
            string serverFile = this.serverURL + fileName.Replace(@"\", "/");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serverFile);
            HttpWebResponse response = null;

            try
            {
                response = (HttpWebResponse)request.GetResponse();

            }
            catch (Exception exp)
            {
                this.logger.Log("Err", "更新失败: url=" + serverFile + " ,ErrMsg=" + exp.Message, "TelraLia.Pub.AutoUpdate.Updater.Updater;DownloadFile", ErrorLevel.High);
                //Note:此为临死挣扎，为了兼容老版的APP.Config，云端已经去除了。客户端持久化后将无法检查更新。不过，如果无法完成更新，则走强制重启。
                if (!serverFile.EndsWith(".config", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.UpdateDisruptted("1");
                }
                return null;
            }

            // Any status other than OK is logged and returns null, leaving the staged file absent.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                long totalBytes = response.ContentLength;


                using (Stream input = response.GetResponseStream())
                {
                    using (Stream output = new FileStream(localFile, FileMode.Create))
                    {
                        byte[] buffer = new byte[2048];
                        // Copying goes in 2048-byte chunks until Read returns 0, which marks the
                        // end of the stream.
                        int leng = input.Read(buffer, 0, buffer.Length);
                        while (leng > 0)
                        {
                            output.Write(buffer, 0, leng);
                            leng = input.Read(buffer, 0, buffer.Length);
                        }
                        output.Flush();
                    }
                }

                if (bAppFile)
                {
                    FileInfo serFileInfo = new FileInfo(baseDirectory + fileName);
                    // MoveTo fails when the target exists, so an existing file is unlocked and
                    // deleted first.
                    if (serFileInfo.Exists)
                    {
                        if (serFileInfo.IsReadOnly)
                        {
                            serFileInfo.IsReadOnly = false;
                        }
                        serFileInfo.Delete();
                    }
                    if (!serFileInfo.Directory.Exists)
                    {
                        serFileInfo.Directory.Create();
                    }
                    localFileInfo = new FileInfo(localFile);
                    string serverFileRelativeName = serFileInfo.FullName;
                    localFileInfo.MoveTo(serverFileRelativeName);
                    serFileInfo = new FileInfo(serverFileRelativeName);
                    return serFileInfo;
                }
                else
                {
                    localFileInfo = new FileInfo(localFile);
                    return localFileInfo;
                }

            }

            this.logger.LogWithTime(string.Format("DownloadFile Failed！HttpStatus：{0}。", response.StatusCode));
            return null;
            
        }

        /// <summary>
        /// Appending the separator stops a sibling with a shared prefix from passing. Without it,
        /// root "C:\app" would accept "C:\app2\x.dll". GetFullPath resolves ".." first, so
        /// "..\x.dll" under "C:\app\" becomes "C:\x.dll" and is rejected.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a comma-separated list of names of processes that have either control loaded, or
        /// an empty string if none do. Processes that have exited or deny access to their modules
        /// are skipped.
        /// </summary>
        String isIEOpen()
        {
            System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcesses(".");
            System.Text.StringBuilder processList = new System.Text.StringBuilder();
            for (int i = 0; i < process.Length; i++)
            {
                System.Diagnostics.Process currentProcess = process[i];
                System.Diagnostics.ProcessModuleCollection modules;
                try
                {
                    if (currentProcess.HasExited)
                        continue;
                    modules = currentProcess.Modules;
                }
                catch
                {
                    continue;
                }
                foreach (System.Diagnostics.ProcessModule module in modules)
                {
                    if (module.ModuleName.Equals("TelraLia.Pub.WebSocket.ActiveX.dll")
                        || module.ModuleName.Equals("Renlera.PreInput.ActiveX.dll", StringComparison.OrdinalIgnoreCase))
                    {
                        if (processList.Length > 0)
                        {
                            processList.Append(",");
                        }
                        processList.Append(currentProcess.ProcessName);
                    }
                }
            }
            return processList.ToString();
        }

        private IList<FileUnit> removedFileList;

        private IList<FileUnit> downLoadFileRelativeList;


    }
}
