/*
 * Provides the save dialog on top of baseBrowseForm: it starts in "save" mode with only folders
 * selectable, and it is shown either as a plain form through ShowForm or as a picker through
 * ShowModal, which sets RunAsPicker. When it is not a picker and a plug-in host exists,
 * InitializeBrowser sends the host an Initialize action carrying the file name, original document
 * ID, starting location and starting profile, then applies the typed changes the host returns
 * before base initialization runs. PreOnOK and PostOnOK send the chosen name, new profile and save
 * location, and the host can veto initialization or OK. Most picker properties forward to
 * base-class state. A static CreateInstance prefers a plug-in implementation over this form, and
 * the COM-visible iwJSLogger forwards messages to Log.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools;
using Newtonsoft.Json;
using weldaVo.Utilities;

namespace iwForms
{
   /// <summary>
   /// save File dialog
   /// </summary>
   public class iwFileSaveForm : baseBrowseForm, IfiwFileSaveForm, IWNewProfilePicker, IWPicker
    {
      /// <summary>
      /// Settings key handed to SetFormSizeAndLocation, so the size and location of this dialog are
      /// looked up under this name.
      /// </summary>
      private const string File_Save = "File_Save";
      public iwFileSaveForm(string baseUrl, object token, IWFormServerList servers = null) : base(baseUrl, token, servers)
      {
         Log.TraceEnter(Logger.Level.PLUGIN);
         _mode = "save";
         // Restricts the save target to folders by default; picker callers can replace the list
         // through AllowedSaveLocationSelectionTypes.
         AllowedSelectionTypes = new ArrayList() { "folder" };
         this.Text = "Save";
         // Esc is disabled so the save dialog can only be left through its explicit actions.
         this.CloseOnEsc = false;  //Do not allow close on Esc for Save; can't lose uploaded/unsaved file
         // Default start location; the host's Initialize change set or the StartingLocation
         // property can replace it before InitializeBrowser reaches the base class.
         BrowseStartingLocation = "Recent Matters";
         SetFormSizeAndLocation(File_Save);
         Log.TraceExit(Logger.Level.PLUGIN);
      }

      //ifilesaveform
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

        public string SavedFileName
        {
            get
            {
                return _filename;
            }
            set
            {
                // Leading and trailing blanks are removed, so " report.pdf " is stored as
                // "report.pdf"; a null value throws here because Trim is called on it.
                _filename = value.Trim();
            }
        }

        public string StartingDoc
        {
            get 
            { 
                return _startingDoc; 
            }
            set
            {
                _startingDoc = value;
            }
        }

        public string StartingProfile
        {
            get
            {
                return _startingProfile;
            }
            set
            {
                _startingProfile = value;
            }
        }

        public int SelectedType
        {
            get
            {
                // The filter index is held as a string, so setting 3 stores "3" and reading it
                // back gives 3; any text that is not a number reads as -1.
                return ConvertToInt32(_selectedFilter);
            }
            set
            {
                _selectedFilter = value.ToString();
            }
        }

        public string FolderType
        {
            get
            {
                return _folder_type;
            }
            set
            {
                // The value is already a string; null is kept as null rather than converted.
                _folder_type = (value != null) ? value.ToString() : null;
            }
        }

        /// <summary>
        /// Parses a filter index, giving -1 for null, empty, non-numeric or out-of-range text, e.g.
        /// "2" gives 2 and "abc" gives -1.
        /// </summary>
        private int ConvertToInt32(string value)
        {
            Log.TraceEnter(Logger.Level.PLUGIN);
            int p = -1;
            // TryParse leaves p at 0 when it fails, so p is set back to -1 explicitly, keeping 0
            // as a valid index distinct from failure.
            if (!int.TryParse(value, out p))
            {
                p = -1;
            }

            Log.TraceExit(Logger.Level.PLUGIN);
            return p;
        }

        public override bool InitializeBrowser()
        {
            // Picker callers and runs without a host skip the plug-in round trip and go straight
            // to base initialization.
            if (RunAsPicker || WPlugInHost.ThisHost == null)
                return base.InitializeBrowser();

            WFormEventArgs e = CreateInitializeEventArgs();
            WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.Initialize, e);
            // A host cancel stops initialization: false is returned and base.InitializeBrowser is
            // never called.
            if (e.Cancel)
                return false;

            // Only the four known save-form keys are applied; any other key in the change set is
            // ignored.
            foreach (KeyValuePair<WPropertyName.PropertyNameBase, WPropertyValue> item in e.PropertyChangeSet)
            {
                if (item.Key == WPropertyName.SaveForm.FileName)
                {
                    // A change whose value type differs from the type declared by its key is
                    // dropped silently, which also keeps the cast below from yielding null.
                    if (item.Key.ValueType == item.Value.GetType())
                    {
                        SavedFileName = (item.Value as WStringProperty).Value;
                        Log.Debug(string.Format("plug-in updated file name: {0}", SavedFileName));
                    }
                }
                else if (item.Key == WPropertyName.SaveForm.StartingLocation)
                {
                    if (item.Key.ValueType == item.Value.GetType())
                    {
                        BrowseStartingLocation = (item.Value as WStringProperty).Value;
                        Log.Debug(string.Format("plug-in updated starting location: {0}", BrowseStartingLocation));
                    }
                }
                else if (item.Key == WPropertyName.SaveForm.StartingProfile)
                {
                    if (item.Key.ValueType == item.Value.GetType())
                    {
                        // The starting profile travels as raw JSON, so it uses WRawJsonProperty
                        // rather than WStringProperty.
                        StartingProfile = (item.Value as WRawJsonProperty).Value;
                        Log.Debug(string.Format("plug-in updated starting profile: {0}", StartingProfile));
                    }
                }
                else if (item.Key == WPropertyName.SaveForm.FolderType)
                {
                    if (item.Key.ValueType == item.Value.GetType())
                    {
                        // FolderType can be set by the host even though CreateInitializeEventArgs
                        // does not send it in the original set.
                        FolderType = (item.Value as WStringProperty).Value;
                        Log.Debug(string.Format("plug-in updated folder_type: {0}", FolderType));
                    }
                }
            }

            // Runs after the host's changes, so the base initialization sees the updated name,
            // location and profile.
            return base.InitializeBrowser();
        }

        /// <summary>
        /// Both sets use the SaveFormOnInitialize contract; the original values are filled and then
        /// locked, while the change set, which InitializeBrowser reads back, gets Lock(false).
        /// </summary>
        private WFormEventArgs CreateInitializeEventArgs()
        {
            var propertySet = new WPropertySet()
            {
                Contract = new WPropertySetContract.SaveFormOnInitialize()
            };
            var changeSet = new WPropertySet()
            {
                Contract = new WPropertySetContract.SaveFormOnInitialize()
            };

            var serverMgr = weldaVo.iwObjects.WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token);

            WFormEventArgs e = new WFormEventArgs(propertySet, changeSet);
            // ServerName stays null when no server matches this form's URL and token.
            e.ServerName = serverMgr?.Display_name;
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.FileName, new WStringProperty(SavedFileName));
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.OriginalDocumentID, new WStringProperty(StartingDoc));
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.StartingLocation, new WStringProperty(BrowseStartingLocation));
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.StartingProfile, new WRawJsonProperty(StartingProfile));

            e.OriginalPropertySet.Lock();
            e.PropertyChangeSet.Lock(false);

            return e;
        }

        /// <summary>
        /// Builds fresh OK arguments with the file name, the returned profile as NewDocument and
        /// the selected objects as SaveLocation; unlike the Initialize arguments, neither set is
        /// locked here.
        /// </summary>
        private WFormEventArgs CreateOKEventArgs()
        {
            var propertySet = new WPropertySet()
            {
                Contract = new WPropertySetContract.SaveFormOnOK()
            };
            var changeSet = new WPropertySet()
            {
                Contract = new WPropertySetContract.SaveFormOnOK()
            };

            var serverMgr = weldaVo.iwObjects.WServerMgr.Instance.GetServerByUrlnToken(BaseUrl, Token);

            WFormEventArgs e = new WFormEventArgs(propertySet, changeSet);
            e.ServerName = serverMgr?.Display_name;
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.FileName, new WStringProperty(SavedFileName));
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.NewDocument, new WRawJsonProperty(ReturnedProfile));
            e.OriginalPropertySet.Add(WPropertyName.SaveForm.SaveLocation, new WRawJsonProperty(SelectedObjectsAsJson));

            return e;
        }

        /// <summary>
        /// Notifies the host of a cancel only outside picker mode; the event arguments are not
        /// inspected or changed.
        /// </summary>
        protected override void OnCancel(System.ComponentModel.CancelEventArgs e)
        {
            /// don't raise this if the caller is using weldaVo.Work.Tools.Picker
            if (!RunAsPicker && WPlugInHost.ThisHost != null)
                WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.Cancel);
        }

        protected override void PreOnOK(CancelEventArgs e)
        {
            /// don't raise this if the caller is using weldaVo.Work.Tools.Picker
            if (!RunAsPicker && WPlugInHost.ThisHost != null)
            {
                // Only Cancel is read back from these arguments; changes the host writes into
                // their change set are not applied to the form.
                WFormEventArgs ee = CreateOKEventArgs();
                WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.PreOK, ee);
                // Passing the veto on through e.Cancel lets the caller of PreOnOK stop the OK
                // step.
                if (ee.Cancel)
                    e.Cancel = true;
            }
        }
        protected override void PostOnOK()
        {
            if (!RunAsPicker && WPlugInHost.ThisHost != null)
            {
                // New arguments are built after OK, so the host sees the values as they stand once
                // OK has completed.
                WFormEventArgs ee = CreateOKEventArgs();
                WPlugInHost.ThisHost.OnAction(WPlugInHost.SupportedActions.PostOK, ee);
            }
        }

        #region IWNewProfilePicker

        /// <summary>
        /// Picker entry point: it marks the form as a picker so host actions are skipped and
        /// DownloadForm is turned off, and the result comes from FormSelectedAction, where -1 means
        /// Cancel, not from ShowDialog's own result.
        /// </summary>
        public DialogResult ShowModal()
        {
            RunAsPicker = true;
            DownloadForm = false;
            this.ShowDialog();
            return (FormSelectedAction == -1) ? DialogResult.Cancel : DialogResult.OK;
        }

        public DialogResult ShowModal(IWin32Window owner)
        {
            RunAsPicker = true;
            DownloadForm = false;
            this.ShowDialog(owner);
            return (FormSelectedAction == -1) ? DialogResult.Cancel : DialogResult.OK;
        }

        public string UrlRoute
        {
            get
            {
                return Route;
            }
            set
            {
                Route = value;
            }
        }

        public string Caption
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }

        public WPickerData.WSaveTypeFilters TypeFilters
        {
            get
            {
                // Wraps the current DocumentTypeFilters list each time it is read.
                return new WPickerData.WSaveTypeFilters(DocumentTypeFilters);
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
                // SelectedType is -1 when no numeric filter is set, which casts to uint.MaxValue
                // (4294967295) in an unchecked context.
                return (uint)SelectedType;
            }
            set
            {
                SelectedType = (int)value;
            }
        }

        public string StartingLocation
        {
            get
            {
                return BrowseStartingLocation;
            }
            set
            {
                BrowseStartingLocation = value;
            }
        }

        public bool OfflineMode
        {
            get
            {
                return LocalMode;
            }
            set
            {
                LocalMode = value;
            }
        }

        public bool ProgressivePageLoading
        {
            get
            {
                return ShowFormWhilePageLoading;
            }
            set
            {
                ShowFormWhilePageLoading = value;
            }
        }

        #region weldaVo.Work.Tools.IWPicker

        public WPickerData.WAllowedSaveLocationSelectionTypes AllowedSaveLocationSelectionTypes
        {
            get
            {
                return new WPickerData.WAllowedSaveLocationSelectionTypes(AllowedSelectionTypes);
            }
            set
            {
                AllowedSelectionTypes = ((WPickerData.WAllowedObjectSelectionTypes)value).ToArrayList();
            }
        }

        #endregion weldaVo.Work.Tools.IWPicker

        /// <summary>
        /// Alias for SavedFileName with a private getter; outside readers use FileName instead, and
        /// the same trimming applies on set.
        /// </summary>
        public string FileNameWithoutExtension
        {
            set
            {
                SavedFileName = value;
            }
            private get
            {
                return SavedFileName;
            }
        }

        public string OriginalDocumentID
        {
            set
            {
                StartingDoc = value;
            }
            get
            {
                return StartingDoc;
            }
        }

        public void SetAction(WPickerData.WAction wAction)
        {
            base.SetPickerAction(wAction);
        }

        public void SetActions(WPickerData.WActions wActions, bool compactView)
        {
            base.SetPickerActions(wActions, compactView);
        }

        public string StartingProfileAsJson
        {
            set
            {
                StartingProfile = value;
            }
            get
            {
                return StartingProfile;
            }
        }

        public WPickerData.WObject SaveLocation
        {
            get
            {
                // A location exists only after an action was chosen (index 0 or higher); the first
                // of the selected objects is returned, otherwise null.
                if (this.FormSelectedAction >= 0)
                {
                    WPickerData.WObjects objs = new WPickerData.WObjects(SelectedObjectsAsJson);
                    return objs[0];
                }
                return null;
            }
        }

        public WPickerData.WObject NewDocument
        {
            get
            {
                if (this.FormSelectedAction >= 0)
                {
                    // Built from ReturnedProfile, and only after an action was chosen; otherwise
                    // null.
                    return new WPickerData.WObject(ReturnedProfile);
                }
                return null;
            }
        }

        public weldaVo.Work.Tools.WPickerData.WObjectPermissions NewDocumentPermissions
        {
            get
            {
                // Reads trustees from the output parameters JSON; unlike SaveLocation and
                // NewDocument, it does not check FormSelectedAction first.
                WPickerData.WObject wo = new WPickerData.WObject(this.OutputParamsAsJson);

                object userTrustee = wo.GetValueByName("user_trustees");
                object groupTrustee = wo.GetValueByName("group_trustees");
                // No permissions object is made when both trustee lists are absent; one present
                // list is enough to create one.
                if (userTrustee == null && groupTrustee == null)
                    return null;

                return WPickerData.WObjectPermissions.CreateInstance(userTrustee, groupTrustee);
            }
        }
        public WPickerData.WAction SelectedAction
        {
            get
            {
                return base.GetPickerSelectedAction();
            }
        }

        public string FileName
        {
            get
            {
                return SavedFileName;
            }
        }

        public event WAuthRequiredEventHandler PickerAuthRequired;

        protected override object OnPickerAuthRequired()
        {
            // Passes this form's event to the base helper, so a picker caller that subscribed to
            // PickerAuthRequired can answer the authentication request.
            return OnPickerAuthRequired(PickerAuthRequired);
        }

        #endregion weldaVo.Work.Tools.IWNewProfilePicker

        /// <summary>
        /// Replaceable factory held in a static field: a plug-in implementation loaded for the same
        /// URL, token and servers wins, and this form is the fallback.
        /// </summary>
        public static Func<string, object, IWFormServerList, IfiwFileSaveForm> CreateInstance = (baseUrl, token, servers) =>
        {
            IfiwFileSaveForm instance = weldaVo.iwObjects.WUIPluginLoader.Load<IfiwFileSaveForm>(baseUrl, token, servers);

            /// create default form
            if (instance == null)
                instance = new iwFileSaveForm(baseUrl, token, servers);

            return instance;
        };

   }

    /// <summary>
    /// Exposed to COM under a fixed ProgId and GUID with no class interface, so script code can
    /// create it and log through ILogger.
    /// </summary>
    [ComVisible(true)]
    [ProgId("iwForms.iwJSLogger"), ClassInterface(ClassInterfaceType.None), Guid("E2547B15-4A65-4337-B564-F8517D899F9F")]
    public class iwJSLogger : ILogger
    {
        public void Debug(string value)
        {
            // The IsDebugEnabled check avoids writing debug text when debug logging is off; the
            // other levels forward unconditionally.
            if (Log.IsDebugEnabled)
                Log.Debug(value);
        }

        public void Error(string value)
        {
            Log.Error(value);
        }

        public void Warn(string value)
        {
            Log.Warn(value);
        }

        public void Info(string value)
        {
            Log.Info(value);
        }

        public void Fatal(string value)
        {
            Log.Fatal(value);
        }

        /// <summary>
        /// Always returns true, letting callers tell this logger apart from other ILogger
        /// implementations.
        /// </summary>
        public bool isJSLogger()
        {
            return true;
        }
    }
}
