/*
 * Watches for USB devices being plugged in or removed and, when one of the configured devices
 * appears, shows a USBKeyRemind window, closing every such window when it is removed. Start first
 * builds the settings path and does nothing more if that file already exists. Otherwise it loads
 * the device list and registers USBEventHandler for both arrival and removal. The handler reads
 * the event class name to tell the two apart and matches the device string against each configured
 * VID/PID pair.
 */
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.WebSocketServer.entity;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using TelraLia.Pub.WebSocketServer.main;

namespace TelraLia.Pub.WebSocketServer.usbdevice
{
    public class USBDeviceHandler
    {
        private static LoggerHelper logger = new LoggerHelper("USBDevice");

        public static USB usbWatcher = new USB();
        private static bool status = false;
        /// <summary>
        /// Replaced by RecordUSBDeviceInfo.Load in Start, and the handler reads its
        /// RocordUSBDeviceList on every event.
        /// </summary>
        private static RecordUSBDeviceInfo recordUSBInfo = new RecordUSBDeviceInfo();

        private static string usbSettingsFilePath = string.Empty;

        public static void Start()
        {
            // Computed before any watcher exists, because the handler passes this path to each
            // USBKeyRemind it opens.
            usbSettingsFilePath = GetUserSettingsPath();
            if (!File.Exists(usbSettingsFilePath))
            {
                recordUSBInfo = RecordUSBDeviceInfo.Load();
                // A null load means the config could not be read; the error is logged and no
                // watcher is registered.
                if (recordUSBInfo == null)
                {
                    Exception ex = new Exception("请检查" + RecordUSBDeviceInfo.ConfigPath + "配置文件!");
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "请检查" + RecordUSBDeviceInfo.ConfigPath + "配置文件!", ex);
                    return;
                }
                // The same method serves as both arrival and removal handler.
                status = usbWatcher.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 3));
            }
        }

        private static void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "USB插入时间：{0}", DateTime.Now);
                string deviceInfo = USB.getUSBDeviceInfo(e);
                if (deviceInfo == string.Empty)
                {
                    return;
                }
                foreach (var u in recordUSBInfo.RocordUSBDeviceList)
                {
                    // With VendorID "1234" and ProductID "ABCD" this builds "VID_1234&PID_ABCD",
                    // which must appear as an exact, case-sensitive substring of the device
                    // string.
                    string usbString = "VID_" + u.VendorID + "&PID_" + u.ProductID;
                    if (deviceInfo.Contains(usbString))
                    {
                        bool isExistUSBKeyWindow = false;
                        // Scanning the open forms keeps at most one reminder window open, even
                        // when the device is plugged in again.
                        foreach (Form frm in Application.OpenForms)
                        {
                            if (frm is USBKeyRemind)
                            {
                                isExistUSBKeyWindow = true;

                            }

                        }
                        if (isExistUSBKeyWindow)
                        {
                            break;
                        }
                        USBKeyRemind usbKeyRemind = new USBKeyRemind();
                        usbKeyRemind.Show(usbWatcher, usbSettingsFilePath);



                        // Stops at the first matching entry, so one insertion opens at most one
                        // window.
                        break;
                    }
                }
            }
            else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "USB拔出时间：{0}", DateTime.Now);
                string deviceInfo = USB.getUSBDeviceInfo(e);
                if (deviceInfo == string.Empty)
                {
                    return;
                }
                foreach (var u in recordUSBInfo.RocordUSBDeviceList)
                {
                    string usbString = "VID_" + u.VendorID + "&PID_" + u.ProductID;
                    if (deviceInfo.Contains(usbString))
                    {

                        // Iterates over a copy, because closing a form removes it from
                        // Application.OpenForms during the loop.
                        foreach (Form frm in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            if (frm is USBKeyRemind)
                            {
                                // Closes on the form's own thread through BeginInvoke when called
                                // from another thread.
                                if (frm.InvokeRequired)
                                    frm.BeginInvoke(new Action(frm.Close));
                                else
                                    frm.Close();

                            }

                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the UserSetting directory if it is missing, but never the USBSettings.lock file
        /// itself.
        /// </summary>
        private static string GetUserSettingsPath()
        {
            var currentWorkPath = "%LOCALAPPDATA%/WSS/";
            currentWorkPath = Environment.ExpandEnvironmentVariables(currentWorkPath);

            string settingPath = Path.Combine(currentWorkPath, "UserSetting");
            if (!string.IsNullOrEmpty(settingPath) && !Directory.Exists(settingPath))
            {
                Directory.CreateDirectory(settingPath);
            }

            return Path.Combine(settingPath, "USBSettings.lock");
        }
    }

}
