/*
 * Adapts a WDotNetBrowserControl for forms by keeping the input and output parameter strings in an
 * iwObjectForScripting. The close, unauthorized and server-switch events of that object are turned
 * into the base class's Invoke calls. OnHook and OnUnhook attach and detach these handlers in
 * mirrored order around the base hooks, and Ctrl-key previews are intercepted to zoom the browser
 * view.
 */
namespace iwForms
{
    using System.Windows.Forms;

    public class WFormDotNetBrowserControl : WDotNetBrowserControl
    {
        /// <summary>
        /// Created in the constructor and set to null by DisposeInnerBrowser, so the parameter
        /// accessors and OnResetScripting must not run after disposal.
        /// </summary>
        protected iwObjectForScripting _objectForScripting;

        public WFormDotNetBrowserControl(string name)
        {
            CreateInnerBrowser(name);

            _objectForScripting = new iwObjectForScripting();
        }

        protected override string GetInputParameters()
        {
            return _objectForScripting.InputParameters;
        }

        protected override void SetInputParameters(string value)
        {
            _objectForScripting.InputParameters = value;

            // The value is stored first and then passed to the base class, so the scripting object
            // already holds it when base processing runs.
            base.SetInputParameters(value);
        }

        protected override void SetOutputParameters(string value)
        {
            _objectForScripting.OutputParameters = value;
        }

        protected override string GetOutputParameters()
        {
            return (string)_objectForScripting.OutputParameters;
        }

        protected override void OnHook()
        {
            base.OnHook();
            _objectForScripting.CloseRequestHandler += new iwObjectForScripting.CloseRequest(_objectForScripting_CloseRequestHandler);
            _objectForScripting.OnUnauthorized += new iwObjectForScripting.UnauthorizedHandler(_objectForScripting_OnUnauthorized);
            _objectForScripting.OnSwitchServer += new iwObjectForScripting.SwitchServerHandler(_objectForScripting_OnSwitchServer);
        }

        protected override void OnUnhook()
        {
            // Removing a fresh delegate works because delegates compare equal by target and
            // method. Subscriptions are dropped before base.OnUnhook, the reverse of the order in
            // OnHook.
            _objectForScripting.CloseRequestHandler -= new iwObjectForScripting.CloseRequest(_objectForScripting_CloseRequestHandler);
            _objectForScripting.OnUnauthorized -= new iwObjectForScripting.UnauthorizedHandler(_objectForScripting_OnUnauthorized);
            _objectForScripting.OnSwitchServer -= new iwObjectForScripting.SwitchServerHandler(_objectForScripting_OnSwitchServer);
            base.OnUnhook();
        }

        private void _objectForScripting_OnSwitchServer(object source, System.EventArgs e)
        {
            // Each of the three handlers discards the event arguments and passes null to its base
            // Invoke method.
            InvokeServerSwitched(null);
        }

        private void _objectForScripting_CloseRequestHandler(object source, System.EventArgs e)
        {
            InvokeCloseRequested(null);
        }

        private void _objectForScripting_OnUnauthorized(object sender, System.EventArgs e)
        {
            InvokeUnauthorized(null);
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

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e, ref bool handled)
        {
            if (e.Control)
            {
                // The character returned by GetCharsFromKeys for this key and Shift state is
                // compared as well as the key codes, so Ctrl with whichever key produces +, - or 0
                // also zooms.
                string key = GetCharsFromKeys(e.KeyCode, e.Shift, false);
                if (Keys.Oemplus == e.KeyCode || Keys.Add == e.KeyCode || "+" == key)
                {
                    _browser.BrowserView.ZoomIn();
                    // handled is set only when a zoom step ran; other Ctrl combinations and keys
                    // pressed without Ctrl pass through untouched.
                    handled = true;
                }
                else if (Keys.OemMinus == e.KeyCode || Keys.Subtract == e.KeyCode || "-" == key)
                {
                    _browser.BrowserView.ZoomOut();
                    handled = true;
                }
                else if (Keys.D0 == e.KeyCode || "0" == key)
                {
                    _browser.BrowserView.ZoomReset();
                    handled = true;
                }
            }
        }
    }
}
