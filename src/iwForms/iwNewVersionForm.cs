/*
 * Hosts the web page for creating a new document version and turns what the page returns into an
 * action index, output JSON and a type filter. Unless running as a picker, ShowDialog first lets
 * the plug-in host see, cancel or change the starting profile. It then packs the document id,
 * mode, type filters and filter index into URL and input parameters before the base dialog opens.
 * When the page asks to close, OnCloseRequested records the result and runs BeforeFormClose, where
 * a plug-in may veto; only then does closing start, and AfterFormClose sends the post-OK
 * notification.
 */
using DotNetBrowser.Controls;
using DotNetBrowser.Logging;
using DotNetBrowser.WinForms;
using DotNetBrowser.WinFormsNoXWalk;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using static weldaVo.Work.Tools.WPickerData;
using weldaVo.iwObjects;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using static weldaVo.Work.Tools.WPlugInHost;
using static weldaVo.Work.Tools.WPropertyName;

namespace iwForms
{
	public class iwNewVersionForm : baseWebForm, IfiwNewVersionForm, IWNewVersionPicker
	{
		/// <summary>
		/// Filter index kept as text. SelectedType parses it, giving -1 when it is not an integer,
		/// and OnCloseRequested overwrites it from the page output.
		/// </summary>
		protected string _selectedFilter = string.Empty;
		protected ArrayList _typeFilters =
			  new ArrayList();
		/// <summary>
		/// Starting profile JSON; a plug-in may replace it in ShowDialog before it is parsed into
		/// the input parameters.
		/// </summary>
		string _startingProfile = string.Empty;

		const string NEW_VERSION = "New_Version";
		/// <summary>
		/// Action text the page sends to pick a different document; GetActionAsIndex maps it to
		/// ACTION_FILE_PICK.
		/// </summary>
		private const string SELECT_DOCUMENT = "new_version_select_document";
		private const int ACTION_FILE_PICK = 1;
		private const string PICKER_ROUTE = "/work/dialogs/document-properties/";

		private bool _localMode = false;
		private string _docID = string.Empty;
		private string _selectedAction = string.Empty;
		/// <summary>
		/// Raw output JSON from the page, read by the OK notifications and NewVersionDocument
		/// through ExtractDocProfileAsJson.
		/// </summary>
		private string _output = string.Empty;

		public iwNewVersionForm(string baseUrl, object token) : base(baseUrl, token)
		{
			Log.TraceEnter();

			Text = "New Version";

			Route = PICKER_ROUTE;

			SetFormSizeAndLocation(NEW_VERSION);

			_token = token;

			_docID = !string.IsNullOrEmpty(DocID) ? DocID : _docID;

			// Page close requests arrive here; OnCloseRequested removes itself only once a close
			// actually goes ahead.
			CloseRequestHandler += OnCloseRequested;

			CloseOnEsc = false;

			AllowBrowserHealthChecking();

			Log.TraceExit();
		}

		/// <summary>
		/// Set only by the three-argument constructor; outside local mode it supplies the user and
		/// customer ids sent to the page.
		/// </summary>
		private readonly IWFormServer _formServer = null;
		public iwNewVersionForm(string baseUrl, object token, IWFormServer server) :
			this(baseUrl, token)
		{
			_formServer = server;
		}

		public DialogResult ShowForm()
		{
			return ShowDialog();
		}

		public DialogResult ShowForm(IWin32Window owner)
		{
			return ShowDialog(owner);
		}

		public void CloseForm()
		{
			Close();
		}

		public void DisposeForm()
		{
			base.Dispose();
		}

        /// <summary>
        /// Falls back to the computed default size only when no saved size and location can be
        /// restored for this form name.
        /// </summary>
        protected void SetFormSizeAndLocation(string formName)
        {
            _formName = formName;
  
            if (!Utils.RestoreFormSizeAndLocation(formName, this))
            {
                SetDefaultFormSize();
            }
        }

