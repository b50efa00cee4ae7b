/*
 * Preloads the work pane page, which is the file-picker dialog address with "&mode=emm" added
 * after the locale. It also overrides checkout so that a cached browser is handed out only after
 * waiting up to 15 seconds for it to stop. CreateInstance is a replaceable factory that yields a
 * preloader backed by a work-pane browser factory.
 */
using DotNetBrowser.WinForms;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Text;

namespace iwForms
{
    public class WWorkPanePreloader : WBrowserPreloader
    {
        public static Func<IWBrowserPreloader> CreateInstance { get; set; } = new Func<IWBrowserPreloader>(() => { return new WWorkPanePreloader(new WPreloadedBrowserFactory(WPreloadedBrowserFactory.EPreloadedBrowserType.WorkPane)); });

        protected WWorkPanePreloader(WPreloadedBrowserFactory browserFactory) : base(browserFactory) { }

        public override void Load(IWWeldaVoServer server)
        {
            Log.TraceEnter();

            if (server == null) { throw new ArgumentNullException(nameof(server)); }

            // check if the pane viewer capability is available.
            server.CompatibilityChecker.IsCapabilityAvailable(EnumCapability.PANE_VIEWER);

            var url = new StringBuilder(server.RestHostUrl);
            var prefix = server.WebUrlPrefix?.Trim('/');
            if (!string.IsNullOrEmpty(prefix))
            {
                url.Append("/" + prefix);
            }
            url.Append("/dialogs/file-picker/");
            url.AppendFormat("?locale={0}&mode=emm", Locale.GetUserDefaultUILanguageName());
            var preloadUrl = url.ToString();

            Log.Debug($"work pane preload url: {preloadUrl}");

            Load(preloadUrl, server.Token);

            Log.TraceExit();
        }

        /// <summary>
        /// Returns null when the parameters fail validation or no cached browser is found.
        /// Otherwise the browser is wrapped in a checkout and taken out of BrowserCache, all under
        /// _lock.
        /// </summary>
        public override IWPreloadedBrowserCheckout CheckoutBrowser(string url, object token)
        {
            Log.TraceEnter();

            if (!ValidateParams(url, token)) { return null; }

            IWPreloadedBrowserCheckout checkout = null;

            lock (_lock)
            {
                var browser = GetOrCreateCachedBrowser(url, token, true);

                if (browser != null)
                {
                    // If the browser has not stopped within 15 seconds, it is treated as not
                    // preloaded. The checkout then carries an empty preloaded URL and a null
                    // token, so the caller gets the control without a claimed preloaded page.
                    if (!browser.Object.WaitForStop(15000))
                    {
                        browser.Preloaded = false;
                    }

                    string preloadedUrl = string.Empty;
                    object preloadedToken = null;

                    if (browser.Preloaded)
                    {
                        preloadedUrl = browser.Object.Url;
                        preloadedToken = browser.Object.Token;
                    }

                    checkout = new WPreloadedBrowserCheckout()
                    {
                        BrowserControl = browser.Object.BrowserControl,
                        PreloadedUrl = preloadedUrl,
                        PreloadedToken = preloadedToken
                    };

                    // remove the cached browser from the cache queue.
                    BrowserCache.Remove(browser);

                    Log.Debug($"checked out browser, url: {url}");
                }
            }

            Log.TraceExit();

            return checkout;
        }
    }
}
