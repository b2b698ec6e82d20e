using System;
using System.Windows.Forms;
using TelraLia.Pub.WebSocketServer.websocket;
using TelraLia.Pub.WebSocketServer.main;
using TelraLia.Pub.WebSocketServer.usbdevice;

namespace TelraLia.Pub.WebSocketServer.main
{
    public partial class MainForm : Form
    {
        private bool started;

        public MainForm()
        {
            // Hidden here and again in Load, so the tray-only window does not flash on screen
            // during startup.
            this.Hide();
            InitializeComponent();

        }

        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            this.notifyIcon.Visible = false;
            this.Hide();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.ShowInTaskbar = false;
            this.Hide(); //API 〔TELRALIA-右下角云桥UI一闪而过问题修改〕

            // Mono raises Load again when ShowInTaskbar recreates the window handle; the start runs once.
            if (this.started)
            {
                return;
            }
            this.started = true;

            // Startup progress is shown in this popup, because the main form stays hidden.
            PopupWindow popup = new PopupWindow();
            popup.SetInfo("控件正在启动,请稍候...");
            popup.Show();

            // Under Mono the recreated window has no handle after Load, and plug-in forms are created through
            // FormStaticCache.mainForm.Invoke, which needs one: the services start once the window has it.
            this.BeginInvoke(new MethodInvoker(() =>
            {
                var handle = this.Handle;
                WebSocketHandler.Start(this, popup);

                // USB key reminder: starts once, with the main window.
                USBDeviceHandler.Start();
            }));
        }

        /**
         * 关闭改为隐藏
         **/
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user or owner close requests are turned into hiding. Other reasons, such as
            // Windows shutdown, pass through unchanged.
            if (e.CloseReason == CloseReason.UserClosing
                || e.CloseReason == CloseReason.FormOwnerClosing)
            {
                e.Cancel = true;
                this.ShowInTaskbar = false;
                this.Hide(); //API 〔TELRALIA-右下角云桥UI一闪而过问题修改〕
            }
        }
    }
}
