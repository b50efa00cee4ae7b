/*
 * Builds a fixed 360 by 300 dialog whose controls are sized and placed by absolute coordinates in
 * the field initializers. The constructor then adds the controls and wires the accept and cancel
 * buttons, and derived forms reach the controls through the protected fields.
 */
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The layout of the login form: a banner, the server address box with its hint, a warning
    /// line, and the login and cancel buttons. iwLoginForm adds the behaviour.
    /// </summary>
    public class LocalizedIWLoginFrm : Form
    {
        protected PictureBox pictureBox2 = new PictureBox { Location = new Point(0, 0), Size = new Size(360, 20) };
        protected PictureBox pictureBox3 = new PictureBox { Location = new Point(148, 28), Size = new Size(64, 64) };
        protected PictureBox pictureBox4 = new PictureBox { Location = new Point(0, 280), Size = new Size(360, 20) };
        protected Label lblWebAddress = new Label { Location = new Point(24, 104), Size = new Size(312, 18), Text = Properties.LocalizedResources.W_WEBADDRESS };
        protected ComboBox txtURL = new ComboBox { Location = new Point(24, 124), Size = new Size(312, 24), Name = "txtURL" };
        protected Label label4 = new Label { Location = new Point(24, 150), Size = new Size(312, 18), ForeColor = SystemColors.GrayText };
        protected PictureBox imgWarning = new PictureBox { Location = new Point(24, 176), Size = new Size(16, 16), SizeMode = PictureBoxSizeMode.Zoom };
        /// <summary>
        /// The label is two lines tall beside the 16-pixel warning icon at the same top, so a
        /// longer message wraps instead of being cut off after one line.
        /// </summary>
        protected Label lblInfo = new Label { Location = new Point(44, 176), Size = new Size(292, 36), ForeColor = Color.Firebrick };
        /// <summary>
        /// The button starts disabled, so neither a click nor Enter submits until a derived form
        /// enables it; once clicked, its OK DialogResult closes the form.
        /// </summary>
        protected Button btnLogin = new Button { Location = new Point(24, 224), Size = new Size(312, 32), FlatStyle = FlatStyle.Flat, Enabled = false, DialogResult = DialogResult.OK, Text = Properties.LocalizedResources.W_LOGINBTN_LOGIN };
        /// <summary>
        /// The button has no text and sits at the origin, but as CancelButton it lets Escape close
        /// the form with DialogResult Cancel.
        /// </summary>
        protected Button btnCancel = new Button { Location = new Point(0, 0), DialogResult = DialogResult.Cancel };

        public LocalizedIWLoginFrm()
        {
            Text = Common.Properties.LocalizableResources._WELDAVO_NORMAL;
            ClientSize = new Size(360, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            foreach (var box in new[] { pictureBox2, pictureBox3, pictureBox4 })
                box.Image = new Bitmap(box.Width, box.Height);
            Controls.AddRange(new Control[] { pictureBox2, pictureBox3, pictureBox4, lblWebAddress, txtURL, label4, imgWarning, lblInfo, btnLogin, btnCancel });
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
        }
    }
}
