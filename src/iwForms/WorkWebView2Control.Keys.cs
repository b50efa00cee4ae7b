using System.Windows.Forms;

namespace iwForms
{
    public partial class WorkWebView2Control
    {
        /// <summary>
        /// The modifier keys (Ctrl, Shift, Alt) held down now.
        /// </summary>
        protected static Keys ModifierKeys => Control.ModifierKeys;
    }
}
