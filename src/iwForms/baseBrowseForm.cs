/*
 * Hosts a web-based file picker inside a WinForms dialog and turns its result back into .NET
 * values. Before the browser loads, the caller's settings (actions, buttons, type filters,
 * starting location, mode, server) become URL query parameters, and those are serialized into the
 * input parameters. When the page asks to close, the output parameters are parsed into the chosen
 * action, selected IDs and objects, and the parent object, and subclass hooks then decide whether
 * the close goes ahead. A preloaded picker browser can be checked out and swapped in instead of
 * building a new one, and is returned to its pool or disposed on release. Switching servers
 * updates base URL, route and token, then re-initializes the browser.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using Newtonsoft.Json;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.Common;
using System.Diagnostics;
using System.Collections.Generic;

namespace iwForms
{
    /// <summary>
    /// Subclasses set the protected inputs (_mode, _filename, _startingDoc and others) before
    /// showing the form, and override OnCancel, PreOnOK and PostOnOK to react to the user's choice.
    /// </summary>
    public class baseBrowseForm : baseWebForm, IfbaseBrowseForm
    {
        /// <summary>
        /// Appended to the web app prefix by GetRoute to form the picker's route.
        /// </summary>
        private readonly String _picker_route = "/dialogs/file-picker/";

        private String _action = String.Empty;
        /// <summary>
        /// Sent comma-joined as the "actions" URL parameter. SetPickerActions fills this and
        /// _buttons.
        /// </summary>
        private ArrayList _actions = new ArrayList();
        private ArrayList _buttons = new ArrayList();
        protected ArrayList _allowedTypes = new ArrayList();
        protected String _mode = String.Empty;
        protected String _filename = String.Empty;
        /// <summary>
        /// Each entry is searched for "@&lt;index&gt;|" by GetDefaultTypeFilter; the whole list is
        /// sent joined with "$".
        /// </summary>
        protected ArrayList _typeFilters = new ArrayList();
        /// <summary>
        /// Filter index kept as a string. It is sent as "dfindex" and set to "0" on close when the
        /// page returns no filter.
        /// </summary>
        protected String _selectedFilter = "";
        protected bool _multiselect = false;        
        private IWObject _parentObj;
        private String _startingLocation = String.Empty;
        protected String _startingDoc = String.Empty;
        private bool _localMode = false;
        /// <summary>
        /// Built from the returned JSON on close; null when that JSON is empty or "{}".
        /// </summary>
        private IWObjects _selectedWObjects;
        private String _parentID = String.Empty;
        private String _outputParams = String.Empty;
        private String _returnedProfile = String.Empty;
        private String _selectedObjectsAsJson = String.Empty;
        private String _locationObject = String.Empty;
        private iwStartObject _startObject;
        protected bool _excludeReadOnly = true;
        protected String _startingProfile = String.Empty;
        private bool _singleServerMode = false;
        private IWFormServerList _serverList;
        /// <summary>
        /// Holds the comma-split "selected" value from the last close request, one string per ID.
        /// </summary>
        private ArrayList _selectedObjectIDsList = new ArrayList();
        protected bool _multiVersionSelect;
        /// <summary>
        /// In local mode UrlEncodeIfOffline passes these names through unchanged instead of giving
        /// them the "offline!" prefix.
        /// </summary>
        private static readonly List<string> _specialFolders = new List<string> { "Recent Matters", "Recent Folders", "Recent Documents",
                                                                                    "Recent Clients", "My Favorites", "Recent Emails"};

        protected String _folder_type = string.Empty;

        /// <summary>
        /// Non-null while a browser is checked out from the picker preloader; PrepareWebBrowser and
        /// OnReleasePreloadedBrowser key off it.
        /// </summary>
        protected IWPreloadedBrowserCheckout _preloadedBrowserCheckout = null;

        /// <summary>
        /// GetRoute runs here and can replace the token passed to the base constructor with the
        /// matched server's token.
        /// </summary>
        public baseBrowseForm(string baseUrl, object token, IWFormServerList servers = null) : base(baseUrl, token)
        {
            Log.TraceEnter();
            this.Text = "Browse";
            _serverList = servers;

            //iwws doesn't have picker route. Thus we plus the web app name as prefix.
            Route = GetRoute();

            // Dispose removes these handlers with new delegates for the same target and method,
            // which match because delegate equality compares target and method.
            CloseRequestHandler += new CloseRequest(this.OnCloseRequested);
            SwitchServerHandler += new SwitchServer(this.OnSwitchServer);

            DownloadForm = true;

            AllowBrowserHealthChecking();

            Log.TraceExit();
        }

        protected override void PrepareWebBrowser()
        {
            // A browser is already checked out, so a second one is not taken.
            if (_preloadedBrowserCheckout != null)
                return;

            bool bSwaped = false;
            if (!this.RunAsPicker)
            {
                IWBrowserPreloader browserPreloader = WBrowserPreloaders.Instance?.GetPreloader(EBrowserPreloaderTypes.WBROWSER_PRELOADER_TYPE_PICKER);
                if (browserPreloader != null)
                {
                    _preloadedBrowserCheckout = browserPreloader.CheckoutBrowser($"{BaseUrl.TrimEnd('/')}/{Route.TrimStart('/')}", Token);
                    if (_preloadedBrowserCheckout != null)
                    {
                        bSwaped = this.SwapInPreloadedWebBrowser(_preloadedBrowserCheckout.BrowserControl, _preloadedBrowserCheckout.PreloadedUrl);
                    }
                    // A checkout that could not be swapped in goes straight back to the pool, and
                    // the field is cleared so release does not return it twice.
                    if (!bSwaped && _preloadedBrowserCheckout != null)
                    {
                        browserPreloader.ReturnBrowser(_preloadedBrowserCheckout, $"{BaseUrl.TrimEnd('/')}/{Route.TrimStart('/')}", Token);
                        _preloadedBrowserCheckout = null;
                    }
                }
            }

            if (!bSwaped)
            {
                base.PrepareWebBrowser();
            }
        }

        /// <summary>
        /// Local-mode checkouts are disposed instead of returned; the others go back to the pool
        /// under the current BaseUrl, Route and Token.
        /// </summary>
        protected override void OnReleasePreloadedBrowser()
        {
            if (_preloadedBrowserCheckout == null)
                return;

            IWBrowserPreloader browserPreloader = WBrowserPreloaders.Instance?.GetPreloader(EBrowserPreloaderTypes.WBROWSER_PRELOADER_TYPE_PICKER);
            if (browserPreloader != null)
            {
                if (_localMode)
                {
                    browserPreloader.DisposeCheckedoutBrowser(_preloadedBrowserCheckout);
                }
                else
                {
                    browserPreloader.ReturnBrowser(_preloadedBrowserCheckout, $"{BaseUrl.TrimEnd('/')}/{Route.TrimStart('/')}", Token);
                }
                _preloadedBrowserCheckout = null;
            }
        }

        /// <summary>
        /// After the base class destroys the control, the picker preloader and the form browser
        /// data folder are reset too.
        /// </summary>
        protected override void RemoveAndDestoryBrowserControl()
        {
            base.RemoveAndDestoryBrowserControl();
            WBrowserPreloaders.Instance?.GetPreloader(EBrowserPreloaderTypes.WBROWSER_PRELOADER_TYPE_PICKER)?.Reset();
            WBrowserControlFactory.ResetFormBrowserDataFolder();
        }

        /// <summary>
        /// Looks the server up first in the form server list by the relative form of baseUrl, then
        /// in WServerMgr by URL. The first match supplies the prefix and also replaces _token with
        /// that server's token. With no match, returns null and leaves the token as it was.
        /// </summary>
        private string GetWebAppPrefix(string baseUrl)
        {
            string webrootPrefix = null;

            if (_serverList != null)
            {
                _serverList.TryGetServerByName(UrlUtil.GetRelativeUrl(baseUrl, true), null, out IWFormServer server);

                // A missing server leaves the out value null, which fails this type test and falls
                // through to WServerMgr.
                if (server is IWFormServerEx svr)
                {
                    webrootPrefix = svr.WebUrlPrefix;
                    Log.Debug($"_token hash: {_token?.GetHashCode()}, server token hash: {server.Token?.GetHashCode()}");
                    _token = server.Token;
                    return webrootPrefix;
                }
            }

            IWWeldaVoServer wserver = WServerMgr.Instance?.GetServerByUrl(baseUrl);
            if (wserver != null)
            {
                webrootPrefix = wserver.WebUrlPrefix;
                Log.Debug($"_token hash: {_token?.GetHashCode()}, server token hash: {((IWConnector)wserver).Token?.GetHashCode()}");
                _token = ((IWConnector)wserver).Token;
            }

            return webrootPrefix;
        }

        /// <summary>
        /// With prefix "/web/" this yields "/web/dialogs/file-picker/". With a null prefix the
        /// concatenation treats null as empty and yields just "/dialogs/file-picker/".
        /// </summary>
        private string GetRoute()
        {
            return GetWebAppPrefix(BaseUrl)?.TrimEnd('/') + _picker_route;
        }

        //property LocalMode
        public bool LocalMode
        {
            get { return _localMode; }

            set
            {
                _localMode = value;
                // Turning local mode on disables browser health checking; turning it off does not
                // turn it back on.
                if(_localMode)
                {
                    DisallowBrowserHealthChecking();
                }
            }
        }

        //Add list of filters to the form load properties
        public ArrayList DocumentTypeFilters
        {
            get { return _typeFilters; }

            set { _typeFilters = value; }
        }

        //Add the default selection of the filters 
        public String SelectedType
        {
            get { return _selectedFilter; }

            set { _selectedFilter = value; }
        }

        public ArrayList Actions
        {
            get { return _actions; }

            set { _actions = value; }
        }

        /// <summary>
        /// The start object travels to the page inside the input parameters. Clearing the starting
        /// location here leaves the object as the only start hint unless a location is set later.
        /// </summary>
        public void SetStartObject(iwFormWstype ws_type, String id, String library = null)
        {
            _startObject = new iwStartObject(WsTypeEnumToString(ws_type), id, library);
            BrowseStartingLocation = string.Empty;
        }

        public String BrowseStartingLocation
        {
            get { return _startingLocation; }

            // Null becomes an empty string and other values are trimmed, so "start" is never sent
            // as null.
            set { _startingLocation = (value != null) ? value.Trim() : string.Empty; }
        }

        public ArrayList AllowedSelectionTypes
        {
            get { return _allowedTypes; }

            set { _allowedTypes = value; }
        }

        public int FormSelectedAction
        {
            // -1 means cancelled or no action; see GetActionAsIndex.
            get { return GetActionAsIndex(); }
        }

        public ArrayList SelectedObjects
        {
            get { return _selectedObjectIDsList; }
        }

        public String ParentID
        {
            get { return _parentID; }
        }

        /// <summary>
        /// Remembers the form name, then restores the saved size and location, falling back to the
        /// computed default when nothing is restored.
        /// </summary>
        protected void SetFormSizeAndLocation(String formName)
        {
            _formName = formName;

            if (!Utils.RestoreFormSizeAndLocation(formName, this))
            {
                SetDefaultFormSize();
            }
        }

        protected override void Dispose(bool disposing)
        {
            Log.TraceEnter();

            // The bDisposed check stops a second Dispose call from unhooking the handlers again;
            // base.Dispose still runs either way.
            if (disposing && !bDisposed)
            {
                try
                {
                    CloseRequestHandler -= new CloseRequest(this.OnCloseRequested);
                    SwitchServerHandler -= new SwitchServer(this.OnSwitchServer);
                }
                catch (Exception e)
                {
                    Log.Error("CleanupBeforeDispose Error:", e);
                }
            }
            
            base.Dispose(disposing);
            Log.TraceExit();
        }

        /// <summary>
        /// Worked example: with a 32-pixel icon, a 16-pixel frame difference and a 1920 working
        /// area, max width = 1000*32/32+16 = 1016, and 1920*0.618 gives 1186. Width = max(640,
        /// min(1016, 1186)) = 1016. Height = max(395, min(627, 732)) = 627.
        /// </summary>
        private void SetDefaultFormSize()
        {
            // we target for the golden ratio
            float goldenRatio = 0.618F;

            // calculate the perfered maximum width
            // see https://docs.microsoft.com/en-us/dotnet/api/system.windows.forms.systeminformation.iconsize

            int iconMaxSide = 1000;
            // Scales 1000 by the system icon size relative to 32 and adds the non-client width, so
            // the client area rather than the frame gets the scaled width.
            int preferedMaximumWidth = iconMaxSide * SystemInformation.IconSize.Width / 32 + this.Width - ClientSize.Width; // formula 1

            int preferedMinimumWidth = 640; // prefered minimum width

            // calculate the prefered maximum width, whichever is greater              
            int workingAreaWidth = (int)((float)SystemInformation.WorkingArea.Width * goldenRatio); // formula 2

            // define a valid logical condition for the maximum size of the form
            this.PreferredFormSize = new Size(Math.Max(preferedMinimumWidth, Math.Min(preferedMaximumWidth, workingAreaWidth)),
                Math.Max((int)((float)preferedMinimumWidth * goldenRatio), Math.Min((int)((float)preferedMaximumWidth * goldenRatio), (int)((float)workingAreaWidth * goldenRatio))));
        }

        /// <summary>
        /// Navigated is reset before parsing, and only a switch-server message from the page
        /// triggers the switch.
        /// </summary>
        private void OnSwitchServer(object source, EventArgs e)
        {
            Navigated = false;
            iwBrowseOutputParameters outputParameters = new iwBrowseOutputParameters(OutputParameters, this.LocalMode);
            if (outputParameters.isSwitchServerMessage)
            {
                DoSwitchServer(outputParameters.server);
            }
        }

        /// <summary>
        /// Does nothing unless the named server exists and its URL differs from BaseUrl, ignoring
        /// case and trailing slashes. BaseUrl is set before GetRoute because GetRoute reads it. The
        /// token is then set explicitly, overriding whatever GetRoute's lookup chose.
        /// </summary>
        private void DoSwitchServer(String newServerName)
        {
            IWFormServer server = null;
            if (this._serverList != null)
            {
                this._serverList.TryGetServerByName(newServerName, null, out server);
                if (server != null && server.Url.TrimEnd('/').ToLower() != this.BaseUrl.TrimEnd('/').ToLower())
                {
                    this.BaseUrl = server.Url;
                    //iwws doesn't have picker route. Thus we plus the web app name as prefix.
                    Route = GetRoute();
                    _token = server.Token;
                    // Renames the title by swapping the old current-server name for the new one,
                    // then records the new name as current.
                    this.Text = this.Text.Replace(this._serverList.current_server, newServerName);
                    this._serverList.current_server = newServerName;
                    // Re-initializing resets the return values and rebuilds every URL parameter
                    // against the new server.
                    this.InitializeBrowser();
                }
            }
        }

        /// <summary>
        /// All results are parsed before BeforeFormClose because FormSelectedAction reads _action.
        /// If a hook cancels, StartFormClose is skipped but the parsed values stay in the fields.
        /// </summary>
        private void OnCloseRequested(object source, EventArgs e)
        {
            Log.TraceEnter();

            iwBrowseOutputParameters outputParameters;

            outputParameters = new iwBrowseOutputParameters(OutputParameters, _localMode);
            _action = (outputParameters.action != null) ? outputParameters.action : String.Empty;
            // An empty "selected" value still yields a list of one empty string, since splitting
            // "" returns one element.
            _selectedObjectIDsList = GetSelectedObjectIDsList((outputParameters.selected != null) ? outputParameters.selected : String.Empty, outputParameters.database);
            _filename = (outputParameters.filename != null) ? outputParameters.filename : String.Empty;
            _selectedFilter = (outputParameters.filter != null) ? outputParameters.filter.ToString() : "0";
            _outputParams = (outputParameters.outputParams != null) ? outputParameters.outputParams : String.Empty;
            _returnedProfile = outputParameters.profile;
            _selectedObjectsAsJson = outputParameters.selected_objects;
            GetSelectedWObjects(_selectedObjectsAsJson);
            _locationObject = outputParameters.location_object;
            // A location object takes precedence over "loc"; with neither, ParentObject is null.
            if (!String.IsNullOrEmpty(_locationObject))
            {
                _parentObj = new WFolder(_locationObject, _serverList?.current_server);
            }
            else
            {
                _parentObj = (!String.IsNullOrEmpty(outputParameters.loc)) ? new WObject(outputParameters.database, outputParameters.loc, _serverList?.current_server) : null;
            }

            var handleRequest = new System.ComponentModel.CancelEventArgs();
            BeforeFormClose(handleRequest);
            if (handleRequest.Cancel == true)
            {
                Log.TraceExit("request cancelled by plug-in");
                return;
            }

            StartFormClose();
            Log.TraceExit();
        }

        /// <summary>
        /// Splits on commas only and keeps each piece as-is: "a,b" gives ["a","b"].
        /// </summary>
        private ArrayList GetSelectedObjectIDsList(String selectedObjectIDs, String database)
        {
            ArrayList selectedObjectIDsList = new ArrayList();
            String[] selectedObjectIDsStrings = selectedObjectIDs.Split(',');
            foreach (String id in selectedObjectIDsStrings)
            {
                selectedObjectIDsList.Add(id);
            }
            return selectedObjectIDsList;
        }

        /// <summary>
        /// Clears and drops the previous collection first, so a close with no selection leaves
        /// SelectedWObjects null.
        /// </summary>
        private void GetSelectedWObjects(String selectedObjectsAsJson)
        {
            if (_selectedWObjects != null)
            {
                _selectedWObjects.Clear();
                _selectedWObjects = null;
            }

            if (!String.IsNullOrEmpty(selectedObjectsAsJson) && selectedObjectsAsJson != "{}")
            {
                _selectedWObjects = new WObjects(selectedObjectsAsJson, _serverList?.current_server);
            }
        }

        public ArrayList Buttons
        {
            get { return _buttons; }

            set { _buttons = value; }
        }

        public bool SingleServerMode
        {
            get { return _singleServerMode; }

            set { _singleServerMode = value; }
        }

        /// <summary>
        /// Examples: "cancel" or "" gives -1, "2" gives 2, and a non-numeric value such as "open"
        /// gives 0.
        /// </summary>
        private int GetActionAsIndex()
        {
            if (_action == "cancel" || String.IsNullOrEmpty(_action))
            {
                return -1;
            }

            return FileUtil.IsNumeric(_action) ? Convert.ToInt32(_action) : 0;
        }

        public IWObjects SelectedWObjects
        {
            get { return _selectedWObjects; }
        }

        public IWObject ParentObject
        {
            get { return _parentObj; }
        }

        public IWFormServerList ServerList
        {
            get { return _serverList; }
            set { _serverList = value; }
        }

        /// <summary>
        /// Route is recomputed only when the URL changes, and the token is set only when it
        /// differs. GetRoute runs before the new list is stored, so its lookup uses the list held
        /// before this call. Local mode is forced off.
        /// </summary>
        public void SetBaseParameters(String baseUrl, object token, IWFormServerList list)
        {
            if (baseUrl != this.BaseUrl)
            {
                this.BaseUrl = baseUrl;
                //iwws doesn't have picker route. Thus we plus the web app name as prefix.
                Route = GetRoute();
            }
            if (token != this.Token)
            {
                this.SetToken(token);
            }
            this.ServerList = list;
            LocalMode = false;
        }

        public DialogResult ShowDialog()
        {
            // Delegates to the owner overload with a null owner.
            return ShowDialog(null);
        }

        /// <summary>
        /// Called at the start of InitializeBrowser so results from an earlier showing are not read
        /// as the new result. _filename and _selectedFilter are kept because they are also inputs.
        /// </summary>
        protected virtual void ResetReturnValues()
        {
            _selectedObjectIDsList = new ArrayList();
            _selectedObjectsAsJson = String.Empty;
            _selectedWObjects = null;
            _returnedProfile = String.Empty;
            _action = String.Empty;
            _parentID = String.Empty;
        }

        /// <summary>
        /// Maps the start-object type to the string the page expects; unknown values give an empty
        /// string.
        /// </summary>
        private String WsTypeEnumToString(iwFormWstype t)
        {
            switch(t)
            {
                case iwFormWstype.iwws_type_document:
                    return "custom1";

                case iwFormWstype.iwws_type_folder:
                    return "folder";

                case iwFormWstype.iwws_type_wsdoc:
                    return "workspace";

                default:
                    return String.Empty;
            }
        }

        public String OutputParamsAsJson
        {
            get { return _outputParams; }
        }

        public bool DownloadForm { get; set; }

        /// <summary>
        /// Order matters: the local server and cookie come first, return values are reset, URL
        /// parameters are added, the server is adjusted, and the query parameters are serialized
        /// last. Anything added after serialization would not reach the page.
        /// </summary>
        public override bool InitializeBrowser()
        {
            if (_localMode)
            {
                StartLocalHttpServer("/work/dialogs/file-picker/index.html");
                SetDefaultTypeFilterCookie();
            }
            ResetReturnValues();
            // The lists start non-null but the public setters accept null, hence these checks.
            if (!IsNull(_actions))
            {
                AddURLParameter("actions", String.Join(",", _actions.ToArray()));
            }
            if (!IsNull(_buttons))
            {
                AddURLParameter("buttons", String.Join(",", _buttons.ToArray()));
            }
            AddURLParameter("multiselect", _multiselect.ToString());
            if (!IsNull(_allowedTypes))
            {
                AddURLParameter("types", String.Join(",", _allowedTypes.ToArray()));
            }
            AddURLParameter("mode", _mode);
            if (!IsNull(_typeFilters))
            {
                AddURLParameter("typefilters", String.Join("$", _typeFilters.ToArray()));
            }
            // A starting document takes precedence, and "start" is sent only without one.
            if(!String.IsNullOrEmpty(_startingDoc))
            {
                AddURLParameter("startdoc", UrlEncodeIfOffline(_startingDoc));
            }
            else
            {
                AddURLParameter("start", UrlEncodeIfOffline(_startingLocation));
            }
            AddURLParameter("filename", _filename);
            AddURLParameter("dfindex", _selectedFilter);
            AddURLParameter("multiselectVersion", _multiVersionSelect.ToString());
            // "excludeReadOnly" is sent only in browse mode and only when true.
            if (_excludeReadOnly && ("browse" == _mode))
            {
                AddURLParameter("excludeReadOnly", _excludeReadOnly.ToString().ToLower());
            }
            AddURLParameter("local", _localMode.ToString().ToLower());
            if(_startObject != null)
            {
                _startObject.isLocalMode = _localMode;
            }

            IWFormServerList serverList = GetServerList();
            if (serverList != null)
            {
                serverList.TryGetServerByName(serverList.current_server, null, out IWFormServer fserver);
                // When the current server in the list differs from BaseUrl, the dialog moves to
                // it. The old host in the title is replaced by the server name before BaseUrl
                // changes. The user and customer IDs are sent even if no server matched, as null.
                if (fserver != null && fserver.Url.TrimEnd('/').ToLowerInvariant() != BaseUrl.TrimEnd('/').ToLowerInvariant())
                {
                    Uri old = new Uri(BaseUrl);
                    this.Text = this.Text.Replace(old.Host, serverList.current_server);

                    BaseUrl = fserver.Url;
                    //iwws doesn't have picker route. Thus we plus the web app name as prefix.
                    Route = GetRoute();
                    _token = fserver.Token;
                }
                AddURLParameter("userId", fserver?.LoginUserId);
                AddURLParameter("customerId", fserver?.CustomerId);
            }

            if (!String.IsNullOrEmpty(_folder_type))
            {
                AddURLParameter("folder_type", _folder_type);
            }

            // Serializes the accumulated query parameters, starting profile, visible server list
            // and start object into the JSON the page reads as input.
            InputParameters = JsonConvert.SerializeObject(new iwBrowseInputParameters(QueryParameters, _startingProfile, 
                                                                serverList, _startObject));
            return base.InitializeBrowser();
        }

        /// <summary>
        /// A null list or server array counts as one server, so the list is hidden. It is shown
        /// only when not in single-server or local mode and there are at least two servers.
        /// </summary>
        private IWFormServerList GetServerList()
        {
            long serverCount = (_serverList != null && _serverList.servers != null) ? _serverList.servers.Length : 1;
            bool displayServerList = !SingleServerMode && !_localMode && serverCount >= 2;
            return displayServerList ? _serverList : null;
        }

        /// <summary>
        /// Example in local mode: "C:\a b" becomes "offline!C%3A%5Ca+b". Empty values and special
        /// folder names are returned unchanged, as is everything outside local mode.
        /// </summary>
        private string UrlEncodeIfOffline(string value)
        {
            if (LocalMode && !String.IsNullOrEmpty(value) && !_specialFolders.Contains(value))
            {
                return "offline!" + WebUtility.UrlEncode(value);
            }
            return value;
        }

        /// <summary>
        /// The cookie holds the URL-encoded type list of the selected filter, or an empty value
        /// when none matches.
        /// </summary>
        private void SetDefaultTypeFilterCookie()
        {
            var filter = GetDefaultTypeFilter() ?? String.Empty;
            SetCookie("DefaultTypeFilter", WebUtility.UrlEncode(filter));
            Log.Debug("SetCookie:DefaultTypeFilter=" + filter);
        }

        private string GetDefaultTypeFilter()
        {
            if (_typeFilters.Count > 0)
            {
                string selectedFilterKey = "@" + (_selectedFilter ?? "0") + "|";
                foreach (string filter in _typeFilters)
                {
                    if (filter.Contains(selectedFilterKey))
                        return GetTypesFromFilter(filter).Trim();
                }
            }

            return String.Empty;
        }

        private string GetTypesFromFilter(string filter)
        {
            var tokens = filter.Split('|');
            // Returns the text between the first and second '|', or empty when there is no '|'.
            return (tokens.Length > 1) ? tokens[1] ?? String.Empty : String.Empty;
        }

        private bool IsNull(object obj)
        {
            return (obj == null);
        }

        public String ReturnedProfile
        {
            get { return _returnedProfile; }
        }

        public String SelectedObjectsAsJson
        {
            get { return _selectedObjectsAsJson; }
        }

        public String LocationObject
        {
            get { return _locationObject; }
        }

        protected override void BeforeFormClose(CancelEventArgs e)
        {
            // Cancel goes to OnCancel and every other action to PreOnOK; either may set e.Cancel
            // to keep the dialog open.
            if (this.FormSelectedAction == -1)
            {
                OnCancel(e);
            }
            else
            {
                PreOnOK(e);
            }
        }

        protected override void AfterFormClose()
        {
            // PostOnOK runs only after a non-cancel close has completed.
            if (this.FormSelectedAction != -1)
            {
                PostOnOK();
            }
        }

        protected virtual void OnCancel(CancelEventArgs e) { }
        protected virtual void PreOnOK(CancelEventArgs e) { }
        protected virtual void PostOnOK() { }
        #region Work interface wrapper
        /// <summary>
        /// Replaces any actions and buttons with this single action.
        /// </summary>
        protected void SetPickerAction(weldaVo.Work.Tools.WPickerData.WAction wAction)
        {
            if (wAction == null)
            {
                throw new ArgumentNullException(nameof(wAction));
            }
            this.Buttons.Clear();
            this.Actions.Clear();
            this.Actions.Add(wAction.ToString());
        }

        /// <summary>
        /// An empty collection also throws. Compact view replaces the Actions list object with all
        /// actions. Otherwise the first action goes to Actions and the rest to Buttons.
        /// </summary>
        protected void SetPickerActions(weldaVo.Work.Tools.WPickerData.WActions wActions, bool compactView)
        {
            if (wActions == null || wActions.Count == 0)
            {
                throw new ArgumentNullException(nameof(wActions));
            }
            this.Buttons.Clear();
            this.Actions.Clear();
            if (compactView)
            {
                this.Actions = wActions.ToArrayList();
            }
            else
            {
                this.Actions.Add((wActions[0]).ToString());
                for (int i = 1; i < wActions.Count; i++)
                {
                    this.Buttons.Add((wActions[i]).ToString());
                }
             }
        }

        /// <summary>
        /// Returns null on cancel. Otherwise the action index is looked up among Actions, then
        /// Buttons.
        /// </summary>
        protected weldaVo.Work.Tools.WPickerData.WAction GetPickerSelectedAction()
        {
            if (FormSelectedAction < 0)
            {
                return null;
            }
            weldaVo.Work.Tools.WPickerData.WAction act = weldaVo.Work.Tools.WPickerData.WActions.GetActionByID(this.Actions, (uint)this.FormSelectedAction);
            if (act == null)
            {
                act = weldaVo.Work.Tools.WPickerData.WActions.GetActionByID(this.Buttons, (uint)this.FormSelectedAction);
            }
            return act;
        }

        /// <summary>
        /// Raises the handler synchronously with the current server name and returns whatever token
        /// it set. Returns null without a handler or server list.
        /// </summary>
        protected object OnPickerAuthRequired(weldaVo.Work.Tools.WAuthRequiredEventHandler pickerAuthRequired)
        {
            if (pickerAuthRequired == null || this._serverList == null)
            {
                return null;
            }
            weldaVo.Work.Tools.WAuthRequiredEventArgs arg = new weldaVo.Work.Tools.WAuthRequiredEventArgs();
            arg.ServerName = this._serverList.current_server;
            pickerAuthRequired(this, arg);
            return arg.AuthToken;
        }
        #endregion
    }

    /// <summary>
    /// Host name and version are captured once, when the instance is constructed.
    /// </summary>
    public class baseInputParameters
    {
        public String Host { get; set; }
        public String Version { get; set; }

        public baseInputParameters()
        {
            Log.TraceEnter();
            Host = Utils.GetHostName();
            Version = Utils.GetVersion();
            Log.TraceExit();
        }
    }
}