        /// <summary>
        /// Example: a 32 px icon, a 16 px frame (Width minus ClientSize.Width) and a 1920 px
        /// working area give ideal 766 and max 1113. Width is max(640, min(766, 1113)) = 766.
        /// Height is max(371, min(444, 645)) = 444.
        /// </summary>
        private void SetDefaultFormSize()
        {
            const float DefaultPanelScale = 0.58f;
            const int iconBaseSize = 750;
            const int DefaultFormMinWidth = 640;

            // Scales the 750 base by the system icon size relative to 32 px, then adds the frame
            // width.
            int idealPanelWidth = iconBaseSize * SystemInformation.IconSize.Width / 32 + Width - ClientSize.Width;

            int maxPanelWidth = (int)(SystemInformation.WorkingArea.Width * DefaultPanelScale);
            int panelWidth = Math.Max(DefaultFormMinWidth, Math.Min(idealPanelWidth, maxPanelWidth));
            int panelHeight = Math.Max((int)(DefaultFormMinWidth * DefaultPanelScale), Math.Min((int)(idealPanelWidth * DefaultPanelScale), (int)(maxPanelWidth * DefaultPanelScale)));

            PreferredFormSize = new Size(panelWidth, panelHeight);
        }

        public string DocID {
			get { return _docID; }
			set { _docID = value; }
		}

		public bool LocalMode
		{
			get { return _localMode; }
			// Setting false does not re-allow health checking; only the constructor allows it.
			set {
				_localMode = value;
				//If Local Mode, don't need to Allow Browser HealthChecking
				if (_localMode)
				{
					DisallowBrowserHealthChecking();
				}
			}
		}

		/// <summary>
		/// Recomputed on every read: -1 for cancel, 0 when no action is set, 1 for document pick,
		/// otherwise the numeric action.
		/// </summary>
		public int FormSelectedAction
		{
			get
			{
				return GetActionAsIndex();
			}
		}

		public int SelectedType
		{
			get
			{
				return ConvertToInt32(_selectedFilter);
			}
			set
			{
				_selectedFilter = value.ToString();
			}
		}

		/// <summary>
		/// Comparisons ignore case. Any other action text must be an integer string, because it
		/// goes straight to Convert.ToInt32.
		/// </summary>
		private int GetActionAsIndex()
		{
			if (string.IsNullOrEmpty(_selectedAction))
				return 0;

			if (string.Compare(_selectedAction, "cancel", true) == 0)
				return -1;

			if (string.Compare(_selectedAction, SELECT_DOCUMENT, true) == 0)
				return ACTION_FILE_PICK;

			return Convert.ToInt32(_selectedAction);
		}

		public string OutputParamsAsJSON
		{
			get
			{
				return _output;
			}
		}

		public string StartingProfile
		{
			get { return _startingProfile; }
			set { _startingProfile = value; }
		}

		public ArrayList DocumentTypeFilters
		{
			get
			{
				return _typeFilters;
			}
			set
			{
				_typeFilters = value;
			}
		}

		private void OnCloseRequested(object source, EventArgs e)
		{
			Log.TraceEnter();

			// Every close request re-reads action, output and filter, so a vetoed request followed
			// by a new one uses the newer values.
			iwBrowseOutputParameters browseOutputParameters =
				new iwBrowseOutputParameters(OutputParameters, LocalMode);
			_selectedAction = browseOutputParameters.action;
			_output = browseOutputParameters.outputParams;
			// A missing filter becomes "0", not empty.
			_selectedFilter = browseOutputParameters.filter ?? "0";

			//in case of unknown message from plugin, 
			//but has proper doc profile, show existing new version dialog
			if (string.IsNullOrEmpty(_selectedAction) &&
				!browseOutputParameters.ContainsDocProfile())
			{
				 _selectedAction = "cancel";
			}

			CancelEventArgs beforeFormCloseArg = new CancelEventArgs(false);
			BeforeFormClose(beforeFormCloseArg);

			// On a veto the handler stays subscribed, so the page can request closing again.
			if (beforeFormCloseArg.Cancel)
			{
				Log.TraceExit("request cancelled by plug-in");
				return;
			}

			// Unsubscribed before closing starts, so later close requests no longer reach this
			// handler.
			CloseRequestHandler -= OnCloseRequested;

			StartFormClose();

			Log.TraceExit();
		}

		public new DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}

