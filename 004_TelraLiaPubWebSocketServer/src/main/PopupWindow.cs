using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TelraLia.Pub.Utils.helper;

namespace TelraLia.Pub.WebSocketServer.main
{
    /// <summary>
    /// 启动进度提示窗口. AddInfo 可在任意线程调用, 由界面线程追加; 最后一条信息(bLast)显示后窗口延时隐藏.
    /// </summary>
    public class PopupWindow : Form
    {
        /// <summary>
        /// One logger is shared by all instances, writing under Log\WebSocket.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("WebSocket");

        public volatile bool bSuccess;

        private readonly Label titleLabel = new Label();

        private readonly TextBox infoBox = new TextBox();

        private readonly Timer hideTimer = new Timer();

        public PopupWindow()
        {
            this.Text = "单一窗口组件";
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ClientSize = new Size(320, 160);
            var area = Screen.PrimaryScreen.WorkingArea;
            // Bottom-right of the primary screen's working area. It is set after ClientSize so
            // Width and Height include the border.
            this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);

            titleLabel.Dock = DockStyle.Top;
            titleLabel.Height = 24;
            infoBox.Dock = DockStyle.Fill;
            infoBox.Multiline = true;
            infoBox.ReadOnly = true;
            infoBox.ScrollBars = ScrollBars.Vertical;
            // Order matters for docking: the Fill box is added first, so the later Top label docks
            // first and is not covered.
            this.Controls.Add(infoBox);
            this.Controls.Add(titleLabel);

            // The window hides 3 seconds after the last message.
            hideTimer.Interval = 3000;
            hideTimer.Tick += (s, e) =>
            {
                // Stopping makes each hide fire only once.
                hideTimer.Stop();
                this.Hide();
            };
        }

        public void SetInfo(string info)
        {
            // Logged on the calling thread before marshalling, so the log keeps the call order.
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), info);
            RunOnUi(() => titleLabel.Text = info);
        }

        public void AddInfo(string info)
        {
            AddInfo(info, false);
        }

        public void AddInfo(string info, bool bLast)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), info);
            RunOnUi(() =>
            {
                infoBox.AppendText(info + Environment.NewLine);
                if (bLast)
                {
                    // Stop then Start restarts the countdown if another last message comes in.
                    hideTimer.Stop();
                    hideTimer.Start();
                }
                else if (!this.Visible)
                {
                    // Any non-last message shows the window again, even after it has hidden.
                    this.Show();
                }
            });
        }

        /// <summary>等待提示(info): 显示提示文字, 或隐藏窗口.</summary>
        public void ShowWaiting(string info, bool show)
        {
            RunOnUi(() =>
            {
                // Cancels a pending hide so an earlier last message cannot hide this prompt.
                hideTimer.Stop();
                titleLabel.Text = info;
                this.Visible = show;
            });
        }

        private void RunOnUi(MethodInvoker action)
        {
            // After disposal the action is dropped; the message has still been logged.
            if (this.IsDisposed)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                // Does not wait, so AddInfo returns before the text is appended.
                this.BeginInvoke(action);
            }
            else
            {
                // Already on the UI thread: runs synchronously.
                action();
            }
        }
    }
}
