/*
 * Configures a form object of type IfiwForm, shows it under a parent window and gathers what the
 * user chose into a WFormReturnResults. A subclass's CreateForm builds the form and the server
 * list. The form is held in one field exposed as IWForm, which every other method reads, so it
 * must be assigned before the setters or DisplayForm have any effect. The setters probe the form
 * with as-casts for narrower interfaces (browse, web, file save, new version) and configure only
 * what it implements. DisplayForm shows the form, then GetResponsePostFormClosed reads the
 * selection, action, filter index and output JSON back through the same interfaces.
 */
using System;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IFormReturnResults = weldaVo.IWInterfaces.IWFormReturnResults;

namespace iwForms
{
    public abstract class WBaseFormBuilder
    {
        /// <summary>
        /// Form instance shared by all members. It is null until IWForm is set, and while it is
        /// null the public methods either return null or do nothing.
        /// </summary>
        private IfiwForm _ifiwForm;

        /// <summary>
        /// Implementations build the form for the given server and properties and return it. They
        /// also hand back through serverList the list that the caller later passes to DisplayForm
        /// and SetFormCaption.
        /// </summary>
        public abstract IfiwForm CreateForm(IWWeldaVoServer server,
            IWBaseFormProperties properties, out IWFormServerList serverList);

        protected WBaseFormBuilder()
        {
            _ifiwForm = null;
        }

        /// <summary>
        /// Display a browse form that has been created
        /// </summary>
        /// <param name="hWnd">Parent window handle</param>
        /// <param name="serverList">List of servers involved in the form</param>
        /// <returns></returns>
        public IFormReturnResults DisplayForm(object hWnd, IWFormServerList serverList)
        {
            // With no form there is nothing to show, so the caller gets null rather than an empty
            // result, as GetResponsePostFormClosed also does.
            if (_ifiwForm == null)
            {
                return null;
            }
            //Enable WinForms UI
            using (new EnableThemingInScope(true))
            {
                // GetAppWindow turns the raw handle into an owner, which is null for a null or
                // zero handle. Results are read only after ShowForm returns and the theming scope
                // has been disposed.
                _ifiwForm.ShowForm(GetAppWindow(hWnd));
            }
            return GetResponsePostFormClosed(serverList);
        }

        public void CheckFormMode(IWWeldaVoServer server)
        {
            // Local cache mode is switched on when there is no server or its connection is
            // anything but normal. A browse form is tried first, and a new-version form only when
            // the form is not a browse form. With a normal connection LocalMode is left as it is.
            if ((server == null) || (server.IsConnected != IWEnumConnectionMode.iwConnectionNormal))
            {
                var form = IWForm as IfbaseBrowseForm;
                if (form != null)
                {
                    // Use local cache only mode
                    form.LocalMode = true;
                }
                else
                {
                    var iwForm = IWForm as IfiwNewVersionForm;
                    if (iwForm != null)
                    {
                        // Use local cache only mode
                        iwForm.LocalMode = true;
                    }
                }
            }
        }

        /// <summary>
        /// Set browse form title
        /// </summary>
        /// <param name="server">current server</param>
        /// <param name="properties">browse form properties</param>
        /// <param name="frmServerLst">Forms server list</param>
        public void SetFormCaption(IWWeldaVoServer server, IWBaseFormProperties properties, IWFormServerList frmServerLst)
        {
            // A missing server or missing properties leaves the caption untouched, including on a
            // web form.
            if ((server == null) || (properties == null))
            {
                return;
            }

            var orgFormTitle = properties.Caption;

            //apply caption suffix only if a caption is specified
            if (!String.IsNullOrEmpty(orgFormTitle) && server.IsConnected == IWEnumConnectionMode.iwConnectionNormal && frmServerLst != null)
            {
                // The suffix is added only when there is more than one server. A null servers
                // array makes ?.Length null, and null > 1 is false. Example: caption "Open" with
                // two servers and Display_name "S1" becomes "Open [S1]".
                if (frmServerLst.servers?.Length > 1)
                {
                    orgFormTitle = $"{orgFormTitle} [{server.Display_name}]";
                }
            }

            // Only web forms receive the caption. It is written even when it is null or empty,
            // which replaces whatever text the form had.
            var webForm = IWForm as IfbaseWebForm;
            if (webForm != null)
            {
                webForm.FormText = orgFormTitle;
            }
        }

