using System.Windows.Forms;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The client's message box.
    /// </summary>
    public static class iwMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }

        /// <summary>
        /// The text with an OK button, under the client's name.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text, Common.Properties.LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The message box in front of the owner window (none when it is null).
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        /// <summary>
        /// Asks with buttons of the given texts: Yes (when showYes), No (when showNo) and Cancel.
        /// </summary>
        public static DialogResult Show(string text, bool showYes, string yesText, bool showNo, string noText)
        {
            return Show(text, showYes, yesText, showNo, noText, true, Common.Properties.LocalizableResources.btnCancel);
        }

        /// <summary>
        /// Asks with buttons of the given texts: Yes, No and Cancel, each when shown; closing the
        /// box answers Cancel.
        /// </summary>
        public static DialogResult Show(string text, bool showYes, string yesText, bool showNo, string noText, bool showCancel, string cancelText)
        {
            using (var form = new Form { Text = Common.Properties.LocalizableResources._WELDAVO_NORMAL, FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                panel.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0) });
                var buttons = new FlowLayoutPanel { AutoSize = true };
                void Add(bool shown, string label, DialogResult result)
                {
                    if (shown)
                        buttons.Controls.Add(new Button { Text = label, DialogResult = result, AutoSize = true });
                }
                Add(showYes, yesText, DialogResult.Yes);
                Add(showNo, noText, DialogResult.No);
                Add(showCancel, cancelText, DialogResult.Cancel);
                panel.Controls.Add(buttons);
                form.Controls.Add(panel);
                DialogResult answer = form.ShowDialog();
                return answer == DialogResult.Yes || answer == DialogResult.No ? answer : DialogResult.Cancel;
            }
        }
    }
}
