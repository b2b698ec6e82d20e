using System.Collections.Generic;

namespace Microsoft.SW.Common.Hardware.Models
{
    /// <summary>
    /// This machine's hardware identifiers, its hardware id (HID) and the client id the server gave it.
    /// </summary>
    public class ClientHDInfo
    {
        public List<string> MacAddress { get; set; }

        public string MemModel { get; set; }

        public string HdSerialNo { get; set; }

        public string CPUSerial { get; set; }

        public string OSVersion { get; set; }

        public string HID { get; set; }

        public string ClientID { get; set; }
    }

    /// <summary>
    /// A business area and the server that serves it.
    /// </summary>
    public class Area
    {
        public string AreaCode { get; set; }

        public string AreaName { get; set; }

        public string AreaCName { get; set; }

        public string AreaServer { get; set; }

        /// <summary>
        /// The Chinese name when there is one, else the name (what a list shows).
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(AreaCName) ? AreaName : AreaCName;
        }
    }

    /// <summary>
    /// What the client keeps in clientinfo.xml.
    /// </summary>
    public class ClientInformation
    {
        public ClientHDInfo HDInfo { get; set; }

        public Area AreaInfo { get; set; }

        public string UserPin { get; set; }
    }
}