        /// <summary>
        /// set the input parameters for the browse form builder
        /// </summary>
        /// <param name="value">common form properties</param>
        public void SetCommonFormProperties(IWBaseFormProperties value)
        {
            // Both a form and properties are required. The browse and web sections below are
            // independent, so a form that implements both interfaces gets both.
            if ((_ifiwForm == null) || (value == null))
            {
                return;
            }

            IfbaseBrowseForm form;
            if ((form = _ifiwForm as IfbaseBrowseForm) != null)
            {
                // GetSelectableType returns null when SelectableWObjectType is
                // iwSelection_RESERVED, and that null is assigned as is.
                form.AllowedSelectionTypes = GetSelectableType(value.SelectableWObjectType);

                // A null Actions list leaves the form's existing actions in place.
                if (value.Actions != null)
                {
                    form.Actions = value.Actions;
                }

                // A StartObject that is an IWFolder takes precedence. StartingLocation is used
                // only when there is no such folder and the string is non-empty.
                IWFolder startObj = value.StartObject as IWFolder;
                if (startObj != null)
                {
                    form.SetStartObject(GetFormWSType(startObj), startObj.ID, startObj.Database);
                }
                else if (!String.IsNullOrEmpty(value.StartingLocation))
                {
                    form.BrowseStartingLocation = value.StartingLocation;
                }
            }

            IfbaseWebForm webForm;
            if ((webForm = _ifiwForm as IfbaseWebForm) != null)
            {
                webForm.UIMode = value.UIMode;
            }
        }

        /// <summary>
        /// Properties that are not save properties are ignored. Filters are set first, then the
        /// starting profile. Because the file save branch returns, a form that implements both
        /// IfiwFileSaveForm and IfiwNewVersionForm gets only the file save branch.
        /// </summary>
        public void SetBaseSaveFormProperties(IWWeldaVoServer server, IWBaseFormProperties properties)
        {
            IWBaseSaveFormProperties saveProperties = properties as IWBaseSaveFormProperties;
            if (saveProperties == null)
            {
                return;
            }

            SetDocumentTypeFilters(server, saveProperties);

            IfiwFileSaveForm fileSaveForm;
            if ((fileSaveForm = IWForm as IfiwFileSaveForm) != null)
            {
                // No options object is passed. The starting profile is derived from the server,
                // the pre-save profile and the comments.
                fileSaveForm.StartingProfile = WDocProfileManager.GetStartingProfileForNewDoc(
                    server, saveProperties.PreSaveDocProfile, null /*IWOptions*/, saveProperties.Comments);
                fileSaveForm.FolderType = saveProperties.FolderType;
                return;
            }
            IfiwNewVersionForm newVersionForm;
            if ((newVersionForm = IWForm as IfiwNewVersionForm) != null)
            {
                newVersionForm.StartingProfile = WDocProfileManager.GetStartingProfileForNewDoc(
                    server, saveProperties.PreSaveDocProfile, null /*IWOptions*/, saveProperties.Comments);
            }
        }

