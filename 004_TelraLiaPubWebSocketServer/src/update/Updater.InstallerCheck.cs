/*
 * Decides whether the installed client needs an update. It downloads a JSON version record,
 * compares that record's version with the installer version read from the registry, and flags
 * certificate updates. isNeedUpdate returns the decision and reports the certificate flag through
 * its ref parameter. FormatVerString pads version strings so System.Version can compare them.
 */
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
    public partial class Updater
    {


        #region - 下载客户端程序包 -

        public bool isNeedUpdate(ref bool isCertUpdateFlag)
        {
            // Reset first, so every early false return also leaves the flag false.
            isCertUpdateFlag = false;
            string checkURL = TelraLia.Pub.Config.ConfigHelper.GetConfig(ConfigItem.ECompClient, "App/Update/InstallCheclUrl");
            if (checkURL == null || string.IsNullOrEmpty(checkURL))
            {
                // When the config has no check address, this built-in fallback is used.
                checkURL = "http://app.update.example/sat/iKeyUpdateInfo.txt";
            }
            byte[] bytes = FileReader.HttpDownload(checkURL);
            if (bytes == null || bytes.Length == 0)
            {
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "没有获取到版本信息。");
                return false;
            }
            string updateInfoStr = System.Text.Encoding.UTF8.GetString(bytes).Trim();
            // Only trimmed text that starts with { and ends with } reaches the JSON parser;
            // anything else returns false.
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
                // A missing registry version forces an update; 0.0.0 then only appears in the log
                // line below.
                installerVer = "0.0.0";
                isNeedUpdate = true;
            }
            if (!isNeedUpdate)
            {
                //考虑到以后可能有接扩展字段的形式
                int pos = installerVer.IndexOf('_');
                // Text from the first underscore on is dropped before comparing, e.g. 1.2.3_5
                // becomes 1.2.3; an underscore at index 0 leaves the string whole.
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
                    // Reached when the numeric parts are equal but the full strings differ, e.g.
                    // installed 1.2_a against target 1.2_b. An installed version newer than the
                    // target leaves the flag false.
                    isNeedUpdate = true;
                }
            }
            if (isNeedUpdate)
            {
                string info = updateInfo.Info;
                // The certificate flag is set only when an update is needed and Info is exactly
                // CertificateUpdate.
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
        #endregion
    }
}
