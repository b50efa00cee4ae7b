/*
 * Hosts a form dialog in a WebView2 control created under the fixed caller ID "form", using an
 * iwObjectForScripting as the page's shared state. The control's input and output parameters are
 * read from and written to that object. While the control is hooked, the object's close,
 * unauthorized, server-switch, loading-complete and reset-complete events are forwarded to the
 * control's own notifications. The object is reset on scripting reset and released once the inner
 * browser is disposed.
 */
using System;

namespace iwForms
{
    public class WFormWebView2Control : WorkWebView2Control
    {
        public const string BROWSER_CALLER_ID = "form";

        protected iwObjectForScripting _objectForScripting;

        public WFormWebView2Control()
        {
            CreateInnerBrowser(BROWSER_CALLER_ID);

            _objectForScripting = new iwObjectForScripting();
        }

        protected override string GetInputParameters()
        {
            return _objectForScripting.InputParameters;
        }

        /// <summary>
        /// The input value is stored on the scripting object and then also given to the base,
        /// whereas output parameters live only on the scripting object.
        /// </summary>
        protected override void SetInputParameters(string value)
        {
            _objectForScripting.InputParameters = value;

            base.SetInputParameters(value);
        }

        protected override void SetOutputParameters(string value)
        {
            _objectForScripting.OutputParameters = value;         
        }

        protected override string GetOutputParameters()
        {
            return _objectForScripting.OutputParameters as string;
        }

        /// <summary>
        /// Subscribes after the base hook, and OnUnhook removes the same handlers before the base
        /// unhook, so hooking and unhooking run in mirror order.
        /// </summary>
        protected override void OnHook()
        {
            base.OnHook();

            // hookup obj extensions
            _objectForScripting.CloseRequestHandler += ObjectForScripting_CloseRequestHandler;
            _objectForScripting.OnUnauthorized += ObjectForScripting_OnUnauthorized;
            _objectForScripting.OnSwitchServer += ObjectForScripting_OnSwitchServer;
            _objectForScripting.OnDialogLoadingComplete += ObjectForScripting_OnDialogLoadingComplete;
            _objectForScripting.OnDialogResetComplete += ObjectForScripting_OnDialogResetComplete;
        }

        protected override void OnUnhook()
        {
            // unhook obj extensions
            _objectForScripting.CloseRequestHandler -= ObjectForScripting_CloseRequestHandler;
            _objectForScripting.OnUnauthorized -= ObjectForScripting_OnUnauthorized;
            _objectForScripting.OnSwitchServer -= ObjectForScripting_OnSwitchServer;
            _objectForScripting.OnDialogLoadingComplete -= ObjectForScripting_OnDialogLoadingComplete;
            _objectForScripting.OnDialogResetComplete -= ObjectForScripting_OnDialogResetComplete;

            base.OnUnhook();
        }

        private void ObjectForScripting_OnDialogLoadingComplete(object source, EventArgs e)
        {
            OnDialogLoadingComplete();
        }

        private void ObjectForScripting_OnDialogResetComplete(object source, EventArgs e)
        {
            OnDialogResetComplete();
        }

        private void ObjectForScripting_OnSwitchServer(object source, EventArgs e)
        {
            InvokeServerSwitched(EventArgs.Empty);
        }

        private void ObjectForScripting_CloseRequestHandler(object source, EventArgs e)
        {
            InvokeCloseRequested(EventArgs.Empty);
        }

        private void ObjectForScripting_OnUnauthorized(object sender, EventArgs e)
        {
            InvokeUnauthorized(EventArgs.Empty);
        }

        protected override void OnResetScripting()
        {
            _objectForScripting.Reset();
        }

        /// <summary>
        /// The scripting object is cleared only after the base has disposed the inner browser.
        /// </summary>
        protected override void DisposeInnerBrowser()
        {
            base.DisposeInnerBrowser();

            _objectForScripting = null;
        }

        /// <summary>
        /// Hides the base's static method and always resets the data folder that belongs to the
        /// "form" caller ID.
        /// </summary>
        public new static void ResetBrowserDataFolder()
        {
            WorkWebView2Control.ResetBrowserDataFolder(BROWSER_CALLER_ID);
        }
    }
}
