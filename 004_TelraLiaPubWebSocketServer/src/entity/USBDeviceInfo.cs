/*
 * Plain data holder for one USB device's identifiers and name, and the item type of the
 * RecordUSBDeviceInfo list. Each property gets and sets its own private field with no checks, so
 * any value, null included, is kept as given.
 */
namespace TelraLia.Pub.WebSocketServer.entity
{
    public class USBDeviceInfo
    {
        private string deviceID;
        private string pnpDeviceID;
        private string name;
        private string vendorID;
        private string productID;
        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }
        public string PnpDeviceID
        {
            get { return pnpDeviceID; }
            set { pnpDeviceID = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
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
