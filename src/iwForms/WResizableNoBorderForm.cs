/*
 * A form without a border that the user can still resize by dragging its right edge, bottom edge
 * or bottom-right corner. WndProc lets Windows hit-test first, then reports a resize area when the
 * cursor lies within a 2-pixel strip along those edges, so Windows handles the drag itself.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace iwForms {
    [ExcludeFromCodeCoverage]
    public class WResizableNoBorderForm : Form {
        private const int WM_NCHITTEST = 0x84;
        private const int HTRIGHT = 11;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMRIGHT = 17;
        private const int BORDER_WIDTH = 2;
        private IContainer components = null;
        public int BorderWidth { get; } = 2;

        /// <summary>
        /// For the default 480 by 353 client area, this strip covers rows 351 and 352 across the
        /// full width.
        /// </summary>
        private Rectangle BottomBorder => new Rectangle( 0, this.ClientSize.Height - 2, this.ClientSize.Width, 2 );
        private Rectangle RightBorder => new Rectangle( this.ClientSize.Width - 2, 0, 2, this.ClientSize.Height );
        private Rectangle BottomRight => new Rectangle( this.ClientSize.Width - 2, this.ClientSize.Height - 2, 2, 2 );

        public WResizableNoBorderForm() {
            InitializeComponent();
        }

        /// <summary>
        /// The corner is tested first because it lies inside both edge strips; in the default size
        /// it is the square at 478,351 of 2 by 2 pixels. Outside the strips, the result from the
        /// base call is left unchanged.
        /// </summary>
        protected override void WndProc( ref Message m ) {
            base.WndProc( ref m );
            if ( m.Msg == WM_NCHITTEST ) {
                var cursor = this.PointToClient( Cursor.Position );
                if ( this.BottomRight.Contains( cursor ) ) {
                    m.Result = (System.IntPtr)HTBOTTOMRIGHT;
                } else if ( this.RightBorder.Contains( cursor ) ) {
                    m.Result = (System.IntPtr)HTRIGHT;
                } else if ( this.BottomBorder.Contains( cursor ) ) {
                    m.Result = (System.IntPtr)HTBOTTOM;
                }
            }
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ActiveBorder;
            this.ClientSize = new Size( 480, 353 );
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "WResizableNoBorderForm";
            this.Text = "WResizableNoBorderForm";
            this.ResumeLayout( false );
        }
    }
}
