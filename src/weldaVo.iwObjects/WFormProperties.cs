/*
 * Plain property holders with no logic of their own. A caller fills WBaseFormProperties, or the
 * save or open kind that adds type filters and a chosen index, to set up a picker form. The form
 * hands back a WFormReturnResults with its choice, both as objects and as JSON text, along with
 * the server, filter index and file name chosen.
 */
using System.Collections;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// What a caller asks of a picker form; see IWBaseFormProperties.
    /// </summary>
    public class WBaseFormProperties : IWBaseFormProperties
    {
        public string Caption { get; set; }

        public ArrayList Actions { get; set; }

        public IWEnumSelectionType SelectionType { get; set; }

        /// <summary>
        /// Documents unless the caller picks another kind.
        /// </summary>
        public IWEnumObjectSelectionType SelectableWObjectType { get; set; } = IWEnumObjectSelectionType.Document;

        /// <summary>
        /// True by default, like UIMode; only setting it to false turns it off.
        /// </summary>
        public bool ShowServerList { get; set; } = true;

        public string StartingLocation { get; set; }

        public IWObject StartObject { get; set; }

        public bool UIMode { get; set; } = true;
    }

    /// <summary>
    /// The properties of the save form.
    /// </summary>
    public class WSaveFormProperties : WBaseFormProperties, IWSaveFormProperties
    {
        /// <summary>
        /// Null until set, like every list and text property in this file.
        /// </summary>
        public ArrayList SaveTypeFilters { get; set; }

        public int TypeFilterIndex { get; set; }

        public IWDocument PreSaveDocProfile { get; set; }

        public string Comments { get; set; }

        public string FolderType { get; set; }

        public string SaveFileName { get; set; }

        public string NewButton { get; set; }

        public string LocalFileName { get; set; }
    }

    /// <summary>
    /// The properties of the open form.
    /// </summary>
    public class WOpenFormProperties : WBaseFormProperties, IWOpenFormProperties
    {
        public ArrayList DocumentTypeFilters { get; set; }

        public int SelectedFilterIndex { get; set; }
    }

    /// <summary>
    /// What a picker form returned; see IWFormReturnResults.
    /// </summary>
    public class WFormReturnResults : IWFormReturnResults
    {
        public int SelectedActionID { get; set; }

        public IWObjects SelectedWObjects { get; set; }

        public IWObject ParentObject { get; set; }

        /// <summary>
        /// Nothing here keeps this text in step with SelectedWObjects; each is set on its own.
        /// </summary>
        public string SelectedObjectsAsJson { get; set; }

        public string SelectedFileParentID { get; set; }

        public string SavedFileName { get; set; }

        public string OutputParamsAsJson { get; set; }

        public int SelectedFilterIndex { get; set; }

        public string SelectedServerName { get; set; }
    }
}