		public new DialogResult ShowDialog(IWin32Window w)
		{
			Log.TraceEnter();

			// Picker mode, set by ShowModal, skips the plug-in's initialize notification.
			if (!RunAsPicker)
			{
				if (WPlugInHost.ThisHost != null)
				{
					WFormEventArgs e = CreateInitializeEventArgs();

					WPlugInHost.ThisHost.OnAction(
						SupportedActions.WBPF_AUTOMATION_ACTION_NEW_VERSION_INIT,
						e);

					// A plug-in cancel returns Cancel without opening the page.
					if (e.Cancel)
						return DialogResult.Cancel;

					foreach (var keyValue in e.PropertyChangeSet)
					{
						// A change is applied only for the starting profile key and only when the
						// value's runtime type matches the key's declared type; all other changes
						// are ignored.
						if (keyValue.Key == NewVersionForm.StartingProfile &&
							keyValue.Key.ValueType == keyValue.Value.GetType())
						{
							StartingProfile = ((keyValue.Value) as WRawJsonProperty).Value;
							Log.Debug($"plug-in updated starting profile: {StartingProfile}");
						}
					}
				}
			}

			if (_localMode)//user select Open offline Version
			{
				StartLocalHttpServer("/work/dialogs/document-properties/index.html");
			}

			AddURLParameter("id", _docID);
			AddURLParameter("action", "newVersion");
			AddURLParameter("local", _localMode.ToString().ToLowerInvariant());
			// Filters are joined with "$", e.g. "2" and "5" become "2$5".
			if (!IsNull(_typeFilters))
			{
				AddURLParameter("typefilters", String.Join("$", _typeFilters.ToArray()));
			}
			AddURLParameter("dfindex", _selectedFilter);
			if (!_localMode && _formServer != null)
			{
				AddURLParameter("userId", _formServer.LoginUserId);
				AddURLParameter("customerId", _formServer.CustomerId);
			}

			InputParameters = JsonConvert.SerializeObject(
				new iwNewVersionInputParameters(QueryParameters, _startingProfile));

			Log.TraceExit();

			return base.ShowDialog(w);
		}

		private bool IsNull(object obj)
		{
			return null == obj;
		}

		private int ConvertToInt32(string value)
		{
			Log.TraceEnter();

			int result;

			if (!int.TryParse(value, out result))
			{
				result = -1;
			}

			Log.TraceExit();

			return result;
		}

		protected override void BeforeFormClose(CancelEventArgs e)
		{
			// Cancel notifies OnCancel and document pick sends nothing. Every other index,
			// including 0, goes to PreOnOK, whose veto cancels the close.
			if (FormSelectedAction == -1)
			{
				OnCancel(e);
			}
			else if (FormSelectedAction !=  ACTION_FILE_PICK)
			{
				PreOnOK(e);
			}
		}

		protected override void AfterFormClose()
		{
			// Post-OK runs for every non-cancel action, including document pick, which had no
			// pre-OK call.
			if (FormSelectedAction != -1)
			{
				PostOnOK();
			}
		}

