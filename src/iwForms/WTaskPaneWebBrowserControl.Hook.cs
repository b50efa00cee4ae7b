using System.Windows.Forms;

namespace iwForms
{
    public partial class WTaskPaneWebBrowserControl
    {
        /// <summary>
        /// A loaded page gets its script errors suppressed and the client's zoom before the
        /// host hears of it.
        /// </summary>
        private void _browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            SuppressScriptError();
            AdjustZoomFactor();
            InvokeDocumentCompleted(e);
        }

        /// <summary>
        /// Detaches what OnHook attached (the browser's events, the page's scripting object and its
        /// sign-in request) and stops the browser.
        /// </summary>
        protected override void OnUnhook()
        {
            _browser.Navigating -= _browser_Navigating;
            _browser.Navigated -= _browser_Navigated;
            _browser.DocumentCompleted -= _browser_DocumentCompleted;
            _browser.PreviewKeyDown -= _browser_PreviewKeyDown;
            _browser.ObjectForScripting = null;
            if (_objectForScripting != null)
            {
                _objectForScripting.OnUnauthorized -= _objectForScripting_OnUnauthorized;
            }
            _browser.Stop();
            _browser.Dock = DockStyle.None;
        }
    }
}
