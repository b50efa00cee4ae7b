/*
 * Configures the inherited browse form as a location picker and exposes its inherited state
 * through the IfiwBrowseForm interface. The constructor sets browse mode, restricts selection to
 * folders and folder shortcuts, sets a title and starting location, then sizes the form under the
 * "Browse" key. Most properties simply forward to inherited members or to the backing fields
 * _multiselect and _excludeReadOnly, so an interface property and its local twin read and write
 * the same value. ShowModal marks the form as a picker and turns FormSelectedAction into OK or
 * Cancel, and SelectedLocations is only built when an action was chosen. CreateInstance prefers a
 * plugin-loaded implementation and falls back to this class.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Windows.Forms;

namespace iwForms
{
    public class iwBrowseForm : baseBrowseForm, IfiwBrowseForm
    {
        private const string Browse_Form = "Browse";

        public iwBrowseForm(string baseUrl, object token, IWFormServerList servers = null) : base(baseUrl, token, servers)
        {
            Log.TraceEnter();
            _mode = "browse";
            // Default selection set: folders and folder shortcuts only; the
            // AllowedLocationSelectionTypes setter replaces this list wholesale.
            AllowedSelectionTypes = new ArrayList()
            {
                "folder",
                "folder_shortcut",
            };

            // settings for C# form only
            Text = "Choose a Location";
            // Title and starting location are defaults that callers can overwrite after
            // construction through Caption and StartingLocation.
            BrowseStartingLocation = "Recent Matters";

            // Size and location are looked up under the Browse_Form key, "Browse".
            SetFormSizeAndLocation(Browse_Form);
            Log.TraceExit();
        }

        /// <summary>
        /// Returns ShowDialog's own result, unlike ShowModal, which ignores it and derives OK or
        /// Cancel from FormSelectedAction.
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

        public bool ExcludeReadOnlyLocations
        {
            get
            {
                return _excludeReadOnly;
            }
            set
            {
                _excludeReadOnly = value;
            }
        }

        #region IfiwBrowseForm Members

        /// <summary>
        /// Sets RunAsPicker and clears DownloadForm before showing, then reports the outcome from
        /// FormSelectedAction: -1 means no action was chosen and gives Cancel, while any other
        /// value, e.g. 0, gives OK.
        /// </summary>
        public DialogResult ShowModal()
        {
            RunAsPicker = true;

            DownloadForm = false;
            this.ShowDialog();
            return FormSelectedAction == -1 ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>
        /// Same as ShowModal() but parents the dialog to owner.
        /// </summary>
        public DialogResult ShowModal(IWin32Window owner)
        {
            RunAsPicker = true;

            DownloadForm = false;
            this.ShowDialog(owner);
            return FormSelectedAction == -1 ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>
        /// Per idl
        /// </summary>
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

        /// <summary>
        /// Per idl
        /// </summary>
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

        /// <summary>
        /// Forwards to Multiselect, so both properties share the _multiselect field.
        /// </summary>
        public bool MultipleSelection
        {
            get
            {
                return Multiselect;
            }
            set
            {
                Multiselect = value;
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

        /// <summary>
        /// Each read wraps the current ArrayList in a new object; a write replaces the list with
        /// value.ToArrayList(), so passing null throws a NullReferenceException.
        /// </summary>
        public WPickerData.WAllowedLocationSelectionTypes AllowedLocationSelectionTypes
        {
            get
            {
                return new WPickerData.WAllowedLocationSelectionTypes(AllowedSelectionTypes);
            }
            set
            {
                AllowedSelectionTypes = value.ToArrayList();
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

        /// <summary>
        /// Forwards to ExcludeReadOnlyLocations, so both share the _excludeReadOnly field.
        /// </summary>
        public bool HideReadOnlyLocations
        {
            get
            {
                return ExcludeReadOnlyLocations;
            }
            set
            {
                ExcludeReadOnlyLocations = value;
            }
        }

        public void SetAction(WPickerData.WAction wAction)
        {
            SetPickerAction(wAction);
        }

        public void SetActions(WPickerData.WActions wActions, bool compactView)
        {
            SetPickerActions(wActions, compactView);
        }

        /// <summary>
        /// Null unless FormSelectedAction is 0 or more, the same test under which ShowModal reports
        /// OK; otherwise a new WObjects is built from SelectedObjectsAsJson on every read.
        /// </summary>
        public WPickerData.WObjects SelectedLocations
        {
            get
            {
                WPickerData.WObjects result = null;

                if (FormSelectedAction >= 0)
                {
                    result = new WPickerData.WObjects(SelectedObjectsAsJson);
                }
                return result;
            }
        }

        public WPickerData.WAction SelectedAction
        {
            get
            {
                return GetPickerSelectedAction();
            }
        }

        public event WAuthRequiredEventHandler PickerAuthRequired;

        /// <summary>
        /// Hands this form's PickerAuthRequired event to the inherited helper so its subscribers
        /// get the auth request.
        /// </summary>
        protected override object OnPickerAuthRequired()
        {
            return OnPickerAuthRequired(PickerAuthRequired);
        }

        #endregion IfiwBrowseForm Members

        /// <summary>
        /// A public static delegate field, so it can be reassigned to swap the factory; when the
        /// plugin loader returns null, this class is built with the same three arguments.
        /// </summary>
        public static Func<string, object, IWFormServerList, IfiwBrowseForm> CreateInstance = (baseUrl, token, servers) =>
        {
            IfiwBrowseForm form = WUIPluginLoader.Load<IfiwBrowseForm>(new object[] { baseUrl, token, servers });
            if (form == null)
            {
                form = new iwBrowseForm(baseUrl, token, servers);
            }
            return form;
        };
    }
}
