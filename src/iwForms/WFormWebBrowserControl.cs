/*
 * Wraps a Windows Forms WebBrowser so a form can host a page that talks back through an
 * iwObjectForScripting exposed as the browser's ObjectForScripting. OnHook wires the browser's
 * navigation, completion and key events, and the scripting object's close, unauthorized and
 * server-switch events, to the base class's Invoke methods. OnUnhook undoes each subscription,
 * detaches the scripting object, stops loading and releases docking. Input and output parameter
 * strings live in the scripting object, so both page script and the host can read them. A refresh
 * clears cache entries before navigating again, and debugging support is added at most once per
 * instance.
 */
namespace iwForms
{
    using mshtml;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Web;
    using System.Windows.Forms;
    using Version = System.Version;

    public class WFormWebBrowserControl : WWebBrowserControl
    {
        private iwObjectForScripting _objectForScripting = null;

        /// <summary>
        /// Set the first time OnAllowBrowserDebugging adds debugging support and never cleared in
        /// this class, so later calls add nothing.
        /// </summary>
        private bool FireBugAdded { get; set; }

        public WFormWebBrowserControl(string name)
        {
            CreateInnerBrowser(name);

            _objectForScripting = new iwObjectForScripting();
        }

        /// <summary>
        /// Adopts an existing browser and scripting object instead of creating them; OnHook then
        /// binds this pair together.
        /// </summary>
        public WFormWebBrowserControl(WebBrowser b, iwObjectForScripting o)
        {
            _browser = b;
            _objectForScripting = o;
        }

        protected override void OnHook()
        {
            _browser.Navigated += new WebBrowserNavigatedEventHandler(_browser_Navigated);
            _browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_browser_DocumentCompleted);
            _browser.PreviewKeyDown += new PreviewKeyDownEventHandler(_browser_PreviewKeyDown);
            // Page script reaches this object through window.external. It is assigned here and set
            // to null in OnUnhook, so that access lasts only while the control is hooked.
            _browser.ObjectForScripting = _objectForScripting;

            _objectForScripting.CloseRequestHandler += new iwObjectForScripting.CloseRequest(_objectForScripting_CloseRequestHandler);
            _objectForScripting.OnUnauthorized += new iwObjectForScripting.UnauthorizedHandler(_objectForScripting_OnUnauthorized);
            _objectForScripting.OnSwitchServer += new iwObjectForScripting.SwitchServerHandler(_objectForScripting_OnSwitchServer);
            _browser.Dock = DockStyle.Fill;
        }

        private void _objectForScripting_OnSwitchServer(object source,EventArgs e)
        {
            InvokeServerSwitched(null);
        }

        private void _objectForScripting_OnUnauthorized(object sender, System.EventArgs e)
        {
            InvokeUnauthorized(null);
        }

        private void _objectForScripting_CloseRequestHandler(object source,System.EventArgs e)
        {
            InvokeCloseRequested(null);
        }
        // event handlers
        private void _browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            InvokePreviewKeyDown(e);
        }

        private void _browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Script errors are suppressed and the zoom adjusted before listeners run, so
            // listeners receive the document in its final state.
            SuppressScriptError();
            AdjustZoomFactor();
            InvokeDocumentCompleted(e);
        }

        private void _browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // The property is set on every navigation, before SuppressScriptError runs for the new
            // page.
            _browser.ScriptErrorsSuppressed = true;
            SuppressScriptError();
            InvokeNavigated(e);
        }

        protected override void OnUnhook()
        {
            _browser.Navigated -= new WebBrowserNavigatedEventHandler(_browser_Navigated);
            _browser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(_browser_DocumentCompleted);
            _browser.PreviewKeyDown -= new PreviewKeyDownEventHandler(_browser_PreviewKeyDown);
            _browser.ObjectForScripting = null;

            _objectForScripting.CloseRequestHandler -= new iwObjectForScripting.CloseRequest(_objectForScripting_CloseRequestHandler);
            _objectForScripting.OnUnauthorized -= new iwObjectForScripting.UnauthorizedHandler(_objectForScripting_OnUnauthorized);
            _objectForScripting.OnSwitchServer -= new iwObjectForScripting.SwitchServerHandler(_objectForScripting_OnSwitchServer);
            // Loading is stopped only after all handlers are detached, and DockStyle.None then
            // undoes the fill set in OnHook.
            _browser.Stop();
            _browser.Dock = DockStyle.None;
        }

        protected override void SetOutputParameters(string value)
        {
            _objectForScripting.OutputParameters = value;
        }

        protected override string GetOutputParameters()
        {
            // as string yields null when the stored output is not a string.
            return _objectForScripting.OutputParameters as string;
        }

        protected override void SetInputParameters(string value)
        {
            _objectForScripting.InputParameters = value;
        }

        protected override string GetInputParameters()
        {
            return _objectForScripting.InputParameters;
        }

        protected override void OnResetScripting()
        {
            _objectForScripting.Reset();
        }

        protected override void DisposeInnerBrowser()
        {
            base.DisposeInnerBrowser();
            _objectForScripting = null;
        }

        protected override void OnAllowBrowserDebugging()
        {
            if (!FireBugAdded)
            {
                AddFireBugLite();
                FireBugAdded = true;
            }
        }

        protected override void OnRefresh(string url)
        {
            // Cache entries for the page and for the fixed debugging-script URL are removed, and
            // the current page is cleaned up, before Navigate loads the URL again.
            DeleteUrlFromCache(url);
            DeleteUrlFromCache("https://getfirebug.com/firebug-lite.js#enableTrace");
            CleanupWebPage();
            Navigate(url);
        }
    }
}
