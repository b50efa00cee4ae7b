/*
 * A tracker-pane DotNetBrowser control in which all instances share one browser context, and so
 * share cookies and local storage.
 */
using DotNetBrowser;
using weldaVo.IWInterfaces;

namespace iwForms {
    public class WTrackerPaneDotNetBrowserControl : WWorkPaneDotNetBrowserControl {
        #region constructors
        protected WTrackerPaneDotNetBrowserControl( BrowserContext oContext ) : base(false) {
            CreateInnerBrowser( "DotNetBrowser2", true, true, GetDataDirectory(), false, oContext );
        }

        /// <summary>
        /// The first instance is created with a null context; the context it ends up with is stored
        /// and handed to every later instance.
        /// </summary>
        public static IWorkPaneBrowserControl CreateInstance() {
            var o = new WTrackerPaneDotNetBrowserControl( CommonBrowserContext );
            if ( CommonBrowserContext == null )
                CommonBrowserContext = o.BrowserContext;

            return o;
        }
        #endregion

        #region properties
        public BrowserContext BrowserContext {
            get {
                return _browser.BrowserView.Context;
            }
        }
        #endregion

        // Common connections for first-party cookies and local storage
        private static BrowserContext CommonBrowserContext;
    }
}
