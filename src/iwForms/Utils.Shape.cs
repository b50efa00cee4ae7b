using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace iwForms
{
    public static partial class Utils
    {
        /// <summary>
        /// Rounds the corners of the form with the radius (logical pixels, scaled to the form's
        /// DPI).
        /// </summary>
        public static void SetCornerRadius(Form form, int radius)
        {
            int r;
            // The DPI of the form's screen, as the form's graphics have it (Mono has no DeviceDpi).
            using (Graphics graphics = form.CreateGraphics())
            {
                r = (int)(radius * graphics.DpiX / 96f);
            }
            int d = 2 * r;
            var path = new GraphicsPath();
            path.AddArc(0, 0, d, d, 180, 90);
            path.AddArc(form.Width - d, 0, d, d, 270, 90);
            path.AddArc(form.Width - d, form.Height - d, d, d, 0, 90);
            path.AddArc(0, form.Height - d, d, d, 90, 90);
            path.CloseFigure();
            form.Region = new Region(path);
        }
    }
}
