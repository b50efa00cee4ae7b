/*
 * A preloaded browser whose inner control is a form browser, used for the file picker.
 */
using weldaVo.IWInterfaces;

namespace iwForms {
    public class WPreloadedFilePicker : WPreloadedWebBrowser {
        /// <summary>
        /// Static and settable, so the construction used by the factory can be replaced; the
        /// default runs CreateObjects before returning the browser.
        /// </summary>
        public static System.Func<IWPreloadedBrowser> CreateInstance { get; set; } = () => {
            var b = new WPreloadedFilePicker();
            b.CreateObjects();
            return b;
        };

        #region constructors
        protected override void CreateObjects() {
            this._browser = WBrowserControlFactory.CreateFormBrowser();
        }

        public WPreloadedFilePicker() {
        }
        #endregion
    }
}