		private WFormEventArgs CreateInitializeEventArgs()
		{
			// The original set is locked and the change set left open, so a plug-in reports edits
			// through PropertyChangeSet, which ShowDialog reads back.
			WFormEventArgs e = new WFormEventArgs(new WPropertySet(), new WPropertySet());
			// Server name is null when no server matches the URL and token.
			e.ServerName = WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token)?.Display_name;
			e.OriginalPropertySet.Add(NewVersionForm.OriginalDocumentID, new WStringProperty(DocID));
			e.OriginalPropertySet.Add(NewVersionForm.StartingProfile, new WRawJsonProperty(StartingProfile));
			e.OriginalPropertySet.Lock(true);
			e.PropertyChangeSet.Lock(false);
			return e;
		}

		private WFormEventArgs CreateOKEventArgs()
		{
			WFormEventArgs e = new WFormEventArgs(new WPropertySet(), new WPropertySet());
			e.ServerName = WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token)?.Display_name;
			// Built anew for each of pre-OK and post-OK from the current output.
			e.OriginalPropertySet.Add(NewVersionForm.NewVersionDocument, new WRawJsonProperty(ExtractDocProfileAsJson(OutputParamsAsJSON)));
			e.OriginalPropertySet.Lock(true);
			e.PropertyChangeSet.Lock(false);
			return e;
		}

		/// <summary>
		/// Group trustees are merged into the user trustee array, which is added to the profile as
		/// "documentSecurity". For example, user [a] and group [b] give [a, b]. Without a user
		/// array, the group array is used alone. Any exception is swallowed, leaving the profile as
		/// it was.
		/// </summary>
		private void AddTrusteesIntoProfile(object doc_profile, object oParsedOutput)
		{
			JObject rootObject = oParsedOutput as JObject;
			if (null != rootObject)
			{
				JToken token = doc_profile as JToken;
				if (null != token)
				{
					try
					{
						JToken obj1 = rootObject.SelectToken("user_trustees");
						JToken obj2 = rootObject.SelectToken("group_trustees");
						JArray jtoken = obj1 as JArray;
						if (jtoken != null)
						{
							jtoken?.Merge(obj2);
						}
						else
						{
							jtoken = obj2 as JArray;
						}

						JProperty property = new JProperty("documentSecurity", jtoken);
						AddProperty(token, property);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Appends the property at the end, or as the first entry of an empty object. Parents that
		/// are not JObject and values that are not JProperty are ignored. A duplicate name throws,
		/// which the caller catches.
		/// </summary>
		private void AddProperty(object parent, object property)
		{
			JObject obj = parent as JObject;
			if (null != obj)
			{
				JProperty newEntry = property as JProperty;
				if (null != newEntry)
				{
					if (null != obj.Last)
					{
						obj.Last.AddAfterSelf(newEntry);
					}
					else
					{
						obj.AddFirst(newEntry);
					}
				}
			}
		}

		/// <summary>
		/// Returns the "doc_profile" subtree, or the whole output when that key is absent, with
		/// trustees added. Null or invalid JSON logs a warning and returns an empty string.
		/// </summary>
		private string ExtractDocProfileAsJson(string outputAsJson)
		{
			JObject parsedOutput = null;
			try
			{
				parsedOutput = JObject.Parse(outputAsJson);
				if (null != parsedOutput)
				{
					var doc_profile = parsedOutput.SelectToken("doc_profile");
					if (null == doc_profile)
					{
						doc_profile = parsedOutput;
					}

					AddTrusteesIntoProfile(doc_profile, parsedOutput);

					// A doc_profile that is not an object gets no trustees, since AddProperty
					// ignores it, and is returned as its text.
					return doc_profile.ToString();
				}
			}
			catch { }

			Log.Warn("Not valid json output: " + outputAsJson);

			return string.Empty;
		}

		/// <summary>
		/// The plug-in gets no event arguments here, so it cannot veto a cancel.
		/// </summary>
		protected virtual void OnCancel(CancelEventArgs e)
		{
			if (!RunAsPicker)
			{
				if (WPlugInHost.ThisHost != null)
				{
					WPlugInHost.ThisHost.OnAction(
						SupportedActions.WBPF_AUTOMATION_ACTION_NEW_VERSION_CANCEL,
						null);
				}
			}
		}

		protected virtual void PreOnOK(CancelEventArgs e)
		{
			if (!RunAsPicker)
			{
				if (WPlugInHost.ThisHost != null)
				{
					WFormEventArgs e1 = CreateOKEventArgs();

					WPlugInHost.ThisHost.OnAction(
						SupportedActions.WBPF_AUTOMATION_ACTION_NEW_VERSION_PREOK,
						e1);

					if (e1.Cancel)
						e.Cancel = true;
				}
			}
		}

		protected virtual void PostOnOK()
		{
			if (!RunAsPicker)
			{
				if (WPlugInHost.ThisHost != null)
				{
					WFormEventArgs eventArgs = CreateOKEventArgs();

					WPlugInHost.ThisHost.OnAction(
						SupportedActions.WBPF_AUTOMATION_ACTION_NEW_VERSION_POSTOK,
						eventArgs);
				}
			}
		}

		protected override EBrowserHealthCheckingLevel GetHealthCheckingLevel()
		{
			//if HealthChecking is not allowed, do not check the health.
			//It can be disallowed by the HostApp workflow.
			if (!HealthCheckingAllowed)
			{
				return EBrowserHealthCheckingLevel.None;
			}

			return EBrowserHealthCheckingLevel.Full;
		}

		/// <summary>
		/// After the base teardown, the NewVersion preloader and the browser data folder are reset.
		/// </summary>
		protected override void RemoveAndDestoryBrowserControl()
		{
			base.RemoveAndDestoryBrowserControl();
			var preloader = WBrowserPreloaders.Instance?.GetPreloader(
				EBrowserPreloaderTypes.NewVersion);
			preloader?.Reset();
			WBrowserControlFactory.ResetFormBrowserDataFolder();
		}

		/// <summary>
		/// Any action other than cancel, including 0 and document pick, reports OK.
		/// </summary>
		public DialogResult ShowModal()
		{
			RunAsPicker = true;
			ShowDialog();

			if (FormSelectedAction != -1) return DialogResult.OK;
			
			return DialogResult.Cancel;
		}

		public DialogResult ShowModal(IWin32Window owner)
		{
			RunAsPicker = true;
			ShowDialog(owner);

			if (FormSelectedAction != -1) return DialogResult.OK;

			return DialogResult.Cancel;
		}

		public string UrlRoute
		{
			get { return Route; }
			set { Route = value; }
		}

		public string Caption
		{
			get { return Text; }
			set { Text = value; }
		}

		public WSaveTypeFilters TypeFilters
		{
			get { return new WSaveTypeFilters(_typeFilters); }
			set { _typeFilters = value.ToArrayList(); }
		}

		/// <summary>
		/// A SelectedType of -1 casts to uint.MaxValue.
		/// </summary>
		public uint SelectedTypeFilterIndex
		{
			get { return (uint)SelectedType; }
			set { SelectedType = (int)value; }
		}

		public bool OfflineMode
		{
			get { return LocalMode; }
			set { LocalMode = value; }
		}

		public string OriginalDocumentID
		{
			get { return DocID; }
			set { DocID = value; }
		}

		public string StartingProfileAsJson
		{
			get { return StartingProfile; }
			set { StartingProfile = value; }
		}

		public WPickerData.WObject NewVersionDocument
		{
			get
			{
				// Cancel gives null; otherwise the profile may be an empty string if the output
				// was not valid JSON.
				if (FormSelectedAction >= 0)
				{
					return new WPickerData.WObject(ExtractDocProfileAsJson(OutputParamsAsJSON));
				}
				return null;
			}
		}

		public event WAuthRequiredEventHandler PickerAuthRequired;

		/// <summary>
		/// Returns whatever AuthToken the subscribers leave in the arguments.
		/// </summary>
		protected override object OnPickerAuthRequired()
		{
			var ev = new WAuthRequiredEventArgs();
			PickerAuthRequired?.Invoke(this, ev);
			return ev.AuthToken;
		}

		/// <summary>
		/// A plug-in-loaded implementation wins; this class is built only when the loader returns
		/// null.
		/// </summary>
		public static Func<string, object, IfiwNewVersionForm> CreateInstance =
			(baseUrl, token) =>
			{
				IfiwNewVersionForm pNewVersionForm =
					WUIPluginLoader.Load<IfiwNewVersionForm>(baseUrl, token);

				if (pNewVersionForm == null)
					pNewVersionForm = new iwNewVersionForm(baseUrl, token);

				return pNewVersionForm;
			};

		/// <summary>
		/// The server reaches only the fallback instance, not a plug-in-loaded form.
		/// </summary>
		public static Func<string, object, IWFormServer, IfiwNewVersionForm> CreateInstanceWithServer =
			(baseUrl, token, frmServer) =>
			{
				IfiwNewVersionForm pNewVersionForm =
					WUIPluginLoader.Load<IfiwNewVersionForm>(baseUrl, token);

				if (pNewVersionForm == null)
					pNewVersionForm = new iwNewVersionForm(baseUrl, token, frmServer);

				return pNewVersionForm;
			};
	}
}
