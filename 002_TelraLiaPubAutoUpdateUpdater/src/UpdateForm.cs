using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TelraLia.Pub.AutoUpdate.Updater
{
    /// <summary>
    /// 更新进度窗体: 显示Updater的进度, 结束后重新启动控件并退出.
    /// </summary>
    public class UpdateForm : Form
    {
        private readonly Label lblInfo = new Label();

        private readonly ProgressBar progressBar = new ProgressBar();

        private readonly Updater updater;

        private readonly string restartName;

        private bool finished;

        /// <summary>
        /// With a null restartName, Finish closes the form without starting anything.
        /// </summary>
        public UpdateForm(string serverURL, string restartName)
        {
            this.restartName = restartName;
            this.Text = "自动更新";
            this.ClientSize = new Size(360, 72);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.lblInfo.SetBounds(12, 12, 336, 20);
            this.lblInfo.Text = "正在检查更新...";
            this.progressBar.SetBounds(12, 40, 336, 20);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.progressBar);

            this.updater = new Updater(serverURL);
            // Only a count of 0 ends the run here. Other counts leave the form waiting for the
            // later events.
            this.updater.ToBeUpdatedFilesCount += count =>
            {
                if (count == 0)
                {
                    this.Finish("组件已是最新版!");
                }
            };
            // index is zero-based and shown from 1.
            this.updater.FileToBeUpdated += (index, file, size) => this.UI(() => this.lblInfo.Text = string.Format("正在更新({0}): {1}", index + 1, file));
            this.updater.CurrentFileUpdatingProgress += (total, done) => this.UI(() =>
            {
                this.progressBar.Maximum = (int)total;
                // Clamped because ProgressBar throws when Value exceeds Maximum.
                this.progressBar.Value = Math.Min((int)done, this.progressBar.Maximum);
            });
            // Only updates the label; the run does not end here.
            this.updater.UpdateDisruptted += cause => this.UI(() => this.lblInfo.Text = "更新中断: " + cause);
            // ErrInfo, ConnectionInterrupted and UpdateCompleted all end the run through Finish.
            this.updater.ErrInfo += msg => this.Finish(msg);
            this.updater.ConnectionInterrupted += () => this.Finish("不能连接到更新服务器!");
            this.updater.UpdateCompleted += () => this.Finish("更新完成!");
            // Started on Shown so the window handle exists before BeginInvoke is used by the
            // events.
            this.Shown += (s, e) => this.updater.Start();
        }

        /// <summary>
        /// Events may come from other threads; this queues the action on the UI thread without
        /// waiting.
        /// </summary>
        private void UI(MethodInvoker action)
        {
            try
            {
                // BeginInvoke throws InvalidOperationException once the handle is gone, e.g. after
                // Close.
                this.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {//窗体已关闭
            }
        }

        /// <summary>
        /// 更新结束(完成、出错或无需更新): 重新启动控件, 关闭窗体.
        /// </summary>
        private void Finish(string msg)
        {
            this.UI(() =>
            {
                // Several ending events may arrive. The flag, checked on the UI thread, makes the
                // restart and Close happen once.
                if (this.finished)
                {
                    return;
                }
                this.finished = true;
                this.lblInfo.Text = msg;
                if (this.restartName != null)
                {
                    // restartName is relative to the program directory, e.g. "-name x.exe" starts
                    // <dir>x.exe.
                    Process.Start(new ProcessStartInfo()
                    {
                        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                        FileName = AppDomain.CurrentDomain.BaseDirectory + this.restartName,
                    });
                }
                this.Close();
            });
        }
    }
}
