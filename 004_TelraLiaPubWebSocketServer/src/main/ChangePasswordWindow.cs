using System.Windows.Forms;

namespace TelraLia.Pub.WebSocketServer.main
{
    /// <summary>
    /// 卡密码修改提示窗口.
    /// </summary>
    public class ChangePasswordWindow : BaseForm
    {
        /// <summary>
        /// Only sets title and position; the title itself is drawn by BaseForm.OnPaint.
        /// </summary>
        public ChangePasswordWindow()
        {
            this.Text = "修改卡密码";
            this.StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
