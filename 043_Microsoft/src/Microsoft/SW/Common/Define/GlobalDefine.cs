using System;
using System.IO;
using Microsoft.SW.Common.ClickOnce;

namespace Microsoft.SW.Common.Define
{
    public static class GlobalDefine
    {
        /// <summary>
        /// Deployment manifest URL for loading plug-ins: the ClickOnce deployment's own update
        /// location, else the appSettings value "ClickonceApplicationUri".
        /// </summary>
        public static string ClickonceApplicationUri
        {
            get
            {
                string uri = AppInstallHelper.UpdateLocation;
                return string.IsNullOrEmpty(uri) ? System.Configuration.ConfigurationManager.AppSettings["ClickonceApplicationUri"] : uri;
            }
        }

        /// <summary>
        /// Client information file, relative to the ClickOnce data folder.
        /// </summary>
        public static string ClientInfoSavedFile
        {
            get { return "clientinfo/clientinfo.xml"; }
        }

        /// <summary>
        /// Folder of clientinfo.xml outside ClickOnce: data\clientinfo under the client folder.
        /// </summary>
        public static string ClientInfoSavedDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "clientinfo"); }
        }
    }

    public static class DebugDefine
    {
        /// <summary>
        /// Off unless appSettings "IsDebugMode" is "true".
        /// </summary>
        public static bool IsDebugMode
        {
            get
            {
                bool debug;
                return bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["IsDebugMode"], out debug) && debug;
            }
        }
    }
}
