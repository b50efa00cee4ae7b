/*
 * Keeps browser objects preloaded with pages so that later callers can borrow one that already
 * shows the page. WBrowserPreloader holds a cache of entries, each found by asking its browser
 * object whether it matches a URL. Load finds or creates an entry and, if it is free and not yet
 * preloaded, gives the browser to a hidden WBrowserPreloadingForm that navigates it and raises
 * PreloadingComplete when it closes. CheckoutBrowser lends out an entry's control, and
 * ReturnBrowser either disposes it or checks it back in as preloaded with the URL the caller ended
 * on; every cache change runs under _lock. WBrowserPreloaders keeps a static Instance holding an
 * optional file picker preloader and an optional work pane preloader, chosen by
 * EBrowserPreloaderTypes flags.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using Win32 = Microsoft.Win32;
using WLog = weldaVo.Utilities.Log;

namespace iwForms
{
    public abstract class WBrowserPreloader : IWBrowserPreloader, IDisposable
    {
        /// <summary>
        /// <see cref="IWBrowserPreloader.PreloadingComplete"/>
        /// </summary>
        public event EventHandler<string> PreloadingComplete;

        /// <summary>
        /// Subclasses implement this per server; the base class supplies the protected Load(url,
        /// token) overload that does the cache lookup and starts preloading.
        /// </summary>
        public abstract void Load(IWWeldaVoServer server);

        /// <summary>
        /// Used only by GetOrCreateCachedBrowser to make a new browser object when no cached entry
        /// matches a URL.
        /// </summary>
        protected WPreloadedBrowserFactory BrowserFactory { get; set; }

        /// <summary>
        /// Searched in order, and the first entry whose browser matches a URL wins; the public
        /// methods change it only while holding _lock.
        /// </summary>
        protected List<CachedBrowser> BrowserCache { get; set; }
        /// <summary>
        /// The value -1 means the registry has not been read yet; GetBrowserCheckoutThreshold
        /// replaces it with 10 or 0 on first use and keeps that value.
        /// </summary>
        protected int BrowserCheckoutThreshold { get; set; } = -1;

        protected readonly object _lock = new object();

        /// <summary>
        /// Checkedout is true while a caller holds the control, Preloaded says whether the object's
        /// Url and Token describe what the browser shows, and RecordedCheckoutCount counts
        /// checkouts over the entry's lifetime for the threshold test in ReturnBrowser.
        /// </summary>
        public class CachedBrowser
        {
            public IWPreloadedBrowser Object { get; set; }
            public bool Checkedout { get; set; }
            public int RecordedCheckoutCount { get; set; }
            public bool Preloaded { get; set; }

            public void Checkin()
            {
                // Drops the link to the control that hosted the browser while it was lent out,
                // before the entry becomes free again.
                Object.BrowserControl.RemoveContainingControlReference();
                Checkedout = false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected WBrowserPreloader(WPreloadedBrowserFactory browserFactory)
        {
            BrowserFactory = browserFactory ?? throw new ArgumentNullException(nameof(browserFactory));

            BrowserCache = new List<CachedBrowser>();
        }

        /// <summary>
        /// Preloads the specified url
        /// </summary>
        protected bool Load(string url, object token)
        {
            WLog.TraceEnter();

            // ValidateParams throws for an empty or non-absolute URL; it returns false only when
            // the token is missing, and then nothing is preloaded.
            if (ValidateParams(url, token) == false)
            {
                WLog.TraceExit("false");

                return false;
            }

            lock (_lock)
            {
                var cache = GetOrCreateCachedBrowser(url, token);

                // A checked-out browser is in use by a caller, so it is neither stopped nor
                // renavigated.
                if (cache.Checkedout == false)
                {
                    // An entry that is already preloaded, by an earlier Load or by a ReturnBrowser
                    // check-in, is left as it is.
                    if (cache.Preloaded == false)
                    {
                        // Stops any navigation still running before a new form takes over the
                        // browser.
                        cache.Object.StopLoading();

                        // it needs to run in UI thread for browser navigation to work
                        var form = WBrowserPreloadingForm.CreateInstance();
                        // Subscribed before LoadAsync so the completion raised when the form
                        // closes is caught; the handler unsubscribes again.
                        form.PreloadingComplete += BrowserPreloadingForm_PreloadingComplete;
                        form.LoadAsync(cache.Object);

                        // Set as soon as loading starts, not when it ends; CheckoutBrowser clears
                        // it if loading has not stopped within its wait.
                        cache.Preloaded = true;
                    }
                }
            }

            WLog.TraceExit("true");

            // Also returns true when nothing new started because the entry was checked out or
            // already preloaded.
            return true;
        }

        /// <summary>
        /// Handles the <see cref="WBrowserPreloadingForm.PreloadingComplete"/> event.
        /// </summary>
        private void BrowserPreloadingForm_PreloadingComplete(object sender, string e)
        {
            try
            {
                // Each Load uses its own form, so removing the handler here leaves no subscription
                // behind on that form.
                if (sender is WBrowserPreloadingForm form)
                {
                    form.PreloadingComplete -= BrowserPreloadingForm_PreloadingComplete;

                    WLog.Debug("handle browser preloading complete event - " + e);
                
                    // call handler
                    OnBrowserPreloadingComplete(e);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from PreloadingComplete subscribers are logged here instead of
                // propagating back into the preloading form's closing handler.
                WLog.PublishException(ExceptionType.Error, ex, "BrowserPreloadingForm_PreloadingComplete");
            }
        }

        /// <summary>
        /// Handles the <see cref="WBrowserPreloadingForm.PreloadingComplete"/> event.
        /// </summary>
        protected virtual void OnBrowserPreloadingComplete(string url)
        {
            // Passes on the URL that the preloading form reported when it closed.
            PreloadingComplete?.Invoke(this, url);
        }

        /// <summary>
        /// Validates url and token parameters
        /// </summary>
        protected bool ValidateParams(string url, object token)
        {
            // An empty URL throws ArgumentNullException, and a relative one such as "page.html"
            // throws ArgumentOutOfRangeException.
            if (string.IsNullOrEmpty(url)) { throw new ArgumentNullException(nameof(url)); }
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute) == false) { throw new ArgumentOutOfRangeException(nameof(url)); }
            // A null token, or one whose ToString() is empty, is not an error: callers get false
            // and skip the work.
            if (string.IsNullOrEmpty(token?.ToString())) { return false; }

            return true;
        }

        /// <summary>
        /// With noCreate set this is a lookup only and may return null; otherwise a new entry is
        /// added, so the result is never null.
        /// </summary>
        protected CachedBrowser GetOrCreateCachedBrowser(string url, object token, bool noCreate = false)
        {
            CachedBrowser browser = null;

            foreach (var cache in BrowserCache)
            {
                // The matching rule belongs to the browser object, so one entry can serve URLs
                // other than the exact one it was created with.
                if (cache.Object.IsMatched(url))                // found matching cache
                {
                    browser = cache;
                    break;
                }
            }

            if (browser == null && noCreate == false)
            {
                // needs to create new cache
                var browserObject = BrowserFactory.Create();
                // A new entry records the URL and token but stays not preloaded until Load starts
                // navigating it.
                browserObject.Url = url;
                browserObject.Token = token;

                browser = new CachedBrowser { Object = browserObject };

                BrowserCache.Add(browser);
            }

            return browser;
        }

        /// <summary>
        /// <see cref="IWBrowserPreloader.CheckoutBrowser(string, object)"/>
        /// </summary>
        public virtual IWPreloadedBrowserCheckout CheckoutBrowser(string url, object token)
        {
            WLog.TraceEnter();

            if (ValidateParams(url, token) == false)
            {
                return null;
            }

            IWPreloadedBrowserCheckout browserCheckout = null;

            lock (_lock)
            {
                var cache = GetOrCreateCachedBrowser(url, token);

                // If the matching entry is already checked out, this returns null, and callers
                // have to handle that.
                if (cache.Checkedout == false)
                {
                    // Blocks, while holding _lock, for up to 15 seconds; if loading has not
                    // stopped by then the entry counts as not preloaded and the caller gets an
                    // empty PreloadedUrl.
                    if (cache.Object.WaitForStop(15000) == false)       // wait till loading completes in 15 secs
                    {
                        cache.Preloaded = false;
                    }

                    // see if preloaded and exists, return record
                    var preloadedUrl = string.Empty;
                    object preloadedToken = null;
                    if (cache.Preloaded)
                    {
                        preloadedUrl = cache.Object.Url;
                        preloadedToken = cache.Object.Token;
                    }

                    browserCheckout = new WPreloadedBrowserCheckout
                    {
                        BrowserControl = cache.Object.BrowserControl,
                        PreloadedUrl = preloadedUrl,
                        PreloadedToken = preloadedToken
                    };

                    cache.Checkedout = true;
                    // The count is never reset for an entry, so once it reaches the threshold the
                    // next return disposes the browser.
                    cache.RecordedCheckoutCount++;

                    WLog.Debug($"checked out browser, url: {url}, recorded count: {cache.RecordedCheckoutCount}");
                }
            }

            WLog.TraceExit();

            return browserCheckout;
        }

        /// <summary>
        /// <see cref="IWBrowserPreloader.ReturnBrowser(IWPreloadedBrowserCheckout, string, object)"/>
        /// </summary>
        public virtual bool ReturnBrowser(IWPreloadedBrowserCheckout browserCheckout, string navigatedUrl, object updatedToken)
        {
            WLog.TraceEnter();

            var returned = false;

            if (ValidateParams(navigatedUrl, updatedToken) == false)
            {
                WLog.TraceExit($"{returned}");

                return false;
            }

            lock (_lock)
            {
                // The entry is found by the identity of the lent control, not by URL, because the
                // caller may have navigated elsewhere.
                var cache = GetCachedBrowser(browserCheckout);

                // An unknown control or an entry that is not checked out leaves the cache
                // untouched and gives false.
                if (cache != null && cache.Checkedout)
                {
                    // if recorded cache count has reached a certain number, then remove the cache
                    if (cache.RecordedCheckoutCount >= GetBrowserCheckoutThreshold())
                    {
                        // With the default threshold of 10 the browser is disposed on the return
                        // after its tenth checkout; with 0 every return disposes it, so no browser
                        // is ever reused.
                        BrowserCache.Remove(cache);
                        cache.Object.Dispose();
                    }
                    else
                    {
                        // if navigateUrl does not match, then remove and dispose the cached browser
                        if (cache.Object.IsMatched(navigatedUrl) == false)
                        {
                            // see if it has a match in the cache
                            var cachedMatch = GetOrCreateCachedBrowser(navigatedUrl, updatedToken, noCreate: true);

                            // If another idle entry already matches the navigated URL, it is
                            // disposed so that the returned browser becomes the entry for that
                            // URL; a checked-out duplicate is left alone.
                            if (cachedMatch != null && cachedMatch.Checkedout == false)
                            {
                                BrowserCache.Remove(cachedMatch);
                                cachedMatch.Object.Dispose();
                            }
                        }

                        // check in and refresh the preloaded url and token anyway
                        cache.Checkin();
                        // The browser now shows navigatedUrl, so a later checkout for that URL
                        // gets it as preloaded without navigating again.
                        cache.Preloaded = true;
                        cache.Object.Url = navigatedUrl;
                        cache.Object.Token = updatedToken;
                    }

                    returned = true;
                }
            }

            WLog.TraceExit($"{returned}");

            return returned;
        }

        /// <summary>
        /// Gets threshold for checkout count (if count reaches to this value none of browser could be preloaded).
        /// context: A chromium bug prevents preloaded DotNetBrowser when Network.Profile_BasicMethods::IsMicrosoftAccount is used.
        ///          So When Chromium browser or DotNetBrowser is used in office online plug-ins mode, we do not want to preload.
        ///          0 - means not to preload
        /// </summary>
        private int GetBrowserCheckoutThreshold()
        {
            // The registry is read once per preloader instance; later calls return the stored
            // value.
            if (BrowserCheckoutThreshold == -1)
            {
                // Default used when the registry key or the ChromiumBrowserInOffice value is
                // missing or is not 1.
                BrowserCheckoutThreshold = 10;

                using (var key = IWorkRegistry.CurrentUser().OpenSubKey("Software\\weldaVo\\Work\\10.0\\Client\\", false))
                {
                    var chromiumValue = key?.GetValue("ChromiumBrowserInOffice", null);

                    // The value goes through ToString() before parsing, so a numeric or a string
                    // value both work; only exactly 1 turns reuse off.
                    if (chromiumValue != null && int.TryParse(chromiumValue.ToString(), out var enabled) && enabled == 1)
                    {
                        BrowserCheckoutThreshold = 0;
                    }
                }
            }

            return BrowserCheckoutThreshold;
        }

        /// <summary>
        /// Gets the preloaded browser that has the specified checkout reference
        /// </summary>
        private CachedBrowser GetCachedBrowser(IWPreloadedBrowserCheckout browserCheckout)
        {
            // A null checkout is a caller error and throws, unlike a checkout that matches no
            // entry, which gives null.
            if (browserCheckout == null) { throw new ArgumentNullException(nameof(browserCheckout)); }

            // retrieve the preloaded browser info through the browser control.
            CachedBrowser browser = null;

            foreach (var cache in BrowserCache)
            {
                // Reference equality, so only the very control handed out by CheckoutBrowser
                // matches.
                if (ReferenceEquals(cache.Object.BrowserControl, browserCheckout.BrowserControl))
                {
                    browser = cache;
                    break;
                }
            }

            return browser;
        }

        /// <summary>
        /// <see cref="IWBrowserPreloader.DisposeCheckedoutBrowser(IWPreloadedBrowserCheckout)"/>
        /// </summary>
        public virtual void DisposeCheckedoutBrowser(IWPreloadedBrowserCheckout browserCheckout)
        {
            WLog.TraceEnter();

            lock (_lock)
            {
                var cache = GetCachedBrowser(browserCheckout);

                if (cache != null && cache.Checkedout)
                {
                    // The entry is removed and disposed instead of checked in, so it cannot be
                    // lent out again.
                    BrowserCache.Remove(cache);
                    cache.Object.Dispose();
                }
            }

            WLog.TraceExit();
        }

        /// <summary>
        /// Disposes and clears all cached browsers.
        /// </summary>
        public virtual void Reset()
        {
            WLog.TraceEnter();

            lock (_lock)
            {
                // Disposes every entry, including checked-out ones; TryDispose swallows failures
                // so one bad browser does not stop the rest from being cleared.
                foreach (var cache in BrowserCache)
                {
                    TryDispose(cache.Object);
                }

                BrowserCache.Clear();
            }

            WLog.TraceExit();
        }

        /// <summary>
        /// Trys to dispose without rethrowing exception
        /// </summary>
        private void TryDispose(IDisposable o)
        {
            try
            {
                if (o != null)
                {
                    o.Dispose();
                }
            }
            catch
            {
                // eat the exception
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposes and clears the cache in the same way Reset does.
                    foreach (var cache in BrowserCache)
                    {
                        TryDispose(cache.Object);
                    }

                    BrowserCache.Clear();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }

    /// <summary>
    /// Encapsulates a browser preloader that manages the preloaded browser control used 
    /// in the file picker.
    /// </summary>
    public class WBrowserPreloaders : IWBrowserPreloaders, IDisposable
    {
        /// <summary>
        /// Singleton instance.  If null, preloading is not enabled.
        /// </summary>
        public static IWBrowserPreloaders Instance { get; protected set; } = null;

        /// <summary>
        /// A replaceable static delegate. When the feature is on, it disposes the current instance,
        /// creates a new one and enables the requested preloaders; when it is off, it returns the
        /// existing Instance unchanged.
        /// </summary>
        public static Func<EBrowserPreloaderTypes, IWBrowserPreloaders> CreateInstance = t =>
        {
            if (IsFeatureEnabled())
            {
                // Disposing first matters because Dispose sets Instance to null; assigning the new
                // instance afterwards keeps that reset from clearing it.
                Instance?.Dispose();
                Instance = new WBrowserPreloaders();

                Instance.EnablePreloading(t);
            }

            return Instance;
        };

        /// <summary>
        /// Protected default constructor to prevent public construction
        /// </summary>
        protected WBrowserPreloaders()
        {
        }

        /// <summary>
        /// Returns a flag indicating whether the browser preloading is enabled or disabled.
        /// Disable this feature if registry value BrowserPreloading = 0.
        /// </summary>
        private static bool IsFeatureEnabled()
        {
            // Starts as enabled, so a missing key, a missing value or any exception keeps the
            // feature on; only a value of 0 turns it off.
            var enabled = true;

            try
            {
                using (var key = IWorkRegistry.CurrentUser().OpenSubKey("Software\\weldaVo\\Work\\10.0\\Client\\", false))
                {
                    if (key != null)
                    {
                        var value = key.GetValue("BrowserPreloading", null);

                        // The (int) cast throws for a value that is not a DWORD, and the catch
                        // below logs this and leaves the feature enabled.
                        if (value != null && (int)value == 0)
                        {
                            WLog.Debug("browser preloading feature is disabled");

                            enabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WLog.PublishException(ExceptionType.Error, ex, "");
            }

            return enabled;
        }

        /// <summary>
        /// Gets preloader object to use
        /// </summary>
        protected IWBrowserPreloader FilePickerPreloader { get; set; }

        /// <summary>
        /// Gets preloader object to use
        /// </summary>
        protected IWBrowserPreloader WorkPanePreloader { get; set; }

        #region IWBrowserPreloader

        /// <summary>
        /// <see cref="IWBrowserPreloaders.GetPreloader(EBrowserPreloaderTypes)"/>
        /// </summary>
        public IWBrowserPreloader GetPreloader(EBrowserPreloaderTypes t)
        {
            WLog.TraceEnter();

            IWBrowserPreloader preloader = null;

            // When both flags are set, the file picker preloader is returned; with neither flag
            // set the result is null.
            if (t.HasFlag(EBrowserPreloaderTypes.FilePicker))
            {
                preloader = FilePickerPreloader;
            }
            else if (t.HasFlag(EBrowserPreloaderTypes.WorkPane))
            {
                preloader = WorkPanePreloader;
            }

            WLog.TraceExit(preloader?.GetType()?.FullName ?? "");

            return preloader;
        }

        /// <summary>
        /// <see cref="IWBrowserPreloaders.EnablePreloading(EBrowserPreloaderTypes)"/>
        /// </summary>
        public void EnablePreloading(EBrowserPreloaderTypes t)
        {
            WLog.TraceEnter();

            // Unlike GetPreloader, each flag is handled on its own, so one call can enable both
            // preloaders.
            if (t.HasFlag(EBrowserPreloaderTypes.FilePicker))
            {
                EnableFilePickerPreloading();
            }

            if (t.HasFlag(EBrowserPreloaderTypes.WorkPane))
            {
                // PrepareBrowser only does work when the work pane does not use WebView2; it then
                // sets the DotNetBrowser preferences and may start the background disposer.
                WBrowserControlFactory.PrepareBrowser();

                EnableWorkPanePreloading();
            }

            WLog.TraceExit();
        }

        private void EnableFilePickerPreloading()
        {
            // Calling this again keeps the existing preloader and its cache.
            if (FilePickerPreloader == null)
            {
                FilePickerPreloader = WFilePickerPreloader.CreateInstance();
            }
        }

        private void EnableWorkPanePreloading()
        {
            if (WorkPanePreloader == null)
            {
                WorkPanePreloader = WWorkPanePreloader.CreateInstance();
            }
        }

        /// <summary>
        /// <see cref="IWBrowserPreloaders.DisablePreloading(EBrowserPreloaderTypes)"/>
        /// </summary>
        public void DisablePreloading(EBrowserPreloaderTypes t)
        {
            WLog.TraceEnter();

            if (t.HasFlag(EBrowserPreloaderTypes.FilePicker))
            {
                DisableFilePickerPreloading();
            }

            if (t.HasFlag(EBrowserPreloaderTypes.WorkPane))
            {
                // Turning off the work pane also stops the background browser disposer that
                // PrepareBrowser may have started.
                DisableWorkPanePreloading();

                // Stop optimizer periodic browsing
                if (WDotNetBrowserDisposer.Instance?.Running == true)
                {
                    // resource must be closed before process exits
                    WDotNetBrowserDisposer.Instance.Stop();
                    WDotNetBrowserDisposer.Instance.Dispose();
                }
            }

            WLog.TraceExit();
        }

        private void DisableFilePickerPreloading()
        {
            if (FilePickerPreloader != null)
            {
                // Set to null after disposing so a later EnablePreloading creates a fresh
                // preloader.
                FilePickerPreloader.Dispose();
                FilePickerPreloader = null;
            }
        }

        private void DisableWorkPanePreloading()
        {
            if (WorkPanePreloader != null)
            {
                WorkPanePreloader.Dispose();
                WorkPanePreloader = null;
            }
        }

        /// <summary>
        /// <see cref="IWBrowserPreloaders.Load(IWWeldaVoServer, EBrowserPreloaderTypes)"/>
        /// </summary>
        public void Load(IWWeldaVoServer server, EBrowserPreloaderTypes t)
        {
            WLog.TraceEnter();

            if (t.HasFlag(EBrowserPreloaderTypes.FilePicker))
            {
                // A preloader that was never enabled or was disabled silently ignores the load
                // request.
                FilePickerPreloader?.Load(server);
            }

            if (t.HasFlag(EBrowserPreloaderTypes.WorkPane))
            {
                WorkPanePreloader?.Load(server);
            }

            WLog.TraceExit();
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (FilePickerPreloader != null)
                    {
                        FilePickerPreloader.Dispose();
                        FilePickerPreloader = null;
                    }

                    if (WorkPanePreloader != null)
                    {
                        WorkPanePreloader.Dispose();
                        WorkPanePreloader = null;
                    }

                    WLog.Debug($"disposed WBrowserPreloaders instance");

                    // Clears the static singleton so callers see preloading as off until
                    // CreateInstance runs again.
                    Instance = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
