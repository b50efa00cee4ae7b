using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// What a caller asks of a picker form: its caption, actions, the objects it lets the user
    /// pick and where it starts.
    /// </summary>
    public interface IWBaseFormProperties
    {
        string Caption { get; set; }

        /// <summary>
        /// The actions as "label@id" entries.
        /// </summary>
        ArrayList Actions { get; set; }

        IWEnumSelectionType SelectionType { get; set; }

        IWEnumObjectSelectionType SelectableWObjectType { get; set; }

        bool ShowServerList { get; set; }

        string StartingLocation { get; set; }

        /// <summary>
        /// A folder or workspace to start in; it wins over StartingLocation.
        /// </summary>
        IWObject StartObject { get; set; }

        /// <summary>
        /// False to build the form without showing it.
        /// </summary>
        bool UIMode { get; set; }
    }

    /// <summary>
    /// The properties of a form that saves a document (a new document or a new version).
    /// </summary>
    public interface IWBaseSaveFormProperties : IWBaseFormProperties
    {
        /// <summary>
        /// The type filters as "label|types@index" entries.
        /// </summary>
        ArrayList SaveTypeFilters { get; set; }

        int TypeFilterIndex { get; set; }

        /// <summary>
        /// The profile the saved document starts from.
        /// </summary>
        IWDocument PreSaveDocProfile { get; set; }

        string Comments { get; set; }

        string FolderType { get; set; }
    }

    /// <summary>
    /// The properties of the save form.
    /// </summary>
    public interface IWSaveFormProperties : IWBaseSaveFormProperties
    {
        string SaveFileName { get; set; }

        /// <summary>
        /// An extra button ("label@id") beside the save action.
        /// </summary>
        string NewButton { get; set; }

        /// <summary>
        /// The local file being saved.
        /// </summary>
        string LocalFileName { get; set; }
    }

    /// <summary>
    /// The properties of the new-version form.
    /// </summary>
    public interface IWVersionFormProperties : IWBaseSaveFormProperties
    {
    }

    /// <summary>
    /// The properties of the open form.
    /// </summary>
    public interface IWOpenFormProperties : IWBaseFormProperties
    {
        ArrayList DocumentTypeFilters { get; set; }

        int SelectedFilterIndex { get; set; }
    }

    /// <summary>
    /// What a picker form returned when it closed.
    /// </summary>
    public interface IWFormReturnResults
    {
        /// <summary>
        /// The id of the action the user chose; -1 when the form was cancelled.
        /// </summary>
        int SelectedActionID { get; set; }

        IWObjects SelectedWObjects { get; set; }

        IWObject ParentObject { get; set; }

        string SelectedObjectsAsJson { get; set; }

        string SelectedFileParentID { get; set; }

        string SavedFileName { get; set; }

        string OutputParamsAsJson { get; set; }

        int SelectedFilterIndex { get; set; }

        /// <summary>
        /// The server the objects were picked on, when the picker names it.
        /// </summary>
        string SelectedServerName { get; set; }
    }
}
