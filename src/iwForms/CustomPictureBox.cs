using System.Windows.Forms;

namespace iwForms
{
    /// <summary>
    /// A picture that acts as a button: screen readers announce it as a push button.
    /// </summary>
    public class CustomPictureBox : PictureBox
    {
        public CustomPictureBox()
        {
            AccessibleRole = AccessibleRole.PushButton;
        }
    }
}
