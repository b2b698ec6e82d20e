/*
 * A WPF window that downloads one ClickOnce file group on demand and reports the result through
 * IsUpdateSuccess and FailureDescription. When it loads under ClickOnce, it fetches the deployment
 * manifest from the given URI. Once the manifest arrives, it checks that some file belongs to the
 * requested group and then starts an asynchronous group download on the running deployment.
 * Progress events drive a bar and a label. Each failure path and the completion handler close the
 * window, so callers read the two properties once it has closed.
 */
using System;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.SW.ManifestUtility;
using Microsoft.SW.Common.ClickOnce;
using Microsoft.Practices.Prism.Logging;
using Microsoft.SW.Common.LoggerUtility;
using MITEVEX.Interface;
using System.ComponentModel.Composition;

namespace Microsoft.SW.ModuleUpdate
{
    /// <summary>
    /// 模块更新升级窗体
    /// </summary>
    [Export("AutoUpdateWindow", typeof(Window))]
    public partial class ModuleUpdateWindow : Window
    {
        /// <summary>
        /// Becomes true only when the group download completes with no error and no cancellation.
        /// </summary>
        public bool IsUpdateSuccess { get; set; }
        /// <summary>
        /// Holds an exception or error message, or the group-not-found text; a clean or a cancelled
        /// download leaves it unset.
        /// </summary>
        public string FailureDescription { get; set; }
        private string _groupName;
        private string _appUri;

        [Import]
        private ILogger _logger = null;

        /// <summary>
        /// groupName names the ClickOnce file group to download, and applicationUri is the
        /// deployment manifest location passed to InPlaceHostingManager.
        /// </summary>
        public ModuleUpdateWindow(string groupName, string applicationUri)
        {
            this._groupName = groupName;
            this._appUri = applicationUri;
            IsUpdateSuccess = false;
            InitializeComponent();
        }

        /// <summary>
        /// WPF程序运行函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Outside ClickOnce nothing is fetched and the window is not closed here, so
            // IsUpdateSuccess stays false and FailureDescription stays unset.
            if (!AppInstallHelper.IsClickOnceAppRun)
            {
                return;
            }

            // Passing false asks for a stand-alone launch rather than running in the host process;
            // the manifest arrives asynchronously in GetManifestCompleted.
            InPlaceHostingManager iphm = new InPlaceHostingManager(new System.Uri(_appUri), false);
            iphm.GetManifestCompleted += new EventHandler<GetManifestCompletedEventArgs>(GetManifestCompleted);
            iphm.GetManifestAsync();
        }

        /// <summary>
        /// Manifest先下载完毕事件函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetManifestCompleted(object sender, GetManifestCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.FailureDescription = e.Error.Message;
                this.Close();
                return;
            }

            // The application manifest is parsed into its file list so the requested group can be
            // looked up by name before any download starts.
            BindingList<ApplicationFile> fileItems = ManifestHelper.GetFiles(ManifestHelper.XmlReader2Manifest(e.ApplicationManifest));
            bool isGroupExists = false;

            for (int i = 0; i < fileItems.Count; i++)
            {
                // Group names are compared case-insensitively, so "Reports" matches "reports";
                // files with no group are skipped, and one match is enough.
                if (fileItems[i].Group != null && fileItems[i].Group.ToLower().Equals(_groupName.ToLower()))
                {
                    isGroupExists = true;
                    break;
                }
            }

            if (!isGroupExists)
            {
                this.FailureDescription = "Group[" + _groupName + "] Not Found!"; ;
                this.Close();
                return;
            }

            // The download runs on the deployment this application is running from, not on the
            // hosting manager that read the manifest. The handlers are attached before the call so
            // that no event is missed.
            ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
            ad.DownloadFileGroupProgressChanged += new DeploymentProgressChangedEventHandler(appDown2_DownloadGroupFileProgressChanged);
            ad.DownloadFileGroupCompleted += new DownloadFileGroupCompletedEventHandler(appDown2_DownloadGroupFileCompleted);

            try
            {
                ad.DownloadFileGroupAsync(_groupName);
            }
            catch (Exception exp)
            {
                // Errors thrown synchronously by the download call are logged and shown through
                // FailureDescription. The window is made with new, so the log comes from the locator.
                LogHelper.Log<ModuleUpdateWindow>(exp.ToString(), LogCategory.Exception);
                this.FailureDescription = exp.Message;
                this.Close();
                return;
            }
        }

        /// <summary>
        /// File进度条改变事件函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appDown2_DownloadGroupFileProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            //显示下载文件Progress
            this.progressbarSecond.Value = e.ProgressPercentage;
            // The byte counts cover the whole group, not the current file.
            this.lblSecond.Content = "已下载" + e.BytesCompleted.ToString() + "字节，共" + e.BytesTotal.ToString() + "字节。";
        }

        /// <summary>
        /// File组下载完成事件函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appDown2_DownloadGroupFileCompleted(object sender, DownloadFileGroupCompletedEventArgs e)
        {
            //显示下载文件结束信息
            this.lblSecond.Content = "下载完成。";
            // A failed or cancelled download is no success.
            this.IsUpdateSuccess = e.Error == null && !e.Cancelled;
            // A cancelled download closes the window with IsUpdateSuccess false and no
            // FailureDescription.
            if (e.Error != null) this.FailureDescription = e.Error.Message;
            this.Close();
        }

        /// <summary>
        /// 判断是否需要下载更新
        /// </summary>
        /// <param name="pluginVersion"></param>
        /// <returns></returns>
        public bool IsNeedUpdate(string pluginVersion)
        {
            return false;
        }
    }
}
