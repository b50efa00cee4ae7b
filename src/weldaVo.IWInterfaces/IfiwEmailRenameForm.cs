using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface for email rename form.
    /// </summary>
    public interface IfiwEmailRenameForm : IfiwForm
    {
        /// <summary>
        /// Gets or sets the max number of emails that user can rename.
        /// </summary>
        int MaxCount { get; set; }
        
        /// <summary>
        /// Get or sets the data source for data binding.
        /// </summary>
        object DataSource { get; set; }

        /// <summary>
        /// Gets or sets whether the group is selected.
        /// </summary>
        bool IsGroupSelected { get; set; }
    }
}
