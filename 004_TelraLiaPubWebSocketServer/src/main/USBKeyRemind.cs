/*
 * Modal reminder dialog whose confirm button can create a marker file and stop the USB watcher
 * passed to Show.
 */
using TelraLia.Pub.WebSocketServer.usbdevice;
using System;
using System.Windows.Forms;

namespace TelraLia.Pub.WebSocketServer.main
{
    public partial class USBKeyRemind : BaseForm
    {
        private usbdevice.USB usb;
        private string usbSettingsFilePath = string.Empty;

        public USBKeyRemind()
        {
            InitializeComponent();  
        }
      

        public USB USBWatcher
        {
            get { return this.usb; }
            set
            {
                this.usb = value;
            }
        }

        public void Show(USB usbWatcher, string usbSettingsFilePath)
        {
            this.USBWatcher = usbWatcher;
            this.usbSettingsFilePath = usbSettingsFilePath;
            // ShowDialog blocks until Close, so both fields must be set before it; the confirm
            // handler reads them.
            base.ShowDialog();

        }



        private void btn_Confirm_Click(object sender, EventArgs e)
        {
            if (this.ckb_DontRemind.Checked == true)
            {
                // The file is created and the watcher stopped only if the file was missing. The
                // stream from Create is closed at once so the file is not left open.
                if (!System.IO.File.Exists(this.usbSettingsFilePath))
                {
                    System.IO.File.Create(this.usbSettingsFilePath).Close();
                    this.USBWatcher.RemoveUSBEventWatcher();
                }
            }
            this.Close();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ChangePasswordWindow cpw = new ChangePasswordWindow();
            cpw.Show();
        }

    }
}
