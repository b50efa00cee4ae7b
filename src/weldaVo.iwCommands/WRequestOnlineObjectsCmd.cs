/*
 * Fetches a list of objects from a server (recent documents, checked-out documents, recent
 * workspaces or folders, matters or favorites) or the document or profile of one selected object,
 * and exposes the result as ReturnedObjects. Execute first settles the browse type from the
 * property or from context items. BrowseByType then fills any paging options still at their
 * defaults from context items, connects where the type needs it, and calls one fetch method. That
 * method writes _returnWObjects and CommandExecuteStatus, and a non-null result ends as success.
 * Callers set the public setters before Execute, while the getters stay protected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Reflection;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// WRequestOnlineObjectsCmd Interface
    /// </summary>
    public class WRequestOnlineObjectsCmd : WBaseCommand, IWRequestObjects, IWRequestServer
    {
        /// <summary>
        /// Default page size: GetPreBrowseOptions treats a NumberOfItems still equal to this as
        /// unset, and restores it when the resulting value is zero or negative.
        /// </summary>
        protected const int NUMBER_OF_ITEMS = 500;
        protected IWWeldaVoServer _server;
        /// <summary>
        /// Fetch methods pass this field directly as their out argument. BrowseByType nulls it
        /// before each run, so a stale list never counts as a result.
        /// </summary>
        private IWObjects _returnWObjects;
        /// <summary>
        /// Null means no filter was supplied; GetPreBrowseOptions then reads the filter from
        /// context items.
        /// </summary>
        protected List<String> _listBrowseFilterTypes;

        /// <summary>
        /// The defaults (IW_BROWSE_NONE, zero days, zero offset, NUMBER_OF_ITEMS) are the same
        /// values the later steps test for "unset", so context items can still fill them in.
        /// </summary>
        public WRequestOnlineObjectsCmd()
        {
            Name = "weldaVo.iwCommands.WRequestOnlineObjectsNoUICmd";
            BrowseObjectType = IWEnumBrowseObjectType.IW_BROWSE_NONE;
            NumberOfDays = 0;
            NumberOfItems = NUMBER_OF_ITEMS;
            Offset = 0;
            DocumentFileterTypes = WSRecentDocumentTypes.IW_RECENTDOCUMENT_LATEST
                | WSRecentDocumentTypes.IW_RECENTDOCUMENT_OPENED
                | WSRecentDocumentTypes.IW_RECENTDOCUMENT_SAVED
                | WSRecentDocumentTypes.IW_RECENTDOCUMENT_CHECKEDOUT
                | WSRecentDocumentTypes.IW_RECENTDOCUMENT_CHECKEDIN;
            _server = null;
            IsUIVisible = false;

            AcceptedContextItems = new ArrayList();
            ReturnedContextItems = new ArrayList();
            InitContextItemsHelper();
            _listBrowseFilterTypes = null;
        }

        #region interfaces
        #region IWRequestObjects Members
        /// <summary>
        /// Stored as a List&lt;String&gt;; both accessors convert through ListHelper, so the getter
        /// returns a new ArrayList built from the stored list.
        /// </summary>
        public ArrayList BrowseFilterTypes
        {
            protected get
            {
                return ((Converter<object, ArrayList>)ListHelper.ConvertStringListToArrayList).Invoke(_listBrowseFilterTypes);
            }
            set
            {
                _listBrowseFilterTypes = ((Converter<object, List<String>>)ListHelper.ConvertArrayListToStringList).Invoke(value);
            }
        }

        public IWEnumBrowseObjectType BrowseObjectType { protected get; set; }

        public WSRecentDocumentTypes DocumentFileterTypes { protected get; set; }

        public int NumberOfItems { protected get; set; }

        public int NumberOfDays { protected get; set; }

        public int Offset { protected get; set; }
        #endregion

        #region IWRequestServer Members
        /// <summary>
        /// A null server makes CanConnect fall back to the server manager's preferred server.
        /// </summary>
        public virtual IWWeldaVoServer weldaVoServer
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }
        #endregion

        public IWObjects ReturnedObjects
        {
            get
            {
                return _returnWObjects;
            }
            protected set
            {
                _returnWObjects = value;
            }
        }

        /// <summary>
        /// When set, this takes precedence over any selection held in context items for the
        /// document-info and profile browse types.
        /// </summary>
        public IWObject SelectedDoc { protected get; set; }
        #endregion interfaces

        /// <summary>
        /// The result is set to failure before the work starts, so a default of failure stands
        /// unless BrowseByType supplies another value. WebException is caught before the general
        /// handler because it is the more specific type, and both handlers return failure.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            long ret = (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
            ReturnedObjects = null;
            base.Execute();
            try
            {
                // BrowseByType compares against this in-progress status to tell that no fetch
                // method recorded an outcome.
                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_STATUS_INPROGRESS;
                GetLegacyBrowseType();
                ret = BrowseByType();
            }
            catch (System.Net.WebException wex)
            {
                CheckWebException(wex);
                Log.TraceExit();
                return (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
            }
            catch (System.Exception e)
            {
                CheckCommonException(e);
                Log.TraceExit();
                return (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
            }
            Log.TraceExit();
            return ret;
        }

        /// <summary>
        /// Runs only while no browse type has been set. A numeric "weldaVo.Browse.ObjectType" item
        /// is converted to Int32 and cast; if the conversion throws, the type stays IW_BROWSE_NONE
        /// and BrowseByType fails in its default branch. The mere presence of "GetDocIsLatest"
        /// selects document info, but only when no ObjectType item exists.
        /// </summary>
        protected void GetLegacyBrowseType()
        {
            if (BrowseObjectType == IWEnumBrowseObjectType.IW_BROWSE_NONE)
            {
                object objTypeObj = ContextItems?.ObjectByName("weldaVo.Browse.ObjectType");
                if (objTypeObj != null)
                {
                    try
                    {
                        IWEnumBrowseObjectType objType = (IWEnumBrowseObjectType)Convert.ChangeType(objTypeObj, typeof(System.Int32)); ;
                        BrowseObjectType = objType;
                    }
                    catch { }
                }
                else if (ContextItems?.ObjectByName("weldaVo.Browse.GetDocIsLatest") != null)
                {
                    BrowseObjectType = IWEnumBrowseObjectType.IW_BROWSE_DOCUMENT_INFO;
                }
            }
        }

        /// <summary>
        /// For the server-list types, CanConnect must return 0 before anything is fetched, and any
        /// other value becomes the return code. Document info and profile skip CanConnect because
        /// they connect to the selected object's own server. For example, a cancelled connection
        /// leaves the result null and the status in progress, so the status becomes
        /// FAILURE_UI_DISPLAYED and the cancel code is returned.
        /// </summary>
        protected long BrowseByType()
        {
            _returnWObjects = null;
            GetPreBrowseOptions();
            long ret = 0;
            switch (BrowseObjectType)
            {
                case IWEnumBrowseObjectType.IW_BROWSE_RECENT_OPENED_DOCUMENTS:
                    if ((ret = CanConnect()) == 0)
                    {
                        GetRecentFiles();
                    }
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_RECENT_CHECKEDOUT_DOCUMENTS:
                    if ((ret = CanConnect()) == 0)
                    {
                        GetCheckedoutFiles();
                    }
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_RECENT_WORKSPACES:
                    if ((ret = CanConnect()) == 0)
                    {
                        GetRecentWorkspaces();
                    }
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_RECENT_FOLDERS:
                    if ((ret = CanConnect()) == 0)
                    {
                        GetRecentFolders();
                    }
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_DOCUMENT_INFO:
                    GetDocInfo();
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_ONLY_DOC_PROFILE:
                    GetDocProfileOnly();
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_MY_MATTERS:
                    if ((ret = CanConnect()) == 0)
                    {
                        GetMyMatters();
                    }
                    break;
                case IWEnumBrowseObjectType.IW_BROWSE_MY_FAVORITES:
                    if ((ret = CanConnect()) == 0)
                    {
                        GetMyFavorites();
                    }
                    break;
                default:
                    ret = (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
                    CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_BEFORE_UI_DISPLAYED;
                    break;
            }
            // Any non-null result makes the status FINISH_RETURNING_WOBJECTS and the return value
            // success, whatever the fetch method or CanConnect produced.
            if (_returnWObjects != null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS;
                ret = (long)IWExecuteStatus.IW_EXECUTE_STATUS_SUCCESS;
            }
            else if (CommandExecuteStatus == IWCommandExecuteStatus.IW_COMMAND_STATUS_INPROGRESS)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
            }
            return ret;
        }

        /// <summary>
        /// Each option is read from context only while it still holds its default, so values set
        /// through the properties win. With no NumberofItems item, the lookup returns 0 and the
        /// count goes back to 500; an item of "50" gives 50.
        /// </summary>
        private void GetPreBrowseOptions()
        {
            if (ContextItems == null)
            {
                return;
            }
            if (NumberOfDays == 0)
            {
                NumberOfDays = GetIntFromContextItems("weldaVo.Browse.NumberofDays");
            }
            if (NumberOfItems == NUMBER_OF_ITEMS)
            {
                NumberOfItems = GetIntFromContextItems("weldaVo.Browse.NumberofItems");
            }
            if (NumberOfItems <= 0)
            {
                NumberOfItems = NUMBER_OF_ITEMS;
            }
            if (Offset == 0)
            {
                Offset = GetIntFromContextItems("weldaVo.Browse.Offset");
            }
            if (_listBrowseFilterTypes == null)
            {
                _listBrowseFilterTypes = ((Converter<object, List<string>>)ListHelper
                    .ConvertArrayListToStringList).Invoke(ContextItems.ObjectByName("weldaVo.Browse.FilterTypes"));
            }
        }

        /// <summary>
        /// SnapConnect takes the server by ref and may replace _server. A cancelled connection, or
        /// a server that is still not connected afterwards, is reported as USER_CANCELLED;
        /// otherwise SnapConnect's own code is returned.
        /// </summary>
        protected virtual long CanConnect()
        {
            if (_server == null)
            {
                _server = WServerMgr.Instance.PreferredServer;
            }
            long ret = SnapConnect(ref _server);
            if (ret == (int)IWExecuteStatus.IW_EXECUTE_STATUS_USER_CANCELLED || _server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
            {
                return (long)IWExecuteStatus.IW_EXECUTE_STATUS_USER_CANCELLED;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Yields 0 when context items are missing, when the item is absent, when it cannot be
        /// converted to Int32 or when it is negative. For example, "-5" and "abc" both give 0.
        /// </summary>
        private int GetIntFromContextItems(string contextItemsName)
        {
            if (ContextItems == null)
            {
                return 0;
            }
            int ret = 0;
            object obj = ContextItems.ObjectByName(contextItemsName);
            if (obj != null)
            {
                try
                {
                    ret = (int)Convert.ChangeType(obj, typeof(System.Int32));
                }
                catch { }
                if (ret < 0)
                    ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// The early return leaves both the result and the status untouched. Success is judged from
        /// the REST service's LastErrorCode and LastError, not from sLastError. The list is sorted
        /// in descending order.
        /// </summary>
        protected virtual void GetRecentFiles()
        {
            if (_server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                return;
            string sLastError = string.Empty;
            _server.RestService.GetRecentDocuments(DocumentFileterTypes, NumberOfDays, 
                NumberOfItems, Offset, false, _listBrowseFilterTypes, 
                out _returnWObjects, out _, ref sLastError);
            _returnWObjects?.DescendingSort();
            CommandExecuteStatus = _server.RestService.LastErrorCode == 0 && string.IsNullOrEmpty(_server.RestService.LastError) ?
                IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
        }

        /// <summary>
        /// Unlike recent documents, this call ignores NumberOfDays, Offset and the document type
        /// flags, and passes only the count and the filter.
        /// </summary>
        protected virtual void GetCheckedoutFiles()
        {
            if (_server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                return;
            string sLastError = string.Empty;
            _server.RestService.GetAllCheckoutDocuments(NumberOfItems, false,
                _listBrowseFilterTypes, out _returnWObjects, out _, ref sLastError);
            _returnWObjects?.DescendingSort();
            CommandExecuteStatus = _server.RestService.LastErrorCode == 0 && string.IsNullOrEmpty(_server.RestService.LastError) ?
                IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
        }

        /// <summary>
        /// The filter list is not used here; an empty string goes in its place, and the result is
        /// left in server order.
        /// </summary>
        protected virtual void GetRecentWorkspaces()
        {
            if (_server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                return;
            string sLastError = string.Empty;
            _server.RestService.GetRecentWorkspaces(NumberOfDays, NumberOfItems, Offset, false, string.Empty, out _returnWObjects, out _, ref sLastError);
            CommandExecuteStatus = _server.RestService.LastErrorCode == 0 && string.IsNullOrEmpty(_server.RestService.LastError) ?
                IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
        }

        /// <summary>
        /// Same pattern as recent workspaces: days, count and offset are passed, with no filter
        /// list and no sorting.
        /// </summary>
        protected virtual void GetRecentFolders()
        {
            if (_server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                return;
            string sLastError = string.Empty;
            _server.RestService.GetRecentFolders(NumberOfDays, NumberOfItems, Offset,false, string.Empty, out _returnWObjects, out _, ref sLastError);
            CommandExecuteStatus = _server.RestService.LastErrorCode == 0 && string.IsNullOrEmpty(_server.RestService.LastError) ?
                IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
        }

        /// <summary>
        /// Count and offset are passed, but not days or filter types, and the result is sorted in
        /// descending order.
        /// </summary>
        protected virtual void GetMyMatters()
        {
            if (_server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                return;
            string sLastError = string.Empty;
            _server.RestService.GetMyMatters(NumberOfItems, Offset, false, string.Empty, out _returnWObjects, out _, ref sLastError);
            _returnWObjects?.DescendingSort();
            if (_returnWObjects?.Count > NumberOfItems)
            {
                _ = _returnWObjects.GetSubList(0, NumberOfItems);
            }
            CommandExecuteStatus = _server.RestService.LastErrorCode == 0 && string.IsNullOrEmpty(_server.RestService.LastError) ?
                IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
        }

        /// <summary>
        /// Favorites take the filter list but not the day count, and keep server order.
        /// </summary>
        protected virtual void GetMyFavorites()
        {
            if (_server.IsConnected != IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                return;
            string sLastError = string.Empty;
            _server.RestService.GetMyFavorites(NumberOfItems, Offset, false, _listBrowseFilterTypes, (string)string.Empty, out _returnWObjects, out _, ref sLastError);
            CommandExecuteStatus = _server.RestService.LastErrorCode == 0 && string.IsNullOrEmpty(_server.RestService.LastError) ?
                IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
        }

        /// <summary>
        /// Any previous result is cleared. The server comes from the document itself, or is looked
        /// up by ID for other objects; with no server the method returns, BrowseByType sees the
        /// status still in progress, and reports FAILURE_UI_DISPLAYED. The method connects only to
        /// a reachable server other than the command's own, and a null document adds nothing.
        /// </summary>
        protected virtual void GetDocInfo()
        {
            IWObject wObject;
            if ((wObject = GetPreSelectedObject()) == null)
            {
                return;
            }
            _returnWObjects?.Clear();
            IWDocument document = null;
            IWWeldaVoServer curServer = null;
            WDocument curDocument = wObject as WDocument;
            if (curDocument != null)
            {
                curServer = curDocument.Server;
            }
            else if (!string.IsNullOrEmpty(wObject.ID))
            {
                curServer = WServerMgr.Instance.GetServer(wObject);
            }
            if (curServer == null)
            {
                return;
            }
            if (curServer.IsReachable)
            {
                if (curServer != _server)
                {
                    SnapConnect(ref curServer);
                }
                if (curServer.IsConnected == IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
                {
                    document = curServer.RestAgency.DocumentAgent.GetDocument(wObject);
                    CommandExecuteStatus = document != null ? IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
                }
            }
            AddItem2ReturnCollection(document);
        }

        /// <summary>
        /// Differs from GetDocInfo in three ways: it skips the reachability check, it connects only
        /// when the other server reports not Connected, and it asks for the profile rather than the
        /// full document.
        /// </summary>
        protected virtual void GetDocProfileOnly()
        {
            IWObject wObject;
            if ((wObject = GetPreSelectedObject()) == null)
            {
                return;
            }
            _returnWObjects?.Clear();
            IWDocument document = null;
            IWWeldaVoServer curServer = null;
            WDocument curDocument = wObject as WDocument;
            if (curDocument != null)
            {
                curServer = curDocument.Server;
            }
            else if (!string.IsNullOrEmpty(wObject.ID))
            {
                curServer = WServerMgr.Instance.GetServer(wObject);
            }
            if (curServer == null)
            {
                return;
            }
            if (curServer != _server)
            {
                if (!(curServer.Connected))
                {
                    SnapConnect(ref curServer);
                }
            }
            if (curServer.IsConnected == IWEnumConnectionMode.IW_CONNECTED_TO_SERVER)
            {
                document = curServer.RestAgency.DocumentAgent.GetDocumentProfile(wObject);
                CommandExecuteStatus = document != null ? IWCommandExecuteStatus.IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS : IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
            }
            AddItem2ReturnCollection(document);
        }

        /// <summary>
        /// Without SelectedDoc, the method takes the first selected object from context items and
        /// removes both selection entries, so later reads of the context no longer see that
        /// selection. An empty or missing selection returns null.
        /// </summary>
        private IWObject GetPreSelectedObject()
        {
            if (SelectedDoc != null)
            {
                return SelectedDoc;
            }
            else
            {
                IWObject ret = null;
                IWObjects selWObjects = WRetrieveWObjects.GetSeledWObjects(ContextItems, null);
                ContextItems?.RemoveByName("weldaVo.SelectedWObjects");
                ContextItems?.RemoveByName("weldaVo.SelectedWObject");
                if (selWObjects != null && selWObjects.Count > 0)
                {
                    ret = selWObjects.Item(0);
                }
                return ret;
            }
        }

        public override void Clear()
        {
            _returnWObjects?.Clear();
            base.Clear();
        }

        /// <summary>
        /// Registers the context item names this command reads and the selection names it hands
        /// back; the constructor calls this after creating both lists.
        /// </summary>
        protected void InitContextItemsHelper()
        {
            AcceptedContextItems.Add("weldaVo.Browse.ObjectType");
            AcceptedContextItems.Add("weldaVo.Browse.NumberofItems");
            AcceptedContextItems.Add("weldaVo.Browse.NumberofDays");
            AcceptedContextItems.Add("weldaVo.Browse.FilterTypes");
            AcceptedContextItems.Add("weldaVo.SelectedWObject");
            AcceptedContextItems.Add("weldaVo.SelectedWObjects");

            ReturnedContextItems.Add("weldaVo.SelectedWObject");
            ReturnedContextItems.Add("weldaVo.SelectedWObjects");
        }
        /// <summary>
        /// Null objects are skipped, and the collection is created on first use, so ReturnedObjects
        /// stays null when nothing was found.
        /// </summary>
        protected void AddItem2ReturnCollection(IWObject wObject)
        {
            if (wObject == null)
            {
                return;
            }
            if (_returnWObjects == null)
            {
                _returnWObjects = new WObjects();
            }
            _returnWObjects.AddItem(wObject);
        }
    }
}
