/*
 * A work-pane user control for the tracker pane that uses a tracker-pane browser and tracker-pane
 * input parameters.
 */
using weldaVo.IWInterfaces;
using System.Collections.Specialized;

namespace iwForms {
    public class WTrackerPaneUserControl : WWorkPaneUserControl {
        #region static methods
        public static IWWorkPaneUserControl CreateTrackerPaneUserControl( int nWidth, int nHeight ) {
            return new WTrackerPaneUserControl( nWidth, nHeight );
        }
        #endregion

        #region constructors
        /// <summary>
        /// Health checking is turned on with unlimited retry before the control is attached and
        /// sized.
        /// </summary>
        private WTrackerPaneUserControl( int nWidth, int nHeight ) {
            var browserControl = WBrowserControlFactory.CreateTrackerPaneBrowser();
            browserControl.EanbleHealthChecking( EBrowserHealthCheckingLevel.EUnlimitedRetry );
            this.BrowserControl = browserControl as IWorkPaneBrowserControl;
            this.Initialize( nWidth, nHeight );
        }
        #endregion

        #region overriden public methods
        protected override object CreateInputParameters( NameValueCollection nvList ) {
            return new TrackerPaneInputParameters( nvList );
        }

        /// <summary>
        /// The requested level is ignored, and unlimited retry is always applied.
        /// </summary>
        protected override void EnableHealthChecking( IWBrowserControl oControl, EBrowserHealthCheckingLevel level ) {
            oControl.EanbleHealthChecking( EBrowserHealthCheckingLevel.EUnlimitedRetry );
        }
        #endregion
    }
}
