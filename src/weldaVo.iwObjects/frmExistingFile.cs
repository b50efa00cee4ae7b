/*
 * Builds a fixed dialog that stacks two message labels, two radio choices and an OK/Cancel row
 * from top to bottom, and reports which choice was picked. The constructor is private, so callers
 * get the dialog from CreateInstance as IfrmExistingFile, set its four texts, and read SelectedIdx
 * after it closes. The labels wrap at 440 pixels, and the form grows or shrinks to fit its
 * content. WSaveFileDialog passes its properties to one SaveFileDialog that it owns and frees on
 * Dispose.
 */
using System.Drawing;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Asks what to do with a file already where a document is to be downloaded: what happened,
    /// what to do, and two choices (the first picked at the start); OK or Cancel.
    /// </summary>
    public class frmExistingFile : Form, IfrmExistingFile
    {
        private readonly Label _display = new Label { AutoSize = true, MaximumSize = new Size(440, 0) };
        private readonly Label _toDo = new Label { AutoSize = true, MaximumSize = new Size(440, 0) };
        /// <summary>
        /// The first choice starts checked. Both radio buttons share one parent panel, so checking
        /// one unchecks the other.
        /// </summary>
        private readonly RadioButton _button1 = new RadioButton { AutoSize = true, Checked = true };
        private readonly RadioButton _button2 = new RadioButton { AutoSize = true };

        public static IfrmExistingFile CreateInstance() => new frmExistingFile();

        private frmExistingFile()
        {
            Text = LocalizableResources._WELDAVO_NORMAL;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Because the button has a DialogResult, pressing it closes a modal form with that
            // result.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = LocalizableResources.btnCancel, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
            panel.Controls.AddRange(new Control[] { _display, _toDo, _button1, _button2, buttons });
            Controls.Add(panel);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string DisplayText { get => _display.Text; set => _display.Text = value; }

        public string ToDoText { get => _toDo.Text; set => _toDo.Text = value; }

        public string rbButton1Text { get => _button1.Text; set => _button1.Text = value; }

        public string rbButton2Text { get => _button2.Text; set => _button2.Text = value; }

        /// <summary>
        /// Returns 1 when the second choice is checked and 0 otherwise, so it stays 0 unless the
        /// user switches.
        /// </summary>
        public int SelectedIdx => _button2.Checked ? 1 : 0;
    }

    /// <summary>
    /// The save dialog of the client: the system's, over the window given.
    /// </summary>
    public class WSaveFileDialog : System.IDisposable
    {
        private readonly SaveFileDialog _dialog = new SaveFileDialog();

        public string InitialDirectory { get => _dialog.InitialDirectory; set => _dialog.InitialDirectory = value; }

        public string DefaultExt { get => _dialog.DefaultExt; set => _dialog.DefaultExt = value; }

        public string Filter { get => _dialog.Filter; set => _dialog.Filter = value; }

        public string FileName { get => _dialog.FileName; set => _dialog.FileName = value; }

        public bool CheckPathExists { get => _dialog.CheckPathExists; set => _dialog.CheckPathExists = value; }

        /// <summary>
        /// SaveFileDialog counts filters from 1, so the first filter pair gives 1.
        /// </summary>
        public int FilterIndex => _dialog.FilterIndex;

        public DialogResult ShowDialog(IWin32Window owner) => _dialog.ShowDialog(owner);

        public void Dispose() => _dialog.Dispose();
    }
}
