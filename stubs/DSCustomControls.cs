// Stand-in for the maker's DSCustomControls library (no registry serves it).
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DSCustomControls
{
    /// <summary>
    /// Draws a dashed line across its middle: the connection between the desktop and the server.
    /// </summary>
    public class ConnectionLines : Control
    {
        public ConnectionLines()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            ForeColor = Color.Gray;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var pen = new Pen(ForeColor, 2f) { DashStyle = DashStyle.Dash })
                e.Graphics.DrawLine(pen, 0, Height / 2, Width, Height / 2);
            base.OnPaint(e);
        }
    }
}
