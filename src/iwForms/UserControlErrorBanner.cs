using System;
using System.Drawing;
using System.Windows.Forms;
using iwForms.Properties;

namespace iwForms
{
    /// <summary>
    /// The banner a picker dialog shows over the top of its browser when the page fails: a warning
    /// sign, the message, Refresh and Copy-details buttons, and a close button. Its buttons only
    /// raise their requests.
    /// </summary>
    public class UserControlPickerErrorBanner : UserControl, IUserControlErrorBanner
    {
        private readonly PictureBox _icon = new PictureBox { SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Left, Width = 28 };
        private readonly Label _message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, WrapContents = false, Padding = new Padding(0, 4, 0, 0) };
        private readonly Button _refresh = new Button { AutoSize = true };
        private readonly Button _copy = new Button { AutoSize = true };
        private readonly Button _close = new Button { FlatStyle = FlatStyle.Flat, Size = new Size(28, 24), Text = "\u00D7", AccessibleName = "Close" };

        public event EventHandler RequestRefresh;
        public event EventHandler RequestClose;
        public event EventHandler RequestCopyToClipboard;

        protected UserControlPickerErrorBanner()
        {
            Dock = DockStyle.Top;
            Height = 36;
            BackColor = Color.FromArgb(255, 244, 206);
            _icon.Image = new Icon(Resources.Warn, SystemInformation.SmallIconSize).ToBitmap();
            _close.FlatAppearance.BorderSize = 0;
            _buttons.Controls.AddRange(new Control[] { _refresh, _copy, _close });
            Controls.Add(_message);
            Controls.Add(_icon);
            Controls.Add(_buttons);
            _refresh.Click += (s, e) => RequestRefresh?.Invoke(this, EventArgs.Empty);
            _copy.Click += (s, e) => RequestCopyToClipboard?.Invoke(this, EventArgs.Empty);
            _close.Click += (s, e) => RequestClose?.Invoke(this, EventArgs.Empty);
        }

        public static IUserControlErrorBanner CreateInstance() => new UserControlPickerErrorBanner();

        public Control AsControl()
        {
            // Shown above the browser, which fills the rest of the host.
            BringToFront();
            return this;
        }

        public string RefreshButtonCaption
        {
            get => _refresh.Text;
            set => _refresh.Text = value;
        }

        public string CopyClipboardButtonCaption
        {
            get => _copy.Text;
            set => _copy.Text = value;
        }

        public string ErrorBannerMessage
        {
            get => _message.Text;
            set => _message.Text = value;
        }
    }

    /// <summary>
    /// The error banner of a narrow pane: the message over its own line, the buttons below it.
    /// </summary>
    public class UserControlPaneErrorBanner : UserControlPickerErrorBanner
    {
        private UserControlPaneErrorBanner()
        {
            Height = 72;
            foreach (Control control in Controls)
            {
                if (control is FlowLayoutPanel buttons)
                {
                    buttons.Dock = DockStyle.Bottom;
                }
            }
        }

        public static new IUserControlErrorBanner CreateInstance() => new UserControlPaneErrorBanner();
    }
}
