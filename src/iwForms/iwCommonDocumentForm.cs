/*
 * Modal dialog that hosts a task-pane browser and collects the result of the page's actions as
 * JSON text in DocumentOutputParameters. baseWebForm drives the browser lifetime through
 * PrepareWebBrowser and OnReleasePreloadedBrowser, and the page calls back through the
 * IWTaskPanelActionHandler methods. An open action records the chosen document and closes the
 * form, while an edit-profile action only records its data. CreateInstance prefers a form from the
 * plugin loader and falls back to this class.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System;
using System.Windows.Forms;

namespace iwForms
{
    public class iwCommonDocumentForm : baseWebForm, IfiwCommonDocumentForm, IWTaskPanelActionHandler
    {
        private IWBrowserControl _browserTaskPane;

        public string DocumentOutputParameters { get; private set; }

        public iwCommonDocumentForm(string baseUrl, object token) : base(baseUrl, token)
        {
            // Close requests from the page start the same closing sequence that TaskPanelOpen
            // uses.
            CloseRequestHandler += new CloseRequest(OnCloseRequestHandler);

            this.StartPosition = FormStartPosition.Manual;
            this.ShowIcon      = false;
            this.MaximizeBox   = false;
            this.MinimizeBox   = false;
        }


        #region overrides

        #region Form close handler

        protected void OnCloseRequestHandler(object source, EventArgs e)
        {
            StartFormClose();
        }

        #endregion Form close handler

        #region Initiate browser

        /// <summary>
        /// Layout is suspended while the browser control is created and swapped in, then resumed
        /// without forcing a layout pass.
        /// </summary>
        protected override void PrepareWebBrowser()
        {
            this.SuspendLayout();

            _browserTaskPane = WBrowserControlFactory.CreateTaskPaneBrowser(this);

            SwapInPreloadedWebBrowser(_browserTaskPane, null);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Disposes the browser created in PrepareWebBrowser, so PrepareWebBrowser must have run
        /// first.
        /// </summary>
        protected override void OnReleasePreloadedBrowser()
        {
            _browserTaskPane.Dispose();
            _browserTaskPane = null;
        }

        #endregion Initiate browser

        #endregion overrides


        #region IfiwCommonDocumentForm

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
            this.Close();
        }

        public void DisposeForm()
        {
            base.Dispose();
        }

        #endregion IfiwCommonDocumentForm



        #region JS bridge IfiwFileCommonPanel

        /// <summary>
        /// documentID is inserted between quotes as is, so "D1" gives {"message":"open",
        /// "versionId":"D1"}. The value is set before StartFormClose, so callers can read it once
        /// the dialog returns.
        /// </summary>
        public void TaskPanelOpen(string documentID)
        {
            DocumentOutputParameters = "{\"message\":\"open\", \"versionId\":\"" + documentID + "\"}";
            StartFormClose();
        }

        public void TaskPanelCompare(string documentID, string profile)
        {
        }

        /// <summary>
        /// The three arguments are inserted as raw JSON values, so each must already be valid JSON
        /// text such as an object or null. The form stays open.
        /// </summary>
        public void TaskPanelEditProfile(string profile, string checkout_info, string workspace_info)
        {
            DocumentOutputParameters = "{\"profile\":" + profile + ", \"checkout_info\":" + checkout_info + ", \"workspace_info\":" + workspace_info + "}";
        }

        public void TaskPanelReplaceClauses(string clauses)
        {
        }

        public void TaskPanelNavigate(string start_object)
        {
        }

        #endregion JS bridge IfiwFileCommonPanel



        /// <summary>
        /// When the plugin loader yields null, a new instance of this class is built with the same
        /// arguments.
        /// </summary>
        public static Func<string, object, IfiwCommonDocumentForm> CreateInstance = (baseUrl, token) =>
            WUIPluginLoader.Load<IfiwCommonDocumentForm>(baseUrl, token) ?? new iwCommonDocumentForm(baseUrl, token);
    }
}
