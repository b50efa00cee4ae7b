/*
 * Hosts a task-pane page in a WDotNetBrowserControl. Parameter strings are kept in a
 * TaskPanelScriptDispatcher built around the supplied IWTaskPanelActionHandler, and only the
 * dispatcher's unauthorized event is forwarded to the base class.
 */
namespace iwForms
{
    using weldaVo.IWInterfaces;
    using System.Windows.Forms;

    public class WTaskPaneDotNetBrowserControl : WDotNetBrowserControl
    {
        protected TaskPanelScriptDispatcher _objectForScripting = null;

        public WTaskPaneDotNetBrowserControl(IWTaskPanelActionHandler o, string name)
        {
            CreateInnerBrowser(name);
            // The dispatcher is created after the inner browser and set to null by
            // DisposeInnerBrowser, so the parameter accessors need a live instance.
            _objectForScripting = new TaskPanelScriptDispatcher(o);
        }

        protected override string GetInputParameters()
        {
            return _objectForScripting.InputParameters;
        }

        protected override void SetInputParameters(string value)
        {
           _objectForScripting.InputParameters = value;

            base.SetInputParameters(value);
        }

        public override void SetInputParameters(string id, string value)
        {
            // The dispatcher takes the single id first; the base class then receives the
            // dispatcher's complete InputParameters string, not just this value.
            _objectForScripting.SetInputParameters(id, value);

            base.SetInputParameters(_objectForScripting.InputParameters);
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

            _objectForScripting.OnUnauthorized += new TaskPanelScriptDispatcher.UnauthorizedHandler(_objectForScripting_OnUnauthorized);
        }

        protected override void OnUnhook()
        {
            // Unsubscribed before base.OnUnhook, mirroring OnHook, where the handler is subscribed
            // after base.OnHook.
            _objectForScripting.OnUnauthorized -= new TaskPanelScriptDispatcher.UnauthorizedHandler(_objectForScripting_OnUnauthorized);

            base.OnUnhook();
        }

        private void _objectForScripting_OnUnauthorized(object sender, System.EventArgs e)
        {
            InvokeUnauthorized(null);
        }

        protected override void DisposeInnerBrowser()
        {
            base.DisposeInnerBrowser();
            _objectForScripting = null;
        }
    }
}
