/*
 * A preloaded browser whose inner control is a work-pane browser.
 */
using System;
using weldaVo.IWInterfaces;

namespace iwForms {
    public class WPreloadedWorkPane : WPreloadedWebBrowser {
        /// <summary>
        /// Replaceable creation delegate used by the factory; the default runs CreateObjects before
        /// returning the new browser.
        /// </summary>
        public static Func<IWPreloadedBrowser> CreateInstance { get; set; } = () => {
            var b = new WPreloadedWorkPane();
            b.CreateObjects();
            return b;
        };

        #region constructors
        protected override void CreateObjects() {
            this._browser = WBrowserControlFactory.CreateWorkPaneBrowser();
        }

        public WPreloadedWorkPane() {
        }
        #endregion
    }
}
