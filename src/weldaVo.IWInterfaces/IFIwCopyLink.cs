using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface for copy link form.
    /// </summary>
    public interface IFIwCopyLink : IfiwForm
    {
        /// <summary>
        /// Gets or sets whether to enable Accessibility.
        /// </summary>
        bool EnableAccessibility { get; set; }

        /// <summary>
        /// Gets or sets the link information.
        /// </summary>
        string LinkInfo { get; set; }

        /// <summary>
        /// Gets or sets the form minimum visible time(ms).
        /// </summary>
        int FormVisibleMinimumTime { get; set; }

        /// <summary>
        /// Displays the form as a modeless dialog box with a cancel button and with the specified owner.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        bool ShowModelessForm(IWin32Window owner);

        /// <summary>
        /// Displays the form as a modeless dialog box with a cancel button.
        /// </summary>
        void ShowModelessForm();
    }
}