        /// <summary>
        /// Explicit SaveTypeFilters are applied first. Then, when a pre-save profile exists and the
        /// form's filter list is empty, a single filter is built from that profile's extension.
        /// </summary>
        private void SetDocumentTypeFilters(IWWeldaVoServer server, IWBaseSaveFormProperties saveProperties)
        {
            if (saveProperties.SaveTypeFilters?.Count > 0)
            {
                var browseForm = IWForm as IfbaseBrowseForm;
                if (browseForm != null)
                {
                    browseForm.DocumentTypeFilters = saveProperties.SaveTypeFilters;
                    // The index is checked against the list just assigned, and an out-of-range
                    // index leaves SelectedType unchanged. The browse form takes the index as a
                    // string, the new-version form as an int.
                    if (saveProperties.TypeFilterIndex >= 0 && saveProperties.TypeFilterIndex < browseForm.DocumentTypeFilters.Count)
                    {
                        browseForm.SelectedType = saveProperties.TypeFilterIndex.ToString();
                    }
                }
                else
                {
                    var saveForm = IWForm as IfiwNewVersionForm;
                    if (saveForm != null)
                    {
                        saveForm.DocumentTypeFilters = saveProperties.SaveTypeFilters;
                        if (saveProperties.TypeFilterIndex >= 0 && saveProperties.TypeFilterIndex < saveForm.DocumentTypeFilters.Count)
                        {
                            saveForm.SelectedType = saveProperties.TypeFilterIndex;
                        }
                    }
                }
            }

            if (saveProperties.PreSaveDocProfile != null)
            {
                var browseForm = IWForm as IfbaseBrowseForm;
                var saveForm = IWForm as IfiwNewVersionForm;
                // The fallback runs only when the form's filter list exists and is empty. A null
                // list makes ?.Count == 0 false, so nothing is added.
                if ((((browseForm != null) && (browseForm.DocumentTypeFilters?.Count == 0))) ||
                    (((saveForm != null) && (saveForm.DocumentTypeFilters?.Count == 0))))
                {
                    string docType = saveProperties.PreSaveDocProfile.DocExtension;
                    if (!String.IsNullOrEmpty(docType))
                    {
                        // The extension is looked up in the server's type mapping. When a match is
                        // found, the Type of the caller's pre-save profile is overwritten, and the
                        // mapped ID replaces the extension in the filter.
                        IWAppType apptype = server?.TypesMapping?.ItemByApp_Extension(docType);
                        //try to set the same application type as save type to be consistent with native dialog
                        if (apptype != null)
                        {
                            saveProperties.PreSaveDocProfile.Type = apptype.ID;
                            docType = apptype.ID;
                        }
                    }

                    if (!String.IsNullOrEmpty(docType))
                    {
                        // Filter entries have the form "type@index". Example: a mapped ID "ABC"
                        // gives the single entry "ABC@0", selected as index 0. Without a mapping,
                        // the raw extension is used in place of the ID.
                        var filter = new System.Collections.ArrayList() { $"{docType}@0" };
                        if (browseForm != null)
                        {
                            browseForm.DocumentTypeFilters = filter;
                            browseForm.SelectedType = "0";
                        }
                        else
                        {
                            // The condition above ensures that saveForm is non-null whenever
                            // browseForm is null here.
                            saveForm.DocumentTypeFilters = filter;
                            saveForm.SelectedType = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Folder and subfolder map to iwWorkspace, and tab maps to iwTab. Any other ObjectType
        /// falls through to iwEmail.
        /// </summary>
        private iwFormWstype GetFormWSType(IWFolder folder)
        {
            switch (folder.ObjectType)
            {
                case WSTypes.wsFolder:
                case WSTypes.wsSubFolder:
                    return iwFormWstype.iwWorkspace;
                case WSTypes.wsTab:
                    return iwFormWstype.iwTab;
                default:
                    return iwFormWstype.iwEmail;
            }
        }

        /// <summary>
        /// Browse form that has been created
        /// </summary>
        public IfiwForm IWForm
        {
            get { return _ifiwForm; }
            set { _ifiwForm = value; }
        }

        /// <summary>
        /// Convert a hWnd handle to IWin32Window type
        /// </summary>
        /// <param name="hWnd">Handle to windows</param>
        /// <returns>IWin32Window type</returns>
        private IWin32Window GetAppWindow(object hWnd)
        {
            IWin32Window WndHandle = null;
            try
            {
                // The unboxing cast to IntPtr throws when hWnd holds any other type. That is
                // swallowed and null is returned, so ShowForm then receives a null owner.
                if (hWnd != null && (IntPtr)hWnd != IntPtr.Zero)
                {
                    WndHandle = new WindowToken((IntPtr)hWnd);
                }
            }
            catch
            {
                //non-fatal
            }

            return WndHandle;
        }

        /// <summary>
        /// Builds the list of type names the browse form may select from a flags value. Each flag
        /// is tested by masking and comparing against the whole flag, so a combined flag such as
        /// iwSelection_DOCUMENT_ANY matches only when all of its bits are set. A match adds both
        /// the item name and its shortcut name. Example: WORKSPACE | EMAIL gives ["workspace",
        /// "email"]. iwSelection_RESERVED returns null, while a value with none of the tested bits
        /// returns an empty list.
        /// </summary>
        private System.Collections.ArrayList GetSelectableType(IWEnumObjectSelectionType selectableType)
        {
            System.Collections.ArrayList selectableWSType = null;
            const string TYPE_WORKSPACE = "workspace";
            const string TYPE_TAB = "tab";
            const string TYPE_DOCUMENT = "document";
            const string TYPE_DOCUMENT_SHORTCUT = "document_shortcut";
            const string TYPE_EMAIL = "email";
            const string TYPE_FOLDER = "folder";
            const string TYPE_FOLDER_SHORTCUT = "folder_shortcut";
            if (selectableType != IWEnumObjectSelectionType.iwSelection_RESERVED)
            {
                selectableWSType = new System.Collections.ArrayList();
                if ((selectableType & IWEnumObjectSelectionType.iwSelection_WORKSPACE) ==
                    IWEnumObjectSelectionType.iwSelection_WORKSPACE)
                {
                    selectableWSType.Add(TYPE_WORKSPACE);
                }

                if ((selectableType & IWEnumObjectSelectionType.iwSelection_TAB) ==
                    IWEnumObjectSelectionType.iwSelection_TAB)
                {
                    selectableWSType.Add(TYPE_TAB);
                }

                if ((selectableType & IWEnumObjectSelectionType.iwSelection_DOCUMENT_ANY) ==
                    IWEnumObjectSelectionType.iwSelection_DOCUMENT_ANY)
                {
                    selectableWSType.Add(TYPE_DOCUMENT);
                    selectableWSType.Add(TYPE_DOCUMENT_SHORTCUT);
                }

                if ((selectableType & IWEnumObjectSelectionType.iwSelection_EMAIL) ==
                    IWEnumObjectSelectionType.iwSelection_EMAIL)
                {
                    selectableWSType.Add(TYPE_EMAIL);
                }

                if ((selectableType & IWEnumObjectSelectionType.iwSelection_FOLDER_ANY) ==
                    IWEnumObjectSelectionType.iwSelection_FOLDER_ANY)
                {
                    selectableWSType.Add(TYPE_FOLDER);
                    selectableWSType.Add(TYPE_FOLDER_SHORTCUT);
                }
            }

            return selectableWSType;
        }

        /// <summary>
        /// Results are read from whichever interfaces the form implements, and fields for
        /// interfaces it lacks stay null. DisplayForm calls this after ShowForm returns.
        /// </summary>
        public IFormReturnResults GetResponsePostFormClosed(IWFormServerList serverList)
        {
            if (_ifiwForm == null)
            {
                return null;
            }

            var dResult = new WFormReturnResults()
            {
                SelectedActionID = GetSelectedActionID(),
                SelectedWObjects = (_ifiwForm as IfbaseBrowseForm)?.SelectedWObjects,
                ParentObject = (_ifiwForm as IfbaseBrowseForm)?.ParentObject,
                SelectedObjectsAsJson = (_ifiwForm as IfbaseBrowseForm)?.SelectedObjectsAsJson,
                SelectedFileParentID = (_ifiwForm as IfbaseBrowseForm)?.ParentID,
                SavedFileName = (_ifiwForm as IfiwFileSaveForm)?.SavedFileName,
                OutputParamsAsJson = GetOutputParamsAsJson(),
                SelectedFilterIndex = GetSelectedFilterIdx()
            };
            Log.Debug("SelectedObjectsAsJson: " + dResult.SelectedObjectsAsJson);
            //For MIGRATE LONGFORM MODE, to trigger the deserializaion of WSObjects
            if (dResult.SelectedWObjects == null && !string.IsNullOrEmpty(dResult.SelectedObjectsAsJson) && dResult.SelectedObjectsAsJson != "{}")
            {
                // The JSON "{}" counts as no selection. Deserialization uses the list's current
                // server, or null when no list was passed.
                dResult.SelectedWObjects = new WObjects(dResult.SelectedObjectsAsJson, serverList?.current_server);
            }
            // When the action is not numeric (index 0; cancel stays -1), the number after the first "@" of the first action is
            // used. For example, "Open@5" gives 5. The entry must be a string and the suffix
            // numeric, or the conversion throws. A missing "@" or a leading "@" leaves the ID
            // unchanged.
            if (dResult.SelectedActionID == 0)
            {
                var browseForm = (_ifiwForm as IfbaseBrowseForm);
                if ((browseForm != null) && (browseForm.Actions != null) && browseForm.Actions.Count > 0)
                {
                    string id = browseForm.Actions[0] as string;
                    int pos = id.IndexOf("@");
                    if (pos > 0)
                    {
                        id = id.Substring(pos + 1);
                        dResult.SelectedActionID = (int)Convert.ChangeType(id, typeof(int));
                    }
                }
            }
            return dResult;
        }

        /// <summary>
        /// Browse forms hold the filter index as a string, which is parsed here, and a non-numeric
        /// string makes Convert throw. An empty string gives 0, as does a form of neither type.
        /// </summary>
        private int GetSelectedFilterIdx()
        {
            var browseForm = (_ifiwForm as IfbaseBrowseForm);
            if (browseForm != null)
            {
                if (!string.IsNullOrEmpty(browseForm.SelectedType))
                {
                    return (int) Convert.ChangeType(browseForm.SelectedType, typeof(int));
                }
            }
            else
            {
                var nvForm = _ifiwForm as IfiwNewVersionForm;
                if (nvForm != null)
                {
                    return nvForm.SelectedType;
                }
            }
            return 0;
        }

        /// <summary>
        /// Browse forms return OutputParamsAsJson when it is set and otherwise ReturnedProfile.
        /// Forms of neither type give an empty string.
        /// </summary>
        private string GetOutputParamsAsJson()
        {
            var browseForm = (_ifiwForm as IfbaseBrowseForm);
            if (browseForm != null)
            {
                if (!string.IsNullOrEmpty(browseForm.OutputParamsAsJson))
                {
                    return browseForm.OutputParamsAsJson;
                }

                return browseForm.ReturnedProfile;
            }
            else
            {
                var nvForm = _ifiwForm as IfiwNewVersionForm;
                if (nvForm != null)
                {
                    return nvForm.OutputParamsAsJSON;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// A browse form takes precedence over a new-version form, and other forms report 0. A 0
        /// from a browse form makes GetResponsePostFormClosed derive the ID from the form's first
        /// action.
        /// </summary>
        private int GetSelectedActionID()
        {
            var browseForm = (_ifiwForm as IfbaseBrowseForm);
            var nvForm2 = (_ifiwForm as IfiwNewVersionForm);
            if (browseForm != null)
            {
                return browseForm.FormSelectedAction;
            }

            if (nvForm2 != null)
            {
                return nvForm2.FormSelectedAction;
            }

            return 0;
        }
    }
}
