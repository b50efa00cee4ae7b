using System.Collections;
using weldaVo.IWInterfaces;

namespace iwForms
{
    /// <summary>
    /// The kind of the object a picker starts in, as baseBrowseForm.SetStartObject takes it. A
    /// folder or tab starts as a folder, any other container (a workspace) as a workspace.
    /// </summary>
    public enum iwFormWstype
    {
        iwws_type_document = 0,
        iwws_type_folder = 1,
        iwWorkspace = 1,
        iwTab = 1,
        iwws_type_wsdoc = 2,
        iwEmail = 2,
    }

    /// <summary>
    /// The picker dialogs (open, save, browse): what the page is given before it opens and what it
    /// returned when it closed.
    /// </summary>
    public interface IfbaseBrowseForm : IfbaseWebForm, IWForm
    {
        /// <summary>
        /// True to show the picker from the local copy of the web application, without a server.
        /// </summary>
        bool LocalMode { get; set; }

        ArrayList AllowedSelectionTypes { get; set; }

        ArrayList Actions { get; set; }

        ArrayList Buttons { get; set; }

        ArrayList DocumentTypeFilters { get; set; }

        /// <summary>
        /// The index of the selected type filter, as text.
        /// </summary>
        string SelectedType { get; set; }

        string BrowseStartingLocation { get; set; }

        void SetStartObject(iwFormWstype ws_type, string id, string library = null);

        int FormSelectedAction { get; }

        IWObjects SelectedWObjects { get; }

        IWObject ParentObject { get; }

        string SelectedObjectsAsJson { get; }

        string ParentID { get; }

        string OutputParamsAsJson { get; }

        string ReturnedProfile { get; }
    }
}
