/*
 * Renders a flat button with optional rounded corners and an inset border. Setting any of the
 * three border properties repaints the control. OnPaint clips the control's Region to a path from
 * GetFigurePath and strokes its edge in the parent's background colour. It then draws the border
 * when its size is at least 1. A radius of 0 or 1 falls back to a rectangular region and border.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace iwForms
{
    public sealed class ModernButton : Button
    {
        private int _borderRadius = 8;
        private int _borderSize;
        private Color _borderColor = Color.Black;

        public int BorderSize
        {
            get => _borderSize;
            set
            {
                _borderSize = value;
                Invalidate();
            }
        }
        public int BorderRadius
        {
            get => _borderRadius;
            set
            {
                // Clamps the radius to the current height: with Height 35, a value of 50 stores
                // 35. OnResize applies the same clamp again when the button later gets shorter.
                _borderRadius = value <= Height ? value : Height;
                Invalidate();
            }
        }
        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        public ModernButton()
        {
            // The fixed Height of 35 is the bound the BorderRadius setter clamps against until a
            // resize changes it.
            AutoSize = true;
            Height = 35;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            Resize += OnResize;
        }

        private void OnResize(object sender, System.EventArgs e)
        {
            if (_borderRadius > Height)
                _borderRadius = Height;
        }

        /// <summary>
        /// Builds one closed figure from four quarter-arcs, clockwise from the top-left. The radius
        /// is used as the arc box size, not as a true radius. The right and bottom arcs are placed
        /// from Width and Height rather than X+Width, so the rectangle's offset shifts only the
        /// left and top arcs.
        /// </summary>
        private static GraphicsPath GetFigurePath(RectangleF rectangle, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            path.AddArc(rectangle.X, rectangle.Y, radius, radius, 180, 90);
            path.AddArc(rectangle.Width - radius, rectangle.Y, radius, radius, 270, 90);
            path.AddArc(rectangle.Width - radius, rectangle.Height - radius, radius, radius, 0, 90);
            path.AddArc(rectangle.X, rectangle.Height - radius, radius, radius, 90, 90);
            path.CloseFigure();
            return path;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            pevent.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            pevent.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            RectangleF rectSurface = new RectangleF(0, 0, Width, Height);
            // Starts one pixel in from the top-left, so the border path sits just inside the
            // clipped surface outline. It is built with a radius one smaller than the surface
            // path.
            RectangleF rectBorder = new RectangleF(1, 1, Width - 0.5F, Height - 1);

            if (_borderRadius > 1)
            {
                using (var pathSurface = GetFigurePath(rectSurface, _borderRadius))
                using (var pathBorder = GetFigurePath(rectBorder, _borderRadius - 1))
                using (var penSurface = new Pen(Parent.BackColor, 2))
                using (var penBorder = new Pen(_borderColor, _borderSize))
                {
                    // Clipping Region to the rounded path makes the corners outside the arcs
                    // neither painted nor clickable. The 2-pixel stroke in the parent's colour
                    // paints over the clipped edge.
                    Region = new Region(pathSurface);
                    pevent.Graphics.DrawPath(penSurface, pathSurface);

                    if (_borderSize >= 1)
                    {
                        // Inset keeps the whole stroke inside the path, so the clipping region
                        // does not cut half of it away.
                        penBorder.Alignment = PenAlignment.Inset;
                        pevent.Graphics.DrawPath(penBorder, pathBorder);
                    }
                }
            }
            else
            {
                // With a radius of 0 or 1, the region is reset to the full rectangle, which also
                // removes any rounded clip left from an earlier paint.
                Region = new Region(rectSurface);
                if (_borderSize >= 1)
                {
                    using (var penBorder = new Pen(_borderColor, _borderSize))
                    {
                        penBorder.Alignment = PenAlignment.Inset;
                        pevent.Graphics.DrawRectangle(penBorder, 0, 0, Width - 1, Height - 1);
                    }
                }
            }
        }
    }
}
