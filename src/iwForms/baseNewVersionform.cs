/*
 * Supplies the browser for a baseWebForm. The browser is created once through the factory under a
 * layout suspension, zoomed, added to Controls, and then passed to HookWebBrowser.
 */
using System;
using weldaVo.Utilities;
using System.Windows.Forms;

namespace iwForms
{
    public class baseNewVersionform : baseWebForm
    {
        public baseNewVersionform(string baseUrl, object token) :
            base(baseUrl, token)
        {
            
        }
        
        override protected void PrepareWebBrowser()
        {
            // Returning early keeps repeated calls from creating a second browser.
            if (_browser != null)
                return;
            SuspendLayout();
            _browser = WBrowserControlFactory.CreateFormBrowser("NewVersion");
            _browser.ZoomFactor = _browserZoomFactor;
            _browser.AddToControls(Controls);

            ResumeLayout();

            HookWebBrowser();
            Log.Debug("created new Version Web Browser instance");
        }
    }
}
