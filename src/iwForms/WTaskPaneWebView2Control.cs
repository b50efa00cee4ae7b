/*
 * A WebView2 task-pane control whose script parameters are kept in a TaskPanelScriptDispatcher
 * built from the given action handler. Input values are stored on the dispatcher and also passed
 * to the base control, while output values stay on the dispatcher alone. While hooked, the
 * dispatcher's unauthorized notice is raised again as this control's unauthorized event.
 */
using weldaVo.IWInterfaces;
using System;
using System.Windows.Forms;

namespace iwForms {
    public class WTaskPaneWebView2Control : WorkWebView2Control {
        #region static methods
        /// <summary>
        /// One counter shared by all instances, so inner browsers are named taskpane.1, taskpane.2
        /// and so on.
        /// </summary>
        private static int _instance = 0;
        protected static int NextInstance() {
            return ++_instance;
        }
        #endregion

        protected TaskPanelScriptDispatcher _objectForScripting;

        #region constructors
        public WTaskPaneWebView2Control( IWTaskPanelActionHandler o ) {
            CreateInnerBrowser( string.Format( "taskpane.{0}", NextInstance() ) );
            _objectForScripting = new TaskPanelScriptDispatcher( o );
        }
        #endregion

        #region implementation members
        protected override string GetInputParameters() {
            return _objectForScripting.InputParameters;
        }

        protected override void SetInputParameters( string value ) {
            _objectForScripting.InputParameters = value;
            base.SetInputParameters( value );
        }

        /// <summary>
        /// The single value is merged into the dispatcher's parameter set, and the whole combined
        /// set, not just this value, is then passed to the base control.
        /// </summary>
        public override void SetInputParameters( string id, string value ) {
            _objectForScripting.SetInputParameters( id, value );
            base.SetInputParameters( _objectForScripting.InputParameters );
        }

        protected override void SetOutputParameters( string value ) {
            _objectForScripting.OutputParameters = value;
        }

        protected override string GetOutputParameters() {
            return _objectForScripting.OutputParameters;
        }

        protected override void OnHook() {
            base.OnHook();
            _objectForScripting.OnUnauthorized += ObjectForScripting_OnUnauthorized;
        }

        /// <summary>
        /// Unsubscribes before the base unhook, the reverse of the order used in OnHook.
        /// </summary>
        protected override void OnUnhook() {
            _objectForScripting.OnUnauthorized -= ObjectForScripting_OnUnauthorized;
            base.OnUnhook();
        }

        private void ObjectForScripting_OnUnauthorized( object sender, EventArgs e ) {
            InvokeUnauthorized( EventArgs.Empty );
        }

        protected override void DisposeInnerBrowser() {
            base.DisposeInnerBrowser();
            _objectForScripting = null;
        }
        #endregion
    }
}
