using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections;
using System.Net;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System.Reflection;
using weldaVo.iwCommands.Properties;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Utilities;
using iwForms;
using weldaVo.Common.Properties;

namespace weldaVo.iwCommands
{
    [Guid("6B232CB4-D5AC-4CDC-B3BA-8026DA2D11A9")]
    [ProgId("weldaVo.iwCommands.WBrowseCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [DefaultMember("Name")]
    public class WBrowseCmd : WBaseCommand, IWBrowseUI, IWRequestServer
    {
        protected const int NUMBER_OF_ITEMS = 500;
        protected IWWeldaVoServer _server;
        private IWObjects _wSeledObjects;
        private IWBaseFormProperties _baseFormProperties;
        private IWFormReturnResults _wFormReturnResults;
        private bool _bShowServerList;

        public WBrowseCmd()
        {
            Name                = "weldaVo.iwCommands.WBrowseCmd";
            CommandType         = IWCommandType.USER_COMMAND;
            Description         = LocalizableResources.S_WBROWSECMD_DESCRIPTION;
            MenuText            = LocalizableResources.S_WBROWSECMD_MENUTEXT;
            Label               = LocalizableResources.S_WBROWSECMD_LABEL;
            Screentip           = LocalizableResources.S_WBROWSECMD_SCREENTIP;
            Supertip            = LocalizableResources.S_WBROWSECMD_SUPERTIP.Replace("\\n", "\n");
            iMageSize           = IWEnumImageSize.IW_MEDIUM_IMAGE;
            Picture             = Resources.open;
            SelectionType       = IWEnumSelectionType.IW_NO_SELECTION;
            _server             = null;

            InitializeMembers();
            AcceptedContextItems    = new ArrayList();
            ReturnedContextItems    = new ArrayList();
            InitContextItemsHelper();
        }

        private void InitializeMembers()
        {
            _wFormReturnResults     = null;
            _baseFormProperties     = null;
            _wSeledObjects          = null;
            _bShowServerList        = true;
            SelectableWObjectType   = IWEnumObjectSelectionType.IW_OBJECT_SELECTION_DOCUMENT;
        }

        #region implement IWRequestServer
        /// <summary>
        /// Get/ set the weldaVo server
        /// </summary>
        /// <value></value>
        public virtual IWWeldaVoServer weldaVoServer
        {
            get { return _server; }
            set
            {
                _server = value;
            }
        }
        #endregion

        #region implement IWBrowseUI

        public IWBaseFormProperties FormProperties
        {
            get { return GetBrowseFormPropertiesHandler(); }
            set
            {
                _baseFormProperties = value;
            }
        }

        /// <summary>
        /// Gets the type of the selectable W object.
        /// </summary>
        /// <value>The type of the selectable W object.</value>
        public IWEnumObjectSelectionType SelectableWObjectType { protected get; set; }

        /// <summary>
        /// Gets the end user selected w objects.
        /// </summary>
        /// <value>The end user selected w objects.</value>
        public IWFormReturnResults FormReturnResults { get { return _wFormReturnResults; } }

        public object ActiveWindowHWnd { protected get; set; }

        public bool ShowServerList
        {
            protected get { return _bShowServerList; }
            set
            {
                _bShowServerList = value;

                // Keeps already-built form properties in step with the setting, since the cached
                // object is not rebuilt.
                if (_baseFormProperties != null)
                {
                    _baseFormProperties.ShowServerList = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the form properties once and caches them. UIMode is recomputed on every call,
        /// though, and is true only when the UI is visible and no "weldaVo.UnitTest" context item
        /// exists. A caption from the context item "weldaVo.Browse.Caption" overrides the default,
        /// but only when it is non-empty.
        /// </summary>
        protected IWBaseFormProperties GetBrowseFormPropertiesHandler()
        {
            if (_baseFormProperties == null)
            {
                _baseFormProperties = new WBaseFormProperties
                {
                    Caption                 = string.IsNullOrEmpty(ContextItems?.ObjectByName("weldaVo.Browse.Caption") as string) == false ? ContextItems?.ObjectByName("weldaVo.Browse.Caption") as string : LocalizableResources.W_SELECT,
                    SelectionType           = SelectionType,
                    SelectableWObjectType   = SelectableWObjectType,
                    ShowServerList          = _bShowServerList,
                    Actions                 = new ArrayList { LocalizableResources.W_SELECT + "@0" }
                };
            }

            if (ContextItems != null)
            {
                _baseFormProperties.UIMode = IsUIVisible && ContextItems?.ObjectByName("weldaVo.UnitTest") == null;
            }

            return _baseFormProperties;
        }

        #region Override IWCommand abstract methods

        /// <summary>
        /// Returns 0 on success, 1 on cancel and -1 on failure. Failure covers having no server, no
        /// preselection when the UI is hidden, or an exception.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            long lResult                = -1L;
            base.Execute();

            _wFormReturnResults         = null;
            // ReSharper disable once UseNullPropagation
            if (_server == null)
            {
                // logic block - ReSharper's suggested modification makes the code unreadable
                _server                 = WServerMgr.Instance.PreferredServer;
            }

            if(_server == null)
            {
                return -1L; //this operation is fail
            }
            try
            {
                CommandExecuteStatus    = IWCommandExecuteStatus.IW_COMMAND_RUNNING;

                lResult                 = BrowseObjectsByUI();
            }
            catch (WebException webException)
            {
                CheckWebException(webException);

                Log.TraceExit();
                return -1L; //this operation is fail
            }
            catch (Exception e)
            {
                CheckCommonException(e);

                Log.TraceExit();
                return -1L; //this operation is fail
            }
            Log.TraceExit();
            return lResult; //this operation is successful
        }

        private long BrowseObjectsByUI()
        {
            Log.TraceEnter();
            long l = 0L;

            // This method is called by Execute method, and ContextItems has already been initialized
            if (_wSeledObjects == null || _wSeledObjects.Count == 0)
            {
                _wSeledObjects = WRetrieveWObjects.GetSeledWObjects.Invoke(ContextItems, null);

            }

            //if the browse command is used to update FormProperties but don't display in the UI
            if (!IsUIVisible)
            {
                Log.TraceExit();
                if (_wSeledObjects?.Count > 0)
                {
                    return 0;
                }
                else
                {
                    return -1L;
                }
            }

            // WI 334760, IF the end user click CANCEL, bring up the form back.
            var toUseNativeFilePicker = Utilities.GetToUseNativeFilePicker();
            // Loops until the native-picker setting reads the same before and after a picker is
            // shown. If the user switches between the native and built-in picker while it is open,
            // the results are discarded and the other picker is shown. Without the re-check, a
            // choice made in the picker being switched away from would be returned.
            while (true)
            {
                // Second time and later, currentNativePickerFlg is different from toUseNativeFilePicker
                if (toUseNativeFilePicker)
                {
                    IWCommand wCmd = this;
                    // The native picker is given a context collection, so one is created if none
                    // exists.
                    ContextItems = ContextItems ?? new WContextItems();
                    _wFormReturnResults = Utilities.GetObjectsViaNativeBrowseForm(ref wCmd, _server, FormProperties, ContextItems);
                }
                else
                {
                    GetObjectsViaBrowseForm();
                }

                var currentNativePickerFlg = Utilities.GetToUseNativeFilePicker();

                // The server name can be changed in the second iteration, let's get the new server object
                if (_wFormReturnResults != null)
                {
                    // The picker can change the server, so later commands use the one named in the
                    // results. If that name resolves to nothing, the previous server is kept.
                    _server = WServerMgr.Instance.GetServerByServerName(_wFormReturnResults.SelectedServerName) ?? _server;
                }

                // The setting did not change during this pass, so the results of the picker just
                // shown are final.
                if (currentNativePickerFlg == toUseNativeFilePicker)
                {
                    break;
                }

                // Clear the data
                _wFormReturnResults?.SelectedWObjects?.Clear();
                _wFormReturnResults = null;

                // To switch for second iteration
                toUseNativeFilePicker = currentNativePickerFlg;
            }

            // Success needs results with filter index 0 and either selected objects or a parent
            // object. Anything else, including null results, counts as cancellation and returns 1.
            if (_wFormReturnResults != null && _wFormReturnResults.SelectedFilterIndex == 0
                && (_wFormReturnResults.SelectedWObjects != null || _wFormReturnResults.ParentObject != null))
            {
                if (ContextItems != null)
                {
                    if (_wFormReturnResults.SelectedWObjects != null)
                    {
                        // Selected objects take precedence. The parent is stored as a one-item
                        // collection only when no objects were selected, so the key always holds a
                        // collection.
                        ContextItems.Add("weldaVo.SelectedWObjects", _wFormReturnResults.SelectedWObjects);
                    }
                    else if (_wFormReturnResults.ParentObject != null)
                    {
                        WObjects awObjects = new WObjects();
                        awObjects.AddItem(_wFormReturnResults.ParentObject);
                        ContextItems.Add("weldaVo.SelectedWObjects", awObjects);
                    }
                }

                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_SUCCESSED;
                IWEnumCallbackStatusType statusCallback = IWEnumCallbackStatusType.IW_CALLBACK_CONTINUE;
                object objExecuteCallback = null;
                Fire_ExecuteSucceeded(ref objExecuteCallback, ref statusCallback);
            }
            else
            {
                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_CANCELLED;
                Fire_OnCancel();
                l = 1L;
            }

            Log.TraceExit();
            return l;
        }

        protected void GetObjectsViaBrowseForm()
        {
            _wFormReturnResults = WBrowseFormBuilder.ShowForm(_server, FormProperties, ActiveWindowHWnd ?? ContextItems?.ObjectByName("ActiveWindowHWnd"));
            AddReturnToLegacy(_wFormReturnResults);
            // A null result or an action ID of -1 means the form was cancelled.
            CommandExecuteStatus = _wFormReturnResults == null || _wFormReturnResults.SelectedActionID == -1 ? IWCommandExecuteStatus.IW_COMMAND_CANCELLED : IWCommandExecuteStatus.IW_COMMAND_READY;
        }

        /// <summary>
        /// Defines this function just for changing return data of FormReturnResult to be compatible with legacy commands. This function should be removed when the
        /// replacement of legacy browse command is settled.
        /// </summary>
        /// <param name="objReturnResponse"></param>
        private void AddReturnToLegacy(IWFormReturnResults objReturnResponse)
        {
            // Nothing is recorded for a cancelled or missing result, or when there is no context.
            if (objReturnResponse != null && objReturnResponse.SelectedActionID != -1 && ContextItems != null)
            {
                ContextItems.Add("weldaVo.SelectedParent", objReturnResponse.ParentObject);
                ContextItems.Add("weldaVo.SelectedCommand", objReturnResponse?.SelectedActionID);
                // This stores the preselected objects rather than the form's selection.
                ContextItems.Add("weldaVo.SelectedWObjects", _wSeledObjects);
            }
        }

        protected void InitContextItemsHelper()
        {
            AcceptedContextItems.Add("weldaVo.SingleSelection");
            AcceptedContextItems.Add("weldaVo.SelectedWObject");
            ReturnedContextItems.Add("weldaVo.SelectedWObjects");
        }

        /// <summary>
        /// Empties the held preselection before resetting members, so the next Execute fetches it
        /// again. It also restores the document-only selection type and shows the server list
        /// again.
        /// </summary>
        public override void Clear()
        {
            _wSeledObjects?.Clear();
            InitializeMembers();

            base.Clear();
        }

        #endregion
    }
}
