/*
 * Implements the document-open dialog on top of the shared browse form and exposes it through the
 * IfiwFileOpenForm picker contract. The constructor fixes the mode, the allowed selection types,
 * the caption and the size. InitializeBrowser then lets the active plug-in host cancel the dialog
 * or change the starting location before the base browser starts. Every add-in hook splits on
 * OpenCaller: OutlookAttachDocument raises attachment actions, and only when the host is an
 * OutlookPlugInHost, while any other caller raises the generic open-form actions. Picker use
 * through ShowModal sets RunAsPicker, which turns off the cancel and OK hooks, and derives its
 * result from FormSelectedAction rather than from the dialog result.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace iwForms
{
    /// <summary>
    /// Document open dialog; documents and shortcuts may be selected, and add-ins can change the
    /// start location or veto the dialog and its OK.
    /// </summary>
    public class iwFileOpenForm : baseBrowseForm, IfiwFileOpenForm
    {
        /// <summary>
        /// Name handed to SetFormSizeAndLocation in the constructor.
        /// </summary>
        private const string File_Open = "File_Open";

        public iwFileOpenForm(string baseUrl, object token, IWFormServerList servers = null) : base(baseUrl, token, servers)
        {
            Log.TraceEnter();
            _mode = "open";
            // Default selection list, used until a caller assigns AllowedFileSelectionTypes, whose
            // setter replaces the whole list.
            AllowedSelectionTypes = new ArrayList()
            {
                "document",
                "document_shortcut",
            };

            // settings for C# form only
            Text = "Open";
            // Escape does not close this dialog, unlike the browse form's default.
            CloseOnEsc = false;
            // Wizard is the default, so a caller must set OpenCaller to OutlookAttachDocument
            // before InitializeBrowser runs to get the attachment events and property names.
            OpenCaller = OpenFormCallerType.Wizard;
            // This value is sent to add-ins as the original starting location, and it is what an
            // add-in's change replaces.
            BrowseStartingLocation = "Default";

            SetFormSizeAndLocation(File_Open);

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the real dialog result and leaves RunAsPicker as it is, so the add-in OK and
        /// cancel hooks can still fire; ShowModal behaves differently.
        /// </summary>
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
            Dispose();
        }

        /// <summary>
        /// Multiselect and MultipleSelection both read and write the base _multiselect field, so
        /// either name changes the same setting; MultiVersionSelect and MultipleVersionSelection
        /// share _multiVersionSelect in the same way.
        /// </summary>
        public bool Multiselect
        {
            get
            {
                return _multiselect;
            }
            set
            {
                _multiselect = value;
            }
        }

        public bool MultiVersionSelect
        {
            get
            {
                return _multiVersionSelect;
            }
            set
            {
                _multiVersionSelect = value;
            }
        }

        /// <summary>
        /// Every hook reads this again rather than capturing it once, so changing it between hooks
        /// makes later hooks use the other flow.
        /// </summary>
        public OpenFormCallerType OpenCaller { get; set; }

        public override bool InitializeBrowser()
        {
            // With no plug-in host, add-in hooks are skipped entirely.
            if (WPlugInHost.ThisHost == null)
            {
                return base.InitializeBrowser();
            }

            WFormEventArgs eventArgs = CreateInitializeEventArgs();
            if (this.OpenCaller == OpenFormCallerType.OutlookAttachDocument)
            {
                // For attachment callers, a host that is not the Outlook host gets no event, but
                // the change set is still read afterwards.
                if (WPlugInHost.ThisHost is OutlookPlugInHost)
                {
                    (WPlugInHost.ThisHost as OutlookPlugInHost).OnAction(OutlookPlugInHost.SupportedActions.InitializeAttachForm, eventArgs);
                }
            }
            else
            {
                WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.OnBeforeInitializeOpenForm, eventArgs);
            }

            // The add-in cancelled, so the browser is not initialized and the dialog should not
            // proceed.
            if (eventArgs.Cancel)
            {
                return false;
            }

            // Parse changes from Plug-in                    
            foreach (KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue> pair in eventArgs.PropertyChangeSet)
            {
                // A change is applied only for StartingLocation with the matching value type;
                // other keys and mismatched types are ignored.
                if ((pair.Key == WPropertyName.OpenForm.StartingLocation ||
                     pair.Key == WPropertyName.InsertAttachmentForm.StartingLocation) &&
                    pair.Key.ValueType == pair.Value.GetType())
                {
                    // The cast relies on the ValueType check above. If the change set holds both
                    // StartingLocation keys, the one enumerated last wins.
                    BrowseStartingLocation = ((WStringProperty)pair.Value).Value;
                    Log.Debug(
                        string.Format("plug-in updated starting location: {0}", BrowseStartingLocation));
                }
            }

            // Runs only after the change set has been applied.
            return base.InitializeBrowser();
        }

        /// <summary>
        /// Builds the initialize-hook arguments. Both property sets get the contract of the
        /// caller's flow, and the original set carries the current BrowseStartingLocation under
        /// that flow's property name. ServerName is the display name of the server matching BaseUrl
        /// and Token, or null when no server matches.
        /// </summary>
        private WFormEventArgs CreateInitializeEventArgs()
        {
            WFormEventArgs eventArgs;
            // Attachment and open flows use different contracts and property names, so add-ins see
            // separate event shapes.
            if (this.OpenCaller == OpenFormCallerType.OutlookAttachDocument)
            {
                eventArgs = new WFormEventArgs(
                    new WPropertySet() { Contract = new WPropertySetContract.InsertAttachmentFormOnInitialize() },
                    new WPropertySet() { Contract = new WPropertySetContract.InsertAttachmentFormOnInitialize() });

                eventArgs.ServerName = WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token)?.Display_name;
                eventArgs.OriginalPropertySet.Add(WPropertyName.InsertAttachmentForm.StartingLocation,
                    new WStringProperty(BrowseStartingLocation));
            }
            else
            {
                eventArgs = new WFormEventArgs(
                    new WPropertySet() { Contract = new WPropertySetContract.OpenFormOnInitialize() },
                    new WPropertySet() { Contract = new WPropertySetContract.OpenFormOnInitialize() });

                eventArgs.ServerName = WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token)?.Display_name;
                eventArgs.OriginalPropertySet.Add(WPropertyName.OpenForm.StartingLocation,
                    new WStringProperty(BrowseStartingLocation));
            }

            // Originals are locked as read-only for add-ins; the change set stays writable so
            // add-ins can report overrides.
            eventArgs.OriginalPropertySet.Lock();
            eventArgs.PropertyChangeSet.Lock(false);
            return eventArgs;
        }

        /// <summary>
        /// Built fresh for each call, so Pre and Post OK each see the current selection, parent ID
        /// and action.
        /// </summary>
        private WFormEventArgs CreateOKEventArgs()
        {
            WFormEventArgs eventArgs;
            if (this.OpenCaller == OpenFormCallerType.OutlookAttachDocument)
            {
                eventArgs = new WFormEventArgs(
                    new WPropertySet() { Contract = new WPropertySetContract.InsertAttachmentFormOnOK() },
                    new WPropertySet() { Contract = new WPropertySetContract.InsertAttachmentFormOnOK() });

                eventArgs.ServerName = WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token)?.Display_name;
                // The selection is passed as raw JSON text, the parent ID as a string and the
                // chosen action as an integer, under attachment property names in this branch and
                // open-form names in the else branch.
                eventArgs.OriginalPropertySet.Add(WPropertyName.InsertAttachmentForm.SelectedDocuments,
                    new WRawJsonProperty(SelectedObjectsAsJson));

                eventArgs.OriginalPropertySet.Add(WPropertyName.InsertAttachmentForm.SelectedDocumentsParentID,
                    new WStringProperty(ParentID));

                eventArgs.OriginalPropertySet.Add(WPropertyName.InsertAttachmentForm.SelectedAction,
                    new WIntegerProperty(FormSelectedAction));
            }
            else
            {
                eventArgs = new WFormEventArgs(
                    new WPropertySet() { Contract = new WPropertySetContract.OpenFormOnOK() },
                    new WPropertySet() { Contract = new WPropertySetContract.OpenFormOnOK() });

                eventArgs.ServerName = WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token)?.Display_name;
                eventArgs.OriginalPropertySet.Add(WPropertyName.OpenForm.SelectedDocuments,
                    new WRawJsonProperty(SelectedObjectsAsJson));

                eventArgs.OriginalPropertySet.Add(WPropertyName.OpenForm.SelectedDocumentsParentID,
                    new WStringProperty(ParentID));

                eventArgs.OriginalPropertySet.Add(WPropertyName.OpenForm.SelectedAction,
                    new WIntegerProperty(FormSelectedAction));
            }

            eventArgs.OriginalPropertySet.Lock();
            eventArgs.PropertyChangeSet.Lock(false);
            return eventArgs;
        }

        /// <summary>
        /// Only notifies add-ins; e is never changed, so an add-in cannot keep the dialog open from
        /// here.
        /// </summary>
        protected override void OnCancel(CancelEventArgs e)
        {
            // Picker-mode dialogs never raise add-in events; only the non-picker open flow does.
            if (!RunAsPicker && WPlugInHost.ThisHost != null)
            {
                if (this.OpenCaller == OpenFormCallerType.OutlookAttachDocument)
                {
                    if (WPlugInHost.ThisHost is OutlookPlugInHost)
                    {
                        (WPlugInHost.ThisHost as OutlookPlugInHost).OnAction(OutlookPlugInHost.SupportedActions.CancelAttachForm);
                    }
                }
                else
                {
                    WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.OnCancelOpenForm);
                }
            }
        }

        /// <summary>
        /// An add-in can stop the OK by setting Cancel, which is passed on to e.Cancel.
        /// </summary>
        protected override void PreOnOK(CancelEventArgs e)
        {
            if (!RunAsPicker && WPlugInHost.ThisHost != null)
            {
                WFormEventArgs eventArgs = CreateOKEventArgs();
                if (this.OpenCaller == OpenFormCallerType.OutlookAttachDocument)
                {
                    if (WPlugInHost.ThisHost is OutlookPlugInHost)
                    {
                        (WPlugInHost.ThisHost as OutlookPlugInHost).OnAction(OutlookPlugInHost.SupportedActions.PreAttachFormOK, eventArgs);
                    }
                }
                else
                {
                    WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.OnBeforeOpenFormOK, eventArgs);
                }
                if (eventArgs.Cancel)
                {
                    // Only ever sets Cancel to true, so a cancellation already set on e before
                    // this hook runs is never undone.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs after OK is accepted; add-in cancellation here has no effect.
        /// </summary>
        protected override void PostOnOK()
        {
            if (!RunAsPicker && WPlugInHost.ThisHost != null)
            {
                // New arguments are built here, so anything an add-in wrote into the PreOnOK
                // change set is not carried into this event.
                WFormEventArgs eventArgs = CreateOKEventArgs();
                if (this.OpenCaller == OpenFormCallerType.OutlookAttachDocument)
                {
                    if (WPlugInHost.ThisHost is OutlookPlugInHost)
                    {
                        (WPlugInHost.ThisHost as OutlookPlugInHost).OnAction(OutlookPlugInHost.SupportedActions.PostAttachFormOK, eventArgs);
                    }
                }
                else
                {
                    WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.OnOpenFormOK, eventArgs);
                }
            }
        }

        #region IfiwFileOpenForm Members

        /// <summary>
        /// Picker use: RunAsPicker disables the add-in OK and cancel hooks for this showing.
        /// </summary>
        public DialogResult ShowModal()
        {
            // Set before ShowDialog so the hooks see picker mode during this showing; nothing in
            // this class clears it afterwards, so a later ShowForm on the same instance also skips
            // the hooks.
            RunAsPicker = true;

            DownloadForm = false;
            ShowDialog();
            // The result of ShowDialog is ignored. For example, a FormSelectedAction of -1 returns
            // Cancel and 0 returns OK, whatever DialogResult the form itself closed with.
            return FormSelectedAction == -1 ? DialogResult.Cancel : DialogResult.OK;
        }

        public DialogResult ShowModal(IWin32Window owner)
        {
            RunAsPicker = true;

            DownloadForm = false;
            ShowDialog(owner);
            // Same as the ownerless overload, with the dialog shown modally over owner.
            return FormSelectedAction == -1 ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>
        /// Per idl
        /// </summary>
        public string UrlRoute
        {
            // Plain alias of the base Route with no conversion either way.
            get { return Route; }
            set { Route = value; }
        }


        /// <summary>
        /// Per idl
        /// </summary>
        public string Caption
        {
            // Caption aliases the window Text, so setting it replaces the Open title set in the
            // constructor.
            get { return Text; }
            set { Text = value; }
        }

        public bool MultipleSelection
        {
            get { return Multiselect; }
            set { Multiselect = value; }
        }

        public bool MultipleVersionSelection
        {
            get { return MultiVersionSelect; }
            set { MultiVersionSelect = value; }
        }

        public WPickerData.WOpenTypeFilters TypeFilters
        {
            get
            {
                // The filters are held as an ArrayList in DocumentTypeFilters. The getter wraps
                // them in a new WOpenTypeFilters on each read, and the setter converts back with
                // ToArrayList.
                return new WPickerData.WOpenTypeFilters(DocumentTypeFilters);
            }
            set
            {
                DocumentTypeFilters = value.ToArrayList();
            }
        }

        public uint SelectedTypeFilterIndex
        {
            get
            {
                // Throws if the stored filter is not convertible to a non-negative integer.
                return (uint)System.Convert.ChangeType(this._selectedFilter, typeof(uint));
            }
            set
            {
                // Stored as text; the getter reads _selectedFilter, not SelectedType.
                SelectedType = value.ToString();
            }
        }

        /// <summary>
        /// Thin passes to the base picker setters; the user's choice is read back through
        /// SelectedAction.
        /// </summary>
        public void SetAction(WPickerData.WAction wAction)
        {
            SetPickerAction(wAction);
        }

        public void SetActions(WPickerData.WActions wActions, bool compactView)
        {
            SetPickerActions(wActions, compactView);
        }

        public string StartingLocation
        {
            get { return BrowseStartingLocation; }
            set { BrowseStartingLocation = value; }
        }

        public WPickerData.WAllowedFileSelectionTypes AllowedFileSelectionTypes
        {
            get { return new WPickerData.WAllowedFileSelectionTypes(AllowedSelectionTypes); }
            // Stored as an ArrayList in AllowedSelectionTypes, the same list the constructor fills
            // with the two default types.
            set { AllowedSelectionTypes = value.ToArrayList(); }
        }

        public bool OfflineMode
        {
            // OfflineMode is another name for the base LocalMode flag.
            get { return LocalMode; }
            set { LocalMode = value; }
        }

        public bool ProgressivePageLoading
        {
            get { return ShowFormWhilePageLoading; }
            // ProgressivePageLoading is another name for ShowFormWhilePageLoading.
            set { ShowFormWhilePageLoading = value; }
        }

        public WPickerData.WObjects SelectedDocuments
        {
            get
            {
                WPickerData.WObjects result = null;

                // Null unless an action was chosen, i.e. FormSelectedAction is not negative.
                if (FormSelectedAction >= 0)
                {
                    // Built from the same JSON text that CreateOKEventArgs hands to add-ins as the
                    // selected documents.
                    result = new WPickerData.WObjects(SelectedObjectsAsJson);
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike SelectedDocuments, this is returned without checking FormSelectedAction.
        /// </summary>
        public string SelectedDocumentsParentID { get { return ParentID; } }

        public WPickerData.WAction SelectedAction
        {
            get
            {
                // Delegates entirely to the base picker, which tracks the action chosen in the
                // page.
                return GetPickerSelectedAction();
            }
        }

        public event WAuthRequiredEventHandler PickerAuthRequired;

        protected override object OnPickerAuthRequired()
        {
            // Passes the event's current delegate to the base helper and returns its result; the
            // delegate is null when no handler is attached.
            return OnPickerAuthRequired(PickerAuthRequired);
        }

        #endregion IfiwFileOpenForm Members

        /// <summary>
        /// Replaceable factory; a plug-in implementation wins, with the built-in form as the
        /// fallback when the loader returns null.
        /// </summary>
        public static Func<string, object, IWFormServerList, IfiwFileOpenForm> CreateInstance = (baseUrl, token, servers) =>
        {
            // The loader receives the constructor arguments as an object array in the order
            // baseUrl, token, servers. CreateInstance is a public static field, so assigning
            // another delegate changes how every later caller gets the form.
            IfiwFileOpenForm form = WUIPluginLoader.Load<IfiwFileOpenForm>(new object[] { baseUrl, token, servers });
            if (form == null)
            {
                form = new iwFileOpenForm(baseUrl, token, servers);
            }
            return form;
        };
    }
}
