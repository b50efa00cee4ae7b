using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using weldaVo.IWInterfaces;

namespace iwForms
{
    /// <summary>
    /// One row of the e-mail rename form: the e-mail's name as it came, and a box for the name it
    /// gets, which is kept in the bound data's CurrentValue. SetError marks an empty name.
    /// </summary>
    public class WEmailRenameControl : UserControl
    {
        private readonly Label _initialLabel = new Label { AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(0, 2, 0, 2) };
        private readonly TextBox _textBox = new TextBox { Dock = DockStyle.Top };
        private readonly ErrorProvider _error = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        private IWEmailRenameData _data;

        public WEmailRenameControl()
        {
            AutoSize = true;
            Padding = new Padding(4, 2, 20, 2);
            Controls.Add(_textBox);
            Controls.Add(_initialLabel);
            _textBox.TextChanged += TextBox_TextChanged;
        }

        public WEmailRenameControl(IWEmailRenameData data) : this()
        {
            BindingControl(data);
        }

        /// <summary>
        /// Shows the data's names; what the user types goes to data.CurrentValue. Without an
        /// initial name (the group row) only the box shows.
        /// </summary>
        public void BindingControl(IWEmailRenameData data)
        {
            _data = data;
            _initialLabel.Text = data?.InitialValue ?? string.Empty;
            _initialLabel.Visible = !string.IsNullOrEmpty(_initialLabel.Text);
            _textBox.Text = data?.CurrentValue ?? string.Empty;
            _textBox.AccessibleName = _initialLabel.Text;
        }

        /// <summary>
        /// The name in the box.
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get => _textBox.Text;
            set => _textBox.Text = value;
        }

        /// <summary>
        /// Marks the box as wrong (an empty name) or clears the mark.
        /// </summary>
        public void SetError(bool error)
        {
            _error.SetError(_textBox, error ? weldaVo.Common.Properties.LocalizableResources.RENAME : string.Empty);
            _textBox.BackColor = error ? Color.MistyRose : SystemColors.Window;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _textBox.Focus();
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (_data != null)
            {
                _data.CurrentValue = _textBox.Text;
            }
            if (!string.IsNullOrWhiteSpace(_textBox.Text))
            {
                SetError(false);
            }
            OnTextChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _error.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
