/*
 * Login dialog that collects a web address, offering entries from a server list, and exposes its
 * result through the IfiwLoginForm and IfiwForm interfaces. The caller sets BaseWebAddress,
 * BaseWebAddressVisible and Serverlist before showing the form, because the Load handler reads
 * them once to fill and show the address box. Editing the address enables or disables the login
 * button. Pressing Enter in the box or clicking login copies the text back into BaseWebAddress.
 * SetLoginErrorInfo switches the dialog between a retry state with a warning icon and the normal
 * login state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;



namespace weldaVo.iwCommands
{
    [ExcludeFromCodeCoverage]
    public class iwLoginForm : LocalizedIWLoginFrm, IfiwLoginForm, IfiwForm
    {
        /// <summary>
        /// Uses the form returned by the plugin loader when it is non-null, otherwise this default
        /// form; the delegate is a public static field, so callers can replace it.
        /// </summary>
        public static Func<IfiwLoginForm> CreateInstance = () => iwObjects.WUIPluginLoader.Load<IfiwLoginForm>() ?? new iwLoginForm();  

        /// <summary>
        /// Read only in the Load handler, so changing it after the form has loaded has no effect.
        /// </summary>
        private bool _bWebAddressVisible;
        /// <summary>
        /// Fills the address box at load when not blank, and is overwritten with the box's text on
        /// login click.
        /// </summary>
        private string _baseWebAddress;
       
        /// <summary>
        /// Constructor
        /// </summary>
        public iwLoginForm()
        {
            _bWebAddressVisible = true;
            _baseWebAddress = "";

            this.Load += new System.EventHandler(this.iwLoginFrm_Load);
            this.txtURL.TextChanged += new System.EventHandler(this.login_TextChanged);
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            this.txtURL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Text_KeyDown);
            this.imgWarning.Visible = false;

            // Zero size keeps the cancel button out of sight, while its Click handler still closes
            // the form if triggered.
            this.btnCancel.Size = new Size(0, 0);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        }

        /// <summary>
        /// Shows the dialog modally and returns the DialogResult set when it closes.
        /// </summary>
        DialogResult IfiwForm.ShowForm()
        {
            return this.ShowDialog();
        }

        DialogResult IfiwForm.ShowForm(IWin32Window owner)
        {
            return this.ShowDialog(owner);
        }

        void IfiwForm.CloseForm()
        {
            this.Close();
        }

        void IfiwForm.DisposeForm()
        {
            this.Dispose();
        }


        public void HideWarningImage()
        {
            this.imgWarning.Visible = false;
        }

        public void SetLoginButtonText(string text)
        {
            this.btnLogin.Text = text;
        }

        public void SetWebAddressHintText(string text)
        {
            this.label4.Text = text;
        }

        /// <summary>
        /// Attached only to txtURL. On Enter with non-empty text, focus moves to the next control;
        /// the login click then fires unless the text is only whitespace, so "  " moves focus but
        /// does not log in.
        /// </summary>
        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                var control = sender as Control;
                if (control != null && !String.IsNullOrEmpty(control.Text))
                {
                    if (control != null && control.Name == this.txtURL.Name)
                    {
                        this.SelectNextControl(control, true, true, true, false);
                    }

                    if (String.IsNullOrWhiteSpace(this.txtURL.Text))
                        return;

                    this.btnLogin.PerformClick();
                }
            }
        }

        public string BaseWebAddress
        {
            get
            { return _baseWebAddress; }
            set
            { _baseWebAddress = value; }
        }

        public bool BaseWebAddressVisible
        {
            set
            { _bWebAddressVisible = value; }
        }
        /// <summary>
        /// A non-empty message shows the warning icon, relabels the button as retry and resets
        /// LoginType to none; an empty or null message restores the normal login look.
        /// </summary>
        public string SetLoginErrorInfo
        {
            set
            {
                this.lblInfo.Text = value;
                if (!string.IsNullOrEmpty(lblInfo.Text))
                {
                    this.imgWarning.Visible = true;
                    this.btnLogin.Text = Properties.LocalizedResources.W_LOGINBTN_RETRY;
                    this.LoginType = IWEnumLoginType.none;
                }
                else
                {
                    this.imgWarning.Visible = false;
                    this.btnLogin.Text = Properties.LocalizedResources.W_LOGINBTN_LOGIN;
                }
            }
        }

        /// <summary>
        /// The button stays disabled while the address is blank or whitespace; any non-blank edit
        /// re-enables it and clears LoginType.
        /// </summary>
        private void login_TextChanged(object sender, EventArgs e)
        {
            this.EnableLoginButton(false);
            if (!String.IsNullOrWhiteSpace(this.txtURL.Text))
            {
                this.LoginType = IWEnumLoginType.none;
                this.EnableLoginButton(true);
            }
        }

        private void iwLoginFrm_Load(object sender, System.EventArgs e)
        {
            this.imgWarning.Image = new Icon(Properties.LocalizedResources.wrong_user, SystemInformation.IconSize).ToBitmap();

            this.lblWebAddress.Visible = this._bWebAddressVisible;
            this.txtURL.Visible = this._bWebAddressVisible;

            if (!String.IsNullOrWhiteSpace(_baseWebAddress))
            {
                this.txtURL.Text = _baseWebAddress;
            }

            // The dropdown is rebuilt on every load, and a null or empty Serverlist leaves it
            // empty.
            txtURL.Items?.Clear();
            if ((Serverlist != null) && (Serverlist.Count > 0))
            {
                foreach (var server in Serverlist)
                {
                    txtURL.Items.Add(server);
                }
            }


            // Stretch graphics if the DPI has been changed
            if (SystemInformation.IconSize.Height > 32)
            {
                this.SuspendLayout();
                // Scale relative to a 32-pixel icon, e.g. icon height 48 gives 1.5; at 32 or less
                // this block is skipped.
                var resizePct = (double)(SystemInformation.IconSize.Height) / (double)32;

                // Transform size of picturebox
                this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
                this.pictureBox3.SizeMode = PictureBoxSizeMode.StretchImage;
                this.pictureBox4.SizeMode = PictureBoxSizeMode.StretchImage;

                this.pictureBox2.Location = new Point(0, 0);
                // Adding 0.5 before the int cast rounds to nearest: a 100-pixel image at 1.5 gives
                // 150.5, stored as 150.
                this.pictureBox2.Size = new Size(this.ClientSize.Width, (int)(this.pictureBox2.Image.Height * resizePct + 0.5));

                // Centres the scaled image horizontally and keeps its current vertical position.
                this.pictureBox3.Location = new Point((int)((this.ClientSize.Width - this.pictureBox3.Image.Width * resizePct) / 2), this.pictureBox3.Location.Y);
                this.pictureBox3.Size = new Size((int)(this.pictureBox3.Image.Width * resizePct + 0.5), (int)(this.pictureBox3.Image.Height * resizePct + 0.5));

                // Places the scaled image flush with the bottom of the client area.
                this.pictureBox4.Location = new Point(0, this.ClientSize.Height - (int)(this.pictureBox4.Image.Height * resizePct + 0.5));
                this.pictureBox4.Size = new Size(this.ClientSize.Width, (int)(this.pictureBox4.Image.Height * resizePct + 0.5));

                this.ResumeLayout();
            }
        }

        public IWEnumLoginType LoginType { get; set; }

        public List<String> Serverlist { get; set; }

        /// <summary>
        /// Only records the entered address; nothing here validates or contacts it.
        /// </summary>
        private void btnLogin_Click(object sender, System.EventArgs e)
        {
            this.BaseWebAddress = this.txtURL.Text;
        }

        /// <summary>
        /// Enabled uses a blue button with white text; disabled falls back to system colours.
        /// </summary>
        private void EnableLoginButton(bool enabled)
        {
            this.btnLogin.Enabled = enabled;
            if (enabled)
            {
                this.btnLogin.BackColor = Color.RoyalBlue;
                this.btnLogin.FlatAppearance.BorderColor = Color.RoyalBlue;
                this.btnLogin.ForeColor = Color.White;
            }
            else
            {
                this.btnLogin.BackColor = SystemColors.Control;
                this.btnLogin.FlatAppearance.BorderColor = SystemColors.WindowText;
                this.btnLogin.ForeColor = SystemColors.WindowText;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
