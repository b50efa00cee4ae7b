/*
 * Draws an X from corner to corner across the control's full bounds, using a 2-pixel pen in the
 * theme's window-frame colour, so the whole control area shows the glyph.
 */
using System.Drawing;
using System.Windows.Forms;
using weldaVo.Utilities;

namespace iwForms
{
    public class CloseButton : Control
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(ThemeManager.StandardColors.WindowFrame, 2))
            {
                e.Graphics.DrawLine(pen, 0, 0, Width - 1, Height - 1);
                e.Graphics.DrawLine(pen, Width - 1, 0, 0, Height - 1);
            }
        }
    }
}
