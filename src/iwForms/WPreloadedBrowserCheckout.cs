/*
 * Pairs a browser control with the URL and token it was preloaded with.
 */
using weldaVo.IWInterfaces;

namespace iwForms {
    public class WPreloadedBrowserCheckout : IWPreloadedBrowserCheckout {
        public IWBrowserControl BrowserControl { get; set; }
        public string PreloadedUrl { get; set; }
        public object PreloadedToken { get; set; }
    }
}
