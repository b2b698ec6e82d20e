using System.Drawing;
using System.Windows.Forms;

namespace TelraLia.Pub.WebSocketServer.main
{
    /// <summary>
    /// 组件窗口的基类: 在窗口顶部用 TitleFont 绘制标题.
    /// </summary>
    public class BaseForm : Form
    {
        private Font titleFont = SystemFonts.CaptionFont;

        public Font TitleFont
        {
            get { return this.titleFont; }
            set
            {
                this.titleFont = value;
                // Repaints so a new font shows at once.
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Drawn after the base painting, at (8,6) in the client area, over the background.
            TextRenderer.DrawText(e.Graphics, this.Text, this.titleFont, new Point(8, 6), this.ForeColor);
        }
    }
}
