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
    }
}
