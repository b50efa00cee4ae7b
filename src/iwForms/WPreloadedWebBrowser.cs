/*
 * Loads a URL into a hidden browser control ahead of use, so the page can be taken over later. A
 * caller sets Url and Token, then calls StartLoading, which hooks the control, passes the token
 * for the URL's base address and navigates. StopLoading unhooks and stops the control and raises
 * LoadingStopped. WaitForStop blocks the UI thread, while still pumping messages, until loading
 * ends or a timeout forces a stop. The inner control is created by subclasses in CreateObjects and
 * must exist before StartLoading, StopLoading or BrowserControl are used.
 */
using System;
using System.Windows.Forms;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace iwForms {
    public abstract class WPreloadedWebBrowser : IWPreloadedBrowser, IDisposable {
        protected IWBrowserControl _browser;
        protected int _browserZoomFactor;

        protected WPreloadedWebBrowser() {
            // The zoom factor is read once, when the object is constructed.
            this._browserZoomFactor = InternalUtil.GetBrowserZoomFactorInPercentage();
        }

        protected abstract void CreateObjects();

        #region public events
        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
        public event EventHandler LoadingStopped;
        #endregion

        #region event handlers
        /// <summary>
        /// Passes the control's DocumentCompleted on to subscribers with the original sender; this
        /// handler does not change IsLoading.
        /// </summary>
        private void _browser_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e ) {
            Log.Debug( string.Format( "received WebBrowser.DocumentCompleted event in preloaded browser - {0}", e.Url ) );
            if ( this.DocumentCompleted != null ) {
                this.DocumentCompleted( sender, e );
            }
        }
        #endregion

        #region IWPreloadedBrowser
        public IWBrowserControl BrowserControl {
            get {
                return this._browser;
            }
        }

        public string Url { get; set; }

        public object Token { get; set; }

        public bool IsLoading { get; protected set; }

        #region methods
        /// <summary>
        /// Returns without effect when Url is not an absolute URI or Token is null or turns into an
        /// empty string. Any load already in progress is stopped before hooking again, so the
        /// handler is never attached twice.
        /// </summary>
        public void StartLoading() {
            Log.TraceEnter();
            if ( string.IsNullOrEmpty( this.Url ) || !Uri.IsWellFormedUriString( this.Url, UriKind.Absolute ) ) {
                Log.TraceExit( "invalid url, abort" );
                return;
            }
            if ( string.IsNullOrEmpty( this.Token?.ToString() ) ) {
                Log.TraceExit( "invalid token, abort" );
                return;
            }
            this.StopLoading();

            this.IsLoading = true;
            this.HookBrowser();
            this._browser.SetAuthToken( this.GetBaseUrl( this.Url ), this.Token );
            Log.Debug( "start preloading url - " + this.Url );
            this._browser.Navigate( this.Url );
            Log.TraceExit();
        }

        /// <summary>
        /// Keeps only scheme, host and a non-default port, so the token is set for the whole site:
        /// an https URL on port 8443 yields scheme, host and ":8443", while on port 443 the port
        /// part is dropped.
        /// </summary>
        private string GetBaseUrl( string url ) {
            var uri = new Uri( url );
            return string.Format( "{0}://{1}{2}", uri.Scheme, uri.Host, uri.IsDefaultPort ? "" : string.Format( ":{0}", uri.Port ) );
        }

        protected void HookBrowser() {
            Log.Debug( "hook preloaded browser" );
            this._browser.Hook();
            this._browser.DocumentCompleted += this._browser_DocumentCompleted;
        }

        protected void UnhookBrowser() {
            Log.Debug( "unhook preloaded browser" );
            this._browser.DocumentCompleted -= this._browser_DocumentCompleted;
            this._browser.Unhook();
            this._browser.Stop();
        }

        /// <summary>
        /// Does nothing unless a load is in progress. LoadingStopped fires before IsLoading is
        /// cleared, so handlers still see true.
        /// </summary>
        public void StopLoading() {
            Log.TraceEnter();
            if ( this.IsLoading ) {
                Log.Debug( "url preloading stopped - " + this.Url );
                this.UnhookBrowser();
                if ( this.LoadingStopped != null ) {
                    this.LoadingStopped( this, EventArgs.Empty );
                }
                this.IsLoading = false;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The timeout is in milliseconds and is polled in 100 ms steps, so the default allows at
        /// most 300 sleeps. DoEvents lets UI events run in the meantime. Returns false only when
        /// the wait runs out and the load is stopped by force.
        /// </summary>
        public bool WaitForStop( int timeout = 30 * 1000 ) {
            Log.TraceEnter();
            var ret = true;
            if ( this.IsLoading ) {
                Log.Debug( "wait for loading to complete" );
                WWaitCursor.ShowAsync();
                for ( var i = 0; i < timeout && this.IsLoading; i += 100 ) {
                    IWorkThread.Sleep( 100 );
                    IWorkApplication.DoEvents();
                }
                WWaitCursor.Hide();
                if ( this.IsLoading ) {
                    Log.Warn( "wait for loading timed out, force to stop" );
                    this.StopLoading();
                    ret = false;
                }
            }
            Log.TraceExit();
            return ret;
        }

        /// <summary>
        /// Only scheme and host are compared, both without regard to case; port, path and query are
        /// ignored. Returns false if either URL is not absolute.
        /// </summary>
        public bool IsMatched( string url ) {
            if ( string.IsNullOrEmpty( url ) || !Uri.IsWellFormedUriString( url, UriKind.Absolute ) ) {
                return false;
            }
            if ( string.IsNullOrEmpty( this.Url ) || !Uri.IsWellFormedUriString( this.Url, UriKind.Absolute ) ) {
                return false;
            }
            var inputUri = new Uri( url );
            var preloadUri = new Uri( this.Url );
            return string.Compare( inputUri.Host, preloadUri.Host, true ) == 0 &&
                string.Compare( inputUri.Scheme, preloadUri.Scheme, true ) == 0;
        }
        #endregion

        #endregion

        #region IDispose
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeated calls do nothing. An exception thrown while disposing the
        /// control is logged and not rethrown, and the field is cleared either way.
        /// </summary>
        protected virtual void Dispose( bool disposing ) {
            if ( !this.disposedValue ) {
                if ( disposing && this._browser != null ) {
                    this._browser.CleanupWebPage();
                    try {
                        ( (IDisposable)this._browser ).Dispose();
                    } catch ( Exception ex ) {
                        Log.PublishException( ExceptionType.EX_EXPECTED, ex, "dispose web browser" );
                    }
                    this._browser = null;
                }

                this.disposedValue = true;
            }
        }

        public void Dispose() {
            this.Dispose( true );
        }
        #endregion
    }
}
