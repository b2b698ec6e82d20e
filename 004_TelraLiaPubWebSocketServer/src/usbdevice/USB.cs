/*
 * Watches WMI for creation and deletion of Win32_USBControllerDevice instances and hands each
 * event to handlers the caller supplies. AddUSBEventWatcher starts one watcher for each non-null
 * handler and keeps it in a field. RemoveUSBEventWatcher stops and clears both watchers.
 * getUSBDeviceInfo pulls the dependent device ID out of an event. USBControllerDevice is a small
 * vendor/product ID pair.
 */
using System;
using System.Reflection;
using System.Management;
using TelraLia.Pub.Utils.helper;

namespace TelraLia.Pub.WebSocketServer.usbdevice
{
    public class USB
    {
        private static LoggerHelper logger = new LoggerHelper("USBDevice");

        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        public static void Start()
        {
            
        }

        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                var scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true;

                // USB插入监听
                if (usbInsertHandler != null)
                {
                    // WITHIN makes WMI poll at withinInterval, so an insert can be reported up to
                    // that interval late.
                    var insertQuery = new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'");

                    insertWatcher = new ManagementEventWatcher(scope, insertQuery);
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),"USB插入监听启动......");

                }

                // USB拔出监听
                if (usbRemoveHandler != null)
                {
                    // The same query as the insert watcher, but on deletion events, so removals
                    // are also reported up to withinInterval late.
                    var removeQuery = new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'");

                    removeWatcher = new ManagementEventWatcher(scope, removeQuery);
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),"USB拔出监听启动......");
                }
                return true;
            }
            catch(Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),"USB插拔监听启动失败,", ex);
                // Any watcher already started is stopped here, so a false result leaves nothing
                // running.
                RemoveUSBEventWatcher();
                return false;
            }
       }

        /// <summary>
        /// Can be called repeatedly or before any Add; each watcher is null-checked, stopped, then
        /// cleared.
        /// </summary>
        public void RemoveUSBEventWatcher()
        {
            if (insertWatcher != null)
            {
                insertWatcher.Stop();
                insertWatcher = null;
            }

            if (removeWatcher != null)
            {
                removeWatcher.Stop();
                removeWatcher = null;
            }
        }
        
        public static string getUSBDeviceInfo(EventArrivedEventArgs e)
        {
            ManagementBaseObject obj = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (obj != null && obj.ClassPath.ClassName == "Win32_USBControllerDevice")
            {
                // Dependent holds a WMI object path. Removing quotes and taking the segment after
                // the first '=' leaves the device ID, e.g. Entity.DeviceID="VID_1234&PID_5678"
                // gives VID_1234&PID_5678. A path without '=' makes the index throw.
                String dependent = (obj["Dependent"] as string).Replace("\"", string.Empty).Split(new char[] { '=' })[1];
                //VID_1234&PID_5678
                if (dependent.Contains("VID") && dependent.Contains("PID"))
                {
                    return dependent;
                }
            }
            // Other classes, and IDs lacking VID or PID, give an empty string.
            return string.Empty;
        }

    }

    /// <summary>
    /// Vendor and product ID pair; as a struct it is copied on assignment.
    /// </summary>
    public struct USBControllerDevice
    {
        private string vendorID;
        private string productID;

        public USBControllerDevice(string vendorID, string productID)
        {
            this.vendorID = vendorID;
            this.productID = productID;
        }

        public string VendorID
        {
            get { return vendorID; }
            set { vendorID = value; }
        }

        public string ProductID
        {
            get { return productID; }
            set { productID = value; }
        }

    }
}
