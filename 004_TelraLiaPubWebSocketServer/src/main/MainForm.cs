using System;
using System.Windows.Forms;
using TelraLia.Pub.WebSocketServer.websocket;
using TelraLia.Pub.WebSocketServer.main;

namespace TelraLia.Pub.WebSocketServer.main
{
    public partial class MainForm : Form
    {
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

            // Startup progress is shown in this popup, because the main form stays hidden.
            PopupWindow popup = new PopupWindow();
            popup.SetInfo("控件正在启动,请稍候...");
            popup.Show();

            WebSocketHandler.Start(this, popup);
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
                this.ShowInTaskbar = false;
                this.Hide(); //API 〔TELRALIA-右下角云桥UI一闪而过问题修改〕
            }
        }
    }
}
