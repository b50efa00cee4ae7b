/*
 * Hosts a task-pane page in a Windows Forms WebBrowser whose ObjectForScripting is a
 * TaskPanelScriptDispatcher wrapping the supplied IWTaskPanelActionHandler. OnHook forwards
 * navigation and key events, and the dispatcher's unauthorized event, to the base class's Invoke
 * methods, and script errors are suppressed after each navigation. Parameter strings are kept only
 * in the dispatcher, and a keyed SetInputParameters overload sets single entries. A native window
 * lookup finds the browser's inner document window, so keyboard focus can be moved into it after a
 * click.
 */
namespace iwForms
{
    using weldaVo.IWInterfaces;
    using weldaVo.Utilities;
    using mshtml;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Web;
    using System.Windows.Forms;
    using Version = System.Version;

    public partial class WTaskPaneWebBrowserControl : WWebBrowserControl
    {
        private HTMLDocument _doc;
        private TaskPanelScriptDispatcher _objectForScripting = null;

        public WTaskPaneWebBrowserControl(IWTaskPanelActionHandler o, string name)
        {
            CreateInnerBrowser(name);
            _objectForScripting = new TaskPanelScriptDispatcher(o);
        }

        protected override void OnHook()
        {
            _browser.Navigating += new WebBrowserNavigatingEventHandler(_browser_Navigating);
            _browser.Navigated += new WebBrowserNavigatedEventHandler(_browser_Navigated);
            _browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_browser_DocumentCompleted);
            _browser.PreviewKeyDown += new PreviewKeyDownEventHandler(_browser_PreviewKeyDown);
            // Page script reaches the dispatcher through window.external once it is assigned here.
            _browser.ObjectForScripting = _objectForScripting;

            _objectForScripting.OnUnauthorized += new TaskPanelScriptDispatcher.UnauthorizedHandler(_objectForScripting_OnUnauthorized);
            _browser.Dock = DockStyle.Fill;
        }

        // event handlers
        private void _browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            InvokePreviewKeyDown(e);
        }

        private void _browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            InvokeNavigating(e);
        }

        private void _objectForScripting_OnUnauthorized(object sender, System.EventArgs e)
        {
            InvokeUnauthorized(null);
        }

        /// <summary>
        /// Logs the focused window handle as 8 hex digits, focuses the control, then moves native
        /// focus to the inner document window and logs the new focus. Any failure is ignored, and
        /// true is returned in every case.
        /// </summary>
        private bool _doc_onclick(IHTMLEventObj pEvtObj)
        {
            Log.Info("_doc_onclick");
            try
            {
                Log.Info(string.Format("Focused window: {0}", NativeMethods.GetFocus().ToString("X8")));
                _browser.Focus();
                NativeMethods.SetFocus(GetBrowserInnerWindow());
                Log.Info(string.Format("re-Focused window: {0}", NativeMethods.GetFocus().ToString("X8")));
            }
            catch
            { }

            return true;
        }

        private IntPtr GetBrowserInnerWindow()
        {
            // Descends the child-window chain Shell Embedding, then Shell DocObject View, then
            // Internet Explorer_Server under the control's handle. If any level is missing, the
            // result is IntPtr.Zero.
            IntPtr hWnd = NativeMethods.FindWindowEx(_browser.Handle, IntPtr.Zero, "Shell Embedding", "");
            if (hWnd != IntPtr.Zero)
            {
                hWnd = NativeMethods.FindWindowEx(hWnd, IntPtr.Zero, "Shell DocObject View", "");
                if (hWnd != IntPtr.Zero)
                {
                    hWnd = NativeMethods.FindWindowEx(hWnd, IntPtr.Zero, "Internet Explorer_Server", "");
                }
            }
            return hWnd;
        }

        private void _browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Suppression is switched on for every navigation, before SuppressScriptError and
            // before listeners are told.
            _browser.ScriptErrorsSuppressed = true;
            SuppressScriptError();
            InvokeNavigated(e);
        }

        protected override void SetOutputParameters(string value)
        {
            _objectForScripting.OutputParameters = value;
        }

        protected override string GetOutputParameters()
        {
            return _objectForScripting.OutputParameters;
        }

        protected override void SetInputParameters(string value)
        {
            _objectForScripting.InputParameters = value;
        }

        public override void SetInputParameters(string id,string value)
        {
            // Only the dispatcher is updated here; the base class is not called.
            _objectForScripting.SetInputParameters(id, value);
        }

        protected override string GetInputParameters()
        {
            return _objectForScripting.InputParameters;
        }

        protected override void DisposeInnerBrowser()
        {
            base.DisposeInnerBrowser();
            // After this runs, the parameter accessors have no dispatcher to use and must not be
            // called.
            _objectForScripting = null;
            _doc = null;
        }
    }
}
