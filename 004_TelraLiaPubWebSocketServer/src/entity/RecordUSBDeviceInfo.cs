/*
 * Keeps a list of USB device records as an AgileConfiguration object; the settings file is
 * conf\USBDeviceConfig.xml in the folder of the running assembly, and Load reads it through the
 * base class.
 */
using TelraLia.Pub.WebSocketServer.entity;
using ESBasic.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace TelraLia.Pub.WebSocketServer.entity
{
    public class RecordUSBDeviceInfo : ESBasic.Serialization.AgileConfiguration
    {
        private IList<USBDeviceInfo> rocordUSBDeviceList = new List<USBDeviceInfo>();

        public static string ConfigPath
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\conf\\USBDeviceConfig.xml"; }
        }

        public static RecordUSBDeviceInfo Load()
        {
            // If the base Load returns an object of another type, this cast throws
            // InvalidCastException.
            return (RecordUSBDeviceInfo)AgileConfiguration.Load(ConfigPath);
        }

        public IList<USBDeviceInfo> RocordUSBDeviceList
        {
            get { return rocordUSBDeviceList; }
            set { rocordUSBDeviceList = value; }
        }

    }
}
