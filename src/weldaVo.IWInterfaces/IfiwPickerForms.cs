using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The dialog that picks a location (folder or workspace).
    /// </summary>
    public interface IfiwBrowseForm : IfiwForm
    {
        bool Multiselect { get; set; }
    }

    /// <summary>
    /// The dialog that picks documents to open.
    /// </summary>
    public interface IfiwFileOpenForm : IfiwForm
    {
        bool Multiselect { get; set; }
    }

    /// <summary>
    /// The dialog that picks where a new document is saved and gives its profile.
    /// </summary>
    public interface IfiwFileSaveForm : IfiwForm
    {
        string SavedFileName { get; set; }

        /// <summary>
        /// The profile (JSON) the new document starts from.
        /// </summary>
        string StartingProfile { get; set; }

        string FolderType { get; set; }
    }

    /// <summary>
    /// The dialog that gives the profile of a new version of a document.
    /// </summary>
    public interface IfiwNewVersionForm : IfiwForm
    {
        /// <summary>
        /// The document: its id on the server, or its file in local mode.
        /// </summary>
        string DocID { get; set; }

        /// <summary>
        /// True to show the dialog from the local copy of the web application, without a server.
        /// </summary>
        bool LocalMode { get; set; }

        ArrayList DocumentTypeFilters { get; set; }

        int SelectedType { get; set; }

        string StartingProfile { get; set; }

        /// <summary>
        /// The action the user chose: -1 cancel, 1 pick another document, else save.
        /// </summary>
        int FormSelectedAction { get; }

        /// <summary>
        /// What the page returned (the new version's profile), as JSON.
        /// </summary>
        string OutputParamsAsJSON { get; }
    }

    /// <summary>
    /// A dialog with a task-pane page of a document (versions, properties).
    /// </summary>
    public interface IfiwCommonDocumentForm : IfiwForm
    {
        /// <summary>
        /// What the page asked for (open a version, an edited profile), as JSON.
        /// </summary>
        string DocumentOutputParameters { get; }
    }

    /// <summary>
    /// The dialog that hosts the control synchronizing offline documents.
    /// </summary>
    public interface IfiwSyncOfflineForm : IfiwForm
    {
        Size ClientSize { get; set; }

        Size Size { get; set; }

        Point Location { get; set; }

        bool IsDisposed { get; }

        DialogResult DialogResult { get; set; }
    }
}
