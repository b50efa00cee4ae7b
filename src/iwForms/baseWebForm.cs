using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
using weldaVo;
using iwZipHttpServer;
using iwForms.Wrappers;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Collections.Specialized;
using iwForms.Properties;
using weldaVo.IWInterfaces;

namespace iwForms
{
    /// <summary>
    /// Base dialog for web-page forms; derived forms supply the route, parameters and optional
    /// overrides such as PrepareWebBrowser, Navigate and OnPickerAuthRequired.
    /// </summary>
    public class baseWebForm : Form, IfbaseWebForm
    {

        #region members

        /// <summary>
        /// Server root URL; assigning it through BaseUrl or SetBaseUrl clears Navigated whenever
        /// the value changes.
        /// </summary>
        protected string _baseUrl;
        private string _route;
        private string _lastUrl;
        private string _browserAddress;
        /// <summary>
        /// Token handed to the browser by SetAuthToken; it is replaced by RenewToken,
        /// HandleUnauthorized and SetToken.
        /// </summary>
        protected object _token;
        /// <summary>
        /// Set at the end of InitializeBrowser; SwapOutPreloadedWebBrowser also compares it with
        /// the current time.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Set when the document completes; the difference from _startTime becomes _duration, which
        /// LoadTime exposes.
        /// </summary>
        private DateTime _endTime;
        private TimeSpan _duration;
        /// <summary>
        /// Key/value pairs that GetQueryParameters serializes into the navigation URL; ShowDialog
        /// adds "locale" here.
        /// </summary>
        private NameValueCollection _queryParameters = new NameValueCollection();
        /// <summary>
        /// Either created and owned by PrepareWebBrowser, or adopted from
        /// SwapInPreloadedWebBrowser; _swappedWebBrowser decides whether it is disposed or only
        /// handed back.
        /// </summary>
        private IWBrowserControl _browser = null;
        private IHttpServer _httpServer = null;
        private bool _uiMode = true;
        protected bool _debugMode = false;
        /// <summary>
        /// URL of the most recent InitializeBrowser, passed to the key handler and used by
        /// HandleUnauthorized to look up the server.
        /// </summary>
        private string _startUrl = string.Empty;
        private bool _closeOnEsc = true;    // default True will detect key press. set it to false in derived class will override to do nothing 
        /// <summary>
        /// Tracks whether a close was requested; Form_onClosing reads RequestedClosing and
        /// ShowDialog calls Reset before each display.
        /// </summary>
        private baseWebFormController _controller = new baseWebFormController();
        /// <summary>
        /// Read once in the constructor and applied to both created and swapped-in browsers.
        /// </summary>
        private int _browserZoomFactor;
        /// <summary>
        /// An empty value makes Locale fall back to Options.Locale.
        /// </summary>
        private string sCustomLocale = string.Empty;
        //delegation
        public event AddressChangedHandler AddressChanged;
        public event CloseRequest CloseRequestHandler;
        public event SwitchServer SwitchServerHandler;

        /// <summary>
        /// True while _browser came from SwapInPreloadedWebBrowser; such a browser is unhooked and
        /// returned via OnReleasePreloadedBrowser instead of disposed.
        /// </summary>
        private bool _swappedWebBrowser;
        private IWFilePickerErrorBannerControl _errorBanner;
        protected bool _showFormWhilePageLoading = true;
        /// <summary>
        /// When non-empty, Form_onClosing stores size and location under this name and keeps the
        /// size as PreferredFormSize.
        /// </summary>
        protected string _formName = string.Empty;
        private System.ComponentModel.IContainer components = null;
        #endregion members

        #region ctor

        /// <summary>
        /// The form is configured but not navigated here; navigation waits for ShowDialog or
        /// InitializeBrowser.
        /// </summary>
        public baseWebForm(string baseUrl, object token)
        {
            // Only the token's length is written to the log, not its value.
            Log.TraceEnter("baseUrl: " + baseUrl + " token" + (token != null? " length:" + token.ToString().Length.ToString():":null"));           
            this.InitializeComponent();//set icon in this procedure

            //initialize parameters
            _baseUrl = baseUrl;
            _token = token;
            this.FormClosing += new FormClosingEventHandler(this.Form_onClosing);
            this.FormClosed += new FormClosedEventHandler(this.Form_onClosed);
            this.KeyPreview = true;

            // Set starting position of the Form to the center of the screen.
            this.StartPosition = FormStartPosition.CenterParent;

            // int.MinValue in both dimensions marks "no preferred size", so BaseWebForm_Load
            // leaves the default position and size alone.
            this.PreferredFormSize = new Size(int.MinValue, int.MinValue);
            this.Load += new EventHandler(this.BaseWebForm_Load);
            RunAsPicker = false;

            _browserZoomFactor = InternalUtil.GetBrowserZoomFactorInPercentage();

            Log.TraceExit();
        }

        #endregion ctor

        #region BrowserHealthChecking 

        /// <summary>
        /// Set true at the end of InitializeBrowser and by a matching swap-in; when it is true and
        /// IsFormReuseSupported, the next InitializeBrowser reloads the input parameters instead of
        /// navigating.
        /// </summary>
        public bool Navigated { get; protected set; }     // tracking web browser creation; use this as a temp solution before all refactoring done

        private IWBuddyFormButton BrowserRefreshButton { get; set; }

        private System.Windows.Forms.Timer RefreshButtonTimer { get; set; }

        protected bool HealthCheckingAllowed { get; set; }

        /// <summary>
        /// Creates the refresh button and a 2-second timer only once; BaseWebForm_Load starts the
        /// timer, and its tick shows the button. The flag set at the end also turns on the error
        /// banner and raises the level reported by GetHealthCheckingLevel.
        /// </summary>
        protected void AllowBrowserHealthChecking()
        {
            if (this.BrowserRefreshButton == null)
            {
                this.BrowserRefreshButton = WBuddyFormButton.CreateInstance();
                if (this.BrowserRefreshButton != null)
                {
                    this.BrowserRefreshButton.ButtonImage = Resources.Refresh;
                    this.BrowserRefreshButton.ButtonToolTipText = weldaVo.Common.Properties.LocalizableResources.IDS_REFRESH;
                    this.BrowserRefreshButton.ButtonClicked += this.BrowserRefreshButton_ButtonClicked;

                    this.RefreshButtonTimer = new System.Windows.Forms.Timer();
                    // The button appears 2000 ms after the form loads.
                    this.RefreshButtonTimer.Interval = 2000;
                    this.RefreshButtonTimer.Tick += RefreshButtonTimer_Tick;
                }
            }

            this.HealthCheckingAllowed = true;
        }

        /// <summary>
        /// Reverses AllowBrowserHealthChecking; InitializeBrowser calls this for forms running as a
        /// picker.
        /// </summary>
        protected void DisallowBrowserHealthChecking()
        {
            if (this.RefreshButtonTimer != null)
            {
                this.RefreshButtonTimer.Tick -= RefreshButtonTimer_Tick;
                this.TryDispose(this.RefreshButtonTimer);
                this.RefreshButtonTimer = null;
            }

            if (this.BrowserRefreshButton != null)
            {
                this.BrowserRefreshButton.ButtonClicked -= this.BrowserRefreshButton_ButtonClicked;
                this.TryDispose(this.BrowserRefreshButton);
                this.BrowserRefreshButton = null;
            }

            this.HealthCheckingAllowed = false;
        }

        /// <summary>
        /// One-shot timer: it stops, unsubscribes and disposes itself, so the button is shown once,
        /// and a later Load finds RefreshButtonTimer null and starts nothing.
        /// </summary>
        private void RefreshButtonTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.RefreshButtonTimer.Stop();
                this.RefreshButtonTimer.Tick -= RefreshButtonTimer_Tick;
                this.RefreshButtonTimer.Dispose();
                this.RefreshButtonTimer = null;

                if (this.BrowserRefreshButton != null)
                {
                    this.BrowserRefreshButton.Show(this);
                    // Showing the button window can move focus to it, so focus is returned to the
                    // dialog.
                    this.Focus(); // restore focus onto this Form
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex);
            }
        }

        /// <summary>
        /// A click on the refresh button runs RefreshDialog directly.
        /// </summary>
        private void BrowserRefreshButton_ButtonClicked(object sender, EventArgs e)
        {
            this.RefreshDialog();
        }

        /// <summary>
        /// Runs on the UI thread, re-invoking itself when called from elsewhere. The order matters:
        /// the old browser is dropped, the token renewed and Navigated cleared before
        /// InitializeBrowser, so InitializeBrowser builds a new browser and performs a full
        /// Navigate instead of ReloadInputParameters.
        /// </summary>
        private void RefreshDialog()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((System.Action)(() => {
                    this.RefreshDialog();
                }));
                return;
            }

            Log.TraceEnter();
            try
            {
                this.CloseErrorBanner();
                this.RemoveAndDestoryBrowserControl();

                //use a new token in case the old token expired
                this.RenewToken();
                // reset to not navigated to create a new brwoser control and navigate form in next call to ShowDialog()
                this.Navigated = false;

                // reuse the existing Form instance.
                this.InitializeBrowser();

                WProdCloudLog.Info(this.BaseUrl, "user refreshed file picker dialog");
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(this.BaseUrl, ExceptionType.ERR, ex, "RefreshDialog");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Refreshes the server's token if it has expired and stores it as a string; if no server
        /// matches BaseUrl, the old token stays.
        /// </summary>
        private void RenewToken()
        {
            IWWeldaVoServer server = WServerMgr.InstanceEx.GetServerByUrl(BaseUrl);
            if (server != null)
            {
                server.RefreshTokenIfExpired();
                this._token = ((IWConnector)server).Token.ToString();
            }
        }

        /// <summary>
        /// The base version swaps out a preloaded browser or disposes an owned one.
        /// </summary>
        protected virtual void RemoveAndDestoryBrowserControl()
        {
            this.SwapOutPreloadedWebBrowser();
        }

        protected bool SwapInPreloadedWebBrowser(IWBrowserControl browserControl, string preloadedUrl)
        {
            try
            {
                if (browserControl != null)
                {
                    this._browser = browserControl;
                    this._browser.ZoomFactor = _browserZoomFactor;
                    this._browser.AddToControls(this.Controls);
                    this.HookWebBrowser();

                    Log.Debug("base url: " + BaseUrl + ", preloaded url: " + preloadedUrl);

                    if (Uri.IsWellFormedUriString(preloadedUrl, UriKind.Absolute)
                        && preloadedUrl.StartsWith(_baseUrl, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.Navigated = true;
                    }

                    Log.Debug("swapped in pre-loaded web browser instance");
                    this._swappedWebBrowser = true;
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex, "ReplaceWebBrowser");
            }

            return this._swappedWebBrowser;
        }

        /// <summary>
        /// Hook must come before the subscriptions; UnhookWebBrowser removes the same handlers and
        /// then unhooks, so each hook has to be matched by exactly one unhook to avoid duplicate
        /// handlers.
        /// </summary>
        private void HookWebBrowser()
        {
            this._browser.Hook();

            _browser.Navigated += OnNavigated;
            _browser.DocumentCompleted += OnDocumentCompleted;
            _browser.PreviewKeyDown += BaseWebForm_KeyDown;
            _browser.CloseRequestHandler += CloseRequested;
            _browser.OnUnauthorized += HandleUnauthorized;
            _browser.OnSwitchServer += SwitchServerRequested;
            _browser.OnRequestRefresh += RefreshDialogRequested;
            _browser.OnInternalError += HandleBrowserInternalError;
            _browser.OnFalseAlarm += HandleBrowserFalseAlarm;
        }

        /// <summary>
        /// Removes each handler added by HookWebBrowser and then calls Unhook, the reverse of the
        /// hook order.
        /// </summary>
        private void UnhookWebBrowser()
        {
            _browser.Navigated -= OnNavigated;
            _browser.DocumentCompleted -= OnDocumentCompleted;
            _browser.PreviewKeyDown -= BaseWebForm_KeyDown;
            _browser.CloseRequestHandler -= CloseRequested;
            _browser.OnUnauthorized -= HandleUnauthorized;
            _browser.OnSwitchServer -= SwitchServerRequested;
            _browser.OnRequestRefresh -= RefreshDialogRequested;
            _browser.OnInternalError -= HandleBrowserInternalError;
            _browser.OnFalseAlarm -= HandleBrowserFalseAlarm;

            this._browser.Unhook();
        }

        /// <summary>
        /// Three levels: NoChecking when health checking is not allowed, BasicChecking when it is,
        /// and AdvancedChecking when the server also reports the JavascriptToCPlus capability.
        /// </summary>
        protected virtual EBrowserHealthCheckingLevel GetHealthCheckingLevel()
        {
            EBrowserHealthCheckingLevel level = EBrowserHealthCheckingLevel.NoChecking;

            if (this.HealthCheckingAllowed)
            {
                level = EBrowserHealthCheckingLevel.BasicChecking;

                IWWeldaVoServer server = WServerMgr.InstanceEx.GetServerByUrl(this.BaseUrl);
                if (server != null && server.CompatibilityChecker.IsCapabilityAvailable(EnumCapability.JavascriptToCPlus))
                {
                    level = EBrowserHealthCheckingLevel.AdvancedChecking;
                }
            }

            return level;
        }

        /// <summary>
        /// Runs on a worker so the browser's event handler returns first; RefreshDialog then
        /// invokes itself back onto the UI thread.
        /// </summary>
        private void RefreshDialogRequested(object sender, EventArgs e)
        {
            // don't block the event handling
            IWorkTask.Run_Async(()=>this.RefreshDialog());
        }

        /// <summary>
        /// Forwards the browser's error text to OnBrowserInternalError.
        /// </summary>
        private void HandleBrowserInternalError(object sender, string error)
        {
            this.OnBrowserInternalError(error);
        }

        /// <summary>
        /// The banner is built once and reused; Reason is set only when it is created, so later
        /// errors show the first reason again. Nothing appears unless health checking is allowed.
        /// </summary>
        private void OnBrowserInternalError(string error)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((System.Action)(() => {
                    this.OnBrowserInternalError(error);
                }));
                return;
            }

            if (this.HealthCheckingAllowed)
            {
                if (this._errorBanner == null)
                {
                    _errorBanner = WBrowserControlFactory.CreatePickerErrorBanner();
                    _errorBanner.Reason = error;
                    _errorBanner.FilePickerUrl = this.BaseUrl;
                    _errorBanner.FilePickerClassName = this.GetType().Name;
                    _errorBanner.RequestRefresh += this.ErrorBanner_RequestRefresh;
                    _errorBanner.RequestClose += this.ErrorBanner_RequestClose;
                }

                Log.Info("show file picker error banner");
                _errorBanner.AddToControls(this.Controls);
            }
        }

        /// <summary>
        /// The browser reported that the earlier error cleared, so any visible banner is removed.
        /// </summary>
        private void HandleBrowserFalseAlarm(object sender, EventArgs e)
        {
            Log.Info("detected false alarm, close error banner if visible");
            this.CloseErrorBanner();
        }

        /// <summary>
        /// Closes the banner from a worker task so the banner's own event handler is not blocked.
        /// </summary>
        private void ErrorBanner_RequestClose(object sender, EventArgs e)
        {
            // don't block the event handling
            IWorkTask.Run_Async(()=>this.CloseErrorBanner());
        }

        /// <summary>
        /// Unsubscribes before removing and disposing, then clears the field so
        /// OnBrowserInternalError builds a fresh banner next time; layout is suspended around the
        /// removal.
        /// </summary>
        private void CloseErrorBanner()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((System.Action)(() => {
                    this.CloseErrorBanner();
                }));
                return;
            }

            if (this._errorBanner != null)
            {
                try
                {
                    this.SuspendLayout();
                    this._errorBanner.RequestRefresh -= this.ErrorBanner_RequestRefresh;
                    this._errorBanner.RequestClose -= this.ErrorBanner_RequestClose;
                    this._errorBanner.RemoveFromControls(this.Controls);
                    ((IDisposable)this._errorBanner).Dispose();
                    this._errorBanner = null;
                    this.ResumeLayout();
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.ERR, ex);
                }
            }
        }

        /// <summary>
        /// Refreshes the dialog from a worker task, the same way a browser refresh request does.
        /// </summary>
        private void ErrorBanner_RequestRefresh(object sender, EventArgs e)
        {
            // don't block the event handling
            IWorkTask.Run_Async(()=>this.RefreshDialog());
        }
        #endregion BrowserHealthChecking

        #region IfbaseWebForm interface implementations

        /// <summary>
        /// Explicit implementation maps the interface's FormText onto the window caption.
        /// </summary>
        string IfbaseWebForm.FormText { get { return this.Text; } set { this.Text = value; } }
        public bool ShowFormWhilePageLoading { get { return _showFormWhilePageLoading; } set { _showFormWhilePageLoading = value; } }
        public bool UIMode { get { return _uiMode; } set { _uiMode = value; } }

        #endregion IfbaseWebForm interface implementations

        #region events

        /// <summary>
        /// With a preferred size set, the form is centered on its screen's working area relative to
        /// the screen's origin, then clamped to the screen bounds. Example: Bounds.Left 1920,
        /// working width 1920, preferred width 800 gives left = 1920 + 560 = 2480, and the right
        /// edge 3280 is within the bounds.
        /// </summary>
        private void BaseWebForm_Load(object sender, EventArgs e)
        {
            try
            {
                if (this.PreferredFormSize.Width != int.MinValue
                    && this.PreferredFormSize.Height != int.MinValue)
                {
                    Screen ws = Screen.FromControl(this);

                    int left = ws.Bounds.Left + (ws.WorkingArea.Width - this.PreferredFormSize.Width) / 2;
                    int top = ws.Bounds.Top + (ws.WorkingArea.Height - this.PreferredFormSize.Height) / 2;

                    // if the bounding rectangle does not completely fit the screen,
                    // clip it to fit it.
                    if (left + this.PreferredFormSize.Width > ws.Bounds.Right)
                    {
                        left = ws.Bounds.Right - this.PreferredFormSize.Width;
                    }
                    if (left < ws.Bounds.Left)
                    {
                        left = ws.Bounds.Left;
                    }
                    if (top + this.PreferredFormSize.Height > ws.Bounds.Bottom)
                    {
                        top = ws.Bounds.Bottom - this.PreferredFormSize.Height;
                    }
                    if (top < ws.Bounds.Top)
                    {
                        top = ws.Bounds.Top;
                    }
                    this.Location = new Point(left, top);
                    this.Size = this.PreferredFormSize;

                    // Runs only after the browser has been attached, which happens in ShowDialog
                    // before the form loads.
                    this.PatchBrowserControl(ws);

                    // Brings the dialog to the foreground after it is moved.
                    NativeMethods.SetForegroundWindow(this.Handle);
                }

                // Starts the refresh-button timer only when AllowBrowserHealthChecking created it.
                this.RefreshButtonTimer?.Start();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex, "BaseWebForm_Load");
            }
        }

        /// <summary>
        /// Removing and re-adding the browser control on a non-primary screen makes it lay out
        /// again on that screen; on the primary screen nothing happens.
        /// </summary>
        private void PatchBrowserControl(Screen screen)
        {
            try
            {
                // invisible region problem comes with multiple screens, especially with non-primary monitors.
                if (!screen.Primary)
                {
                    this._browser.RemoveFromControls(this.Controls);
                    this._browser.AddToControls(this.Controls);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex, "PatchBrowserControl");
            }
        }

        //Free other states (managed objects) just before close 
        private void CleanupBeforeDispose()
        {
            Log.TraceEnter();

            try
            {
                this._queryParameters = null;
                this.FormClosing -= new FormClosingEventHandler(this.Form_onClosing);
                this.FormClosed -= new FormClosedEventHandler(this.Form_onClosed);
                this.Load -= new EventHandler(this.BaseWebForm_Load);
            }
            catch (Exception ex)
            {
                Log.Error("CleanupBeforeDispose Error:", ex);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The error banner is closed before subscribers are told to switch servers.
        /// </summary>
        public void SwitchServerRequested(object source, EventArgs e)
        {
            Log.TraceEnter();
            this.CloseErrorBanner();
			SwitchServerHandler?.Invoke(this, new EventArgs());
            Log.TraceExit();
        }

        /// <summary>
        /// Forwards the browser's close request to subscribers, who decide whether to close.
        /// </summary>
        public void CloseRequested(object source, EventArgs e)
        {
            Log.TraceEnter();
            CloseRequestHandler?.Invoke(this, new EventArgs());
            Log.TraceExit();
        }
        /// <summary>
        /// Form_onClosing lets the close go ahead only when the controller reports RequestedClosing
        /// or no one subscribes to CloseRequestHandler.
        /// </summary>
        public void StartFormClose()
        {
            Log.TraceEnter();
            _controller.StartFormClose(this);
            Log.TraceExit();
        }
        #endregion events

        #region Properties
        /// <summary>
        /// Root url of the server
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
            // Goes through SetBaseUrl so a different value clears Navigated.
            set { this.SetBaseUrl(value); }
        }

        /// <summary>
        /// Route (sample = /Work/Extension/ECM/EditProfile/index.html
        /// </summary>
        public string Route
        {
            get { return _route; }
            set { _route = value; }
        }

        /// <summary>
        /// Authentication token
        /// </summary>
        public object Token
        {
            get { return _token; }
            // Goes through SetToken, which also pushes the token to the browser and clears
            // Navigated.
            set { this.SetToken(value); }
        }

        /// <summary>
        /// Input parameters passed to the web page
        /// </summary>
        public string InputParameters { get; protected set; }

        /// <summary>
        /// Output parameters returned by the web page
        /// </summary>
        public string OutputParameters
        {
            // Output lives on the browser, so this reads null and ignores writes whenever no
            // browser is attached.
            get { return this._browser?.OutputParameters; }
            set
            {
                if (this._browser != null)
                {
                    this._browser.OutputParameters = value;
                }
            }
        }

        /// <summary>
        /// Locale of the web page; falls back to the option locale when not set
        /// </summary>
        public string Locale
        {
            get
            {
                // A null or empty custom locale defers to Options.Locale.
                if (string.IsNullOrEmpty(sCustomLocale))
                {
                    return Options.Locale;
                }
                return sCustomLocale;
            }
            set { sCustomLocale = value; }
        }

        /// <summary>
        /// See the int.MinValue sentinel set in the constructor.
        /// </summary>
        public System.Drawing.Size PreferredFormSize { get; set; }

        /// <summary>
        /// Get/Set Query Parameters. as key value pairs
        /// </summary>
        public NameValueCollection QueryParameters
        {
            get { return _queryParameters; }
            set { this._queryParameters = value; }
        }
        /// <summary>
        /// Get query parameters as query string
        /// </summary>
        /// <returns>query string</returns>
        private string GetQueryParameters()
        {
            // Builds "?" followed by name=value pairs joined by "&"; only values are URL-encoded.
            // Example: locale=en-US and id="a b" give "?locale=en-US&id=a+b". No parameters give
            // an empty string.
            Log.TraceEnter();
            StringBuilder query = new StringBuilder();
            string strSeparator = string.Empty;
            if (_queryParameters.Count > 0)
            {
                query.Append("?");
            }
            foreach (Object key in _queryParameters)
            {
                query.Append(strSeparator + key.ToString() + "=" + WebUtility.UrlEncode(_queryParameters.Get(key.ToString())));
                strSeparator = "&";
            }

            Log.TraceExit();
            return query.ToString();
        }

        /// <summary>
        /// gets Url composed from base url, route and query parameters
        /// </summary>
        /// <returns></returns>
        private string GetUrl()
        {
            return _baseUrl.TrimEnd(new char[] { '/' }) + "/" + _route.TrimStart(new char[] { '/' }) + this.GetQueryParameters();
        }

        /// <summary>
        /// Wrapper for browser current url as string
        /// </summary>
        public string BrowserAddress
        {
            get
            {
                return _browserAddress;
            }
            set
            {
                // Raises AddressChanged with _lastUrl as the old URL but does not advance _lastUrl
                // and ignores any Close request in the arguments.
                _browserAddress = value;
                this.OnAddressChanged(_lastUrl, _browserAddress, new AddressChangedEventArgs());
            }
        }
        #endregion Properties

        #region Private methods
        /// <summary>
        /// URLs are compared after decoding so "%7C" and "|" count as equal. On a real change the
        /// address is updated, AddressChanged is raised, _lastUrl advances, and the form starts
        /// closing if a subscriber set Close.
        /// </summary>
        private void OnNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            Log.TraceEnter();
            string newUrl = _browser.Url.ToString();
            //if new url different - assume means open new url
            //_lastUrl and newUrl does not match when _lastUrl is escaped string with %7c and newUrl have | character.
            string testLastUrl = WebUtility.UrlDecode(_lastUrl);
            string testNewUrl = WebUtility.UrlDecode(newUrl);
            if (testNewUrl != testLastUrl && newUrl != string.Empty)
            {
                Log.Debug("Url change detected, newUrl=" + newUrl);
                _browserAddress = newUrl;
                var args = new AddressChangedEventArgs();
                this.OnAddressChanged(_lastUrl, newUrl, args);
                _lastUrl = newUrl;
                if (args.Close)
                {
                    this.StartFormClose();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Measures page load time from the _startTime set in InitializeBrowser and enables
        /// debugging when _debugMode is set.
        /// </summary>
        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Log.TraceEnter();
            _endTime = DateTime.Now;
            _duration = _endTime - _startTime;
            Log.Debug("Page load time:" + _duration.ToString());
            if (_debugMode)
            {
                _browser.AllowBrowserDebugging();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// All key handling, including Esc-to-close and F5, goes to the controller together with
        /// the close-on-Esc setting, browser and start URL.
        /// </summary>
        private void BaseWebForm_KeyDown(Object sender, PreviewKeyDownEventArgs e)
        {
            Log.TraceEnter();

            _controller.KeyDownHandler(sender, new PreviewKeyDownEventArgsWrapper(e), _closeOnEsc, _browser, _startUrl, this);

            Log.TraceExit();

        }

        /// <summary>
        /// Silently does nothing when no browser is attached.
        /// </summary>
        protected void SetCookie(string name, string value)
        {
            this._browser?.SetCookie(_baseUrl, name, value);
        }

        /// <summary>
        /// Initialize the Browser 
        /// </summary>
        /// <returns>true if success</returns>
        public virtual bool InitializeBrowser()
        {
            // PrepareWebBrowser has to run first because every later step uses _browser. _lastUrl
            // is set to the start URL so the first Navigated to that URL does not raise
            // AddressChanged. The base version always returns true.
            Log.TraceEnter();

            // unhook the health check callback
            if (this.RunAsPicker)
            {
                // Forms running as a picker turn health checking off before the level is chosen
                // below.
                this.DisallowBrowserHealthChecking();
            }

            this.PrepareWebBrowser();

            // Get URL to navigate
            _startUrl = GetUrl();
            _lastUrl = _startUrl;
            _browserAddress = _startUrl;

            this._browser.SetAuthToken(_baseUrl, _token);
            Log.Info("iwForms.baseWebForm Navigating to url:" + _startUrl);

            this._browser.ResetScripting();

            this._browser.InputParameters = InputParameters;

            _browser.EanbleHealthChecking(this.GetHealthCheckingLevel());

            // An already loaded page on a server with dynamic loading only gets its input
            // parameters reloaded; otherwise a full navigation happens.
            if (this.Navigated && this.IsFormReuseSupported())
            {
                this.ReloadInputParameters();
            }
            else
            {
                this.Navigate(_startUrl);
            }

            // in case of web browser preloaded and reused, user interface displays next url before navigated.
            this.Navigated = true;

            _startTime = DateTime.Now;
            Log.TraceExit();

            return true;
        }

        /// <summary>
        /// Does nothing when a browser already exists, for example one swapped in before
        /// ShowDialog.
        /// </summary>
        protected virtual void PrepareWebBrowser()
        {
            if (this._browser != null)
            {
                return;
            }

            SuspendLayout();
            _browser = WBrowserControlFactory.CreateFormBrowser();
            this._browser.ZoomFactor = _browserZoomFactor;
            _browser.AddToControls(this.Controls);
            ResumeLayout();

            this.HookWebBrowser();

            Log.Debug("created new Web Browser instance");
        }
        
        /// <summary>
        /// Asks the attached browser to reload its input parameters, if a browser is attached.
        /// </summary>
        protected virtual void ReloadInputParameters()
        { 
            this._browser?.ReloadInputParameters();
        }

        /// <summary>
        /// Reuse requires a server registered for BaseUrl that reports the DynamicLoading
        /// capability.
        /// </summary>
        public bool IsFormReuseSupported()
        {
            IWWeldaVoServer server = WServerMgr.Instance.GetServerByUrl(this.BaseUrl);
            return (server != null && server.CompatibilityChecker.IsCapabilityAvailable(EnumCapability.DynamicLoading));
        }
        
        /// <summary>
        /// Parses the query part of the current browser address into key/value pairs.
        /// </summary>
        protected NameValueCollection BrowserQueryParameters
        {
            get
            {
                return System.Web.HttpUtility.ParseQueryString(GetQueryUrlPart(_browserAddress));
            }
        }

        private string GetQueryUrlPart(string url)
        {
            Log.TraceEnter();

            string urlQuery = string.Empty;
            int pos = url.IndexOf("?");
            if (pos > 0)
            {
                urlQuery = url.Substring(pos).Remove(0, 1);
            }
            Log.TraceExit();
            return urlQuery;
        }

        /// <summary>
        /// Derived forms can override this to react to address changes before or instead of the
        /// event.
        /// </summary>
        protected virtual void OnAddressChanged(string oldUrl, string newUrl, AddressChangedEventArgs e)
        {
            if (AddressChanged != null)
            {
                AddressChanged(this, oldUrl, newUrl, e);
            }
        }

        /// <summary>
        /// Wrapper for Form Size location
        /// </summary>
        public System.Drawing.Size FormClientSize
        {
            get
            {
                return this.ClientSize;
            }
            set
            {
                this.ClientSize = value;
            }
        }

        public System.Drawing.Size FormSize
        {
            get
            {
                return this.Size;
            }
            set
            {
                this.Size = value;
            }
        }

        public System.Drawing.Point FormLocation
        {
            get
            {
                return this.Location;
            }
            set
            {
                this.Location = value;
            }
        }

        /// <summary>
        /// These hide Form.ShowDialog with new, so they run only when called through a
        /// baseWebForm-typed reference.
        /// </summary>
        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        /// <summary>
        /// Order: locale parameter, browser setup, controller reset, then modal display; when
        /// UIMode is off the browser is prepared but no window is shown and None is returned.
        /// </summary>
        public new System.Windows.Forms.DialogResult ShowDialog(IWin32Window owner)
        {

            // make sure the Locale is correct before initialize the browser.
            // this will make sure the web app display correct locale
            this.AddURLParameter("locale", this.Locale);

            if (!this.InitializeBrowser())
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }

            _controller.Reset();
            if (UIMode)
            {
                return base.ShowDialog(owner);
            }
            return DialogResult.None;//Empty not supported
        }

        /// <summary>
        /// Set replaces any existing value; a null or empty value is skipped, leaving an earlier
        /// value in place.
        /// </summary>
        public void AddURLParameter(string name, string value)
        {
            Log.TraceEnter();
            if (!String.IsNullOrEmpty(value))
                QueryParameters.Set(name, value);
            Log.TraceExit();
        }
        /// <summary>
        /// Get the load time
        /// </summary>
        public TimeSpan LoadTime { get { return _duration; } }

        /// <summary>
        /// Wrapper for Close On ESC
        /// </summary>
        public bool CloseOnEsc
        {
            get
            {
                return _closeOnEsc;
            }
            set
            {
                _closeOnEsc = value;
            }
        }
        /// <summary>
        /// Wrapper for Http Server - this is used for Dialogs that using IFrames
        /// </summary>
        public IHttpServer HttpServer
        {
            // Readable only inside this class; callers can only assign a server.
            private get
            {
                return _httpServer;
            }
            set
            {
                _httpServer = value;
            }
        }

        /// <summary>
        /// Creates the zip HTTP server when none was assigned and points the base URL at it, which
        /// clears Navigated when it changes; a null or empty route keeps the current route.
        /// </summary>
        protected void StartLocalHttpServer(String route)
        {
            Log.TraceEnter();
            if (_httpServer == null)
            {
                // Internal zip http server
                _httpServer = new iwZipHttpServer.iwZipHttpServer();
            }
            // instance the server and view 
            this.SetBaseUrl(_httpServer.baseUrl);

            if (!String.IsNullOrEmpty(route))
                _route = route;

            Log.Info("Connecting to Local HTTP on: " + _httpServer.baseUrl + _route);
            Console.WriteLine("Connecting to Local HTTP on: " + _httpServer.baseUrl + _route);
            Log.TraceExit();
        }


        /// <summary>
        /// when form is closing need to close also local http server
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void Form_onClosing(object source, CancelEventArgs e)
        {
            // The first close attempt is cancelled and turned into a CloseRequestHandler event
            // unless the controller already reports RequestedClosing. Once the close proceeds, the
            // HTTP server stops, size is saved, the banner closes and the browser is released.
            Log.TraceEnter();

            try
            {
                if (!this._controller.RequestedClosing && this.CloseRequestHandler != null)
                {
                    CloseRequestHandler(this, new EventArgs());
                    e.Cancel = true;
                    Log.TraceExit();
                    return;
                }

                //var local HTTP Server to start dispose
                StopHttpServer();


                // store the form size after user toggle to a new size from the system default size.
                // because this form reuse the same browser instance, DocumentCompleted is only raised when the URL is changed.
                // therefore, we store it war when form is closing.
                if (!string.IsNullOrEmpty(this._formName))
                {
                    FormUtils.StoreFormSizeAndLocation(this._formName, this);

                    // Keeping the size as PreferredFormSize makes the next Load of this instance
                    // reuse it.
                    this.PreferredFormSize = this.Size;
                }

                this.CloseErrorBanner();
                this.SwapOutPreloadedWebBrowser();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex, "Form_onClosing");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// A swapped-in browser is unhooked, detached and handed back through
        /// OnReleasePreloadedBrowser without being disposed; the page script runs first only if
        /// more than 3000 ms have passed since _startTime. An owned browser is disposed instead,
        /// and since the first branch nulls _browser, at most one branch acts.
        /// </summary>
        private void SwapOutPreloadedWebBrowser()
        {
            if (_swappedWebBrowser)
            {
                if (DateTime.Now.Subtract(_startTime).TotalMilliseconds > 3000)
                {
                    this._browser.InvokeScript("wsOnHideBrowseDialog");
                }
                this.UnhookWebBrowser();
                this._browser.RemoveFromControls(this.Controls);
                Log.Debug("release pre-loaded browser control");

                OnReleasePreloadedBrowser();

                this._browser = null;
                this._swappedWebBrowser = false;
            }

            if (_browser != null)
            {
                this.UnhookWebBrowser();
                this._browser.RemoveFromControls(this.Controls);
                Log.Debug("dispose browser control");
                TryDispose(_browser);
                this._browser = null;
            }
        }

        /// <summary>
        /// Hook for derived forms to take back a preloaded browser after it is detached; _browser
        /// is cleared right after.
        /// </summary>
        protected virtual void OnReleasePreloadedBrowser()
        {
            // do nothing
        }

        /// <summary>
        /// Exceptions from AfterFormClose are logged and not rethrown.
        /// </summary>
        private void Form_onClosed(object sender, FormClosedEventArgs e)
        {
            Log.TraceEnter();
            try
            {
                AfterFormClose();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex, "Form_onClosed");
            }
            Log.TraceExit();
        }

        protected virtual void BeforeFormClose(CancelEventArgs e)
        { }

        protected virtual void AfterFormClose() { }

        /// <summary>
        /// Only a server that is running is stopped and disposed; otherwise the reference stays.
        /// </summary>
        private void StopHttpServer()
        {
            Log.TraceEnter();
            if (_httpServer != null && _httpServer.IsRunning)
            {
                _httpServer.Stop();
                ((IDisposable)_httpServer).Dispose();
                _httpServer = null;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Try to dispose object
        /// </summary>
        /// <param name="obj">object to dispose</param>
        private void TryDispose(Object obj)
        {
            // Objects that are not IDisposable are skipped, and exceptions while disposing are
            // logged and not rethrown.
            try
            {
                (obj as IDisposable)?.Dispose();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.ERR, ex, "baseWebForm::TryDispose");
            }
        }


        #endregion Private methods
        #region picker

        /// <summary>
        /// Selects picker behaviour: token renewal goes through OnPickerAuthRequired, and health
        /// checking is turned off in InitializeBrowser.
        /// </summary>
        protected bool RunAsPicker { get; set; }

        /// <summary>
        /// Handle session timeout (401, auth requested) (picker)
        /// </summary>
        /// <param name="source">object</param>
        /// <param name="e">event arguments</param>
        public void HandleUnauthorized(object source, EventArgs e)
        {
            // A picker asks OnPickerAuthRequired, which returns null in the base form; other forms
            // refresh the token of the server matching the start URL and token. Only a non-empty
            // new token stops the page, sets the token and sends F5 through the key handler to
            // reload.
            Log.TraceEnter();
            object newToken = null;
            if(RunAsPicker)
            {
                newToken = OnPickerAuthRequired();
            }
            else
            {
                IWWeldaVoServer server = WServerMgr.Instance.GetServerByUrlnToken(this._startUrl, this._token);
                if (server != null)
                {
                    server.RefreshTokenIfExpired();
                    newToken = ((IWConnector)server).Token;
                }
            }
            if (!string.IsNullOrEmpty(newToken?.ToString()))
            {
                _token = newToken;

                this._browser.Stop();

                _browser.SetAuthToken(_baseUrl, _token);
                this.BaseWebForm_KeyDown(this, new PreviewKeyDownEventArgs(Keys.F5));
            }

            Log.TraceExit(string.Format("Handle server '{0}' timed out.", _startUrl));
        }

        /// <summary>
        /// set new Token for next ShowDialog()
        /// </summary>
        /// <param name="Token">new token</param>
        public void SetToken(Object Token)
        {
            // Clearing Navigated forces a full navigation on the next ShowDialog, so the page
            // loads with the new token.
            _token = Token;
            this._browser?.Stop();
            this._browser?.SetAuthToken(_baseUrl, _token);
            this.Navigated = false;
        }

        /// <summary>
        /// Compared before assigning so that only a real change clears Navigated.
        /// </summary>
        private void SetBaseUrl(String value)
        {
            if (this.BaseUrl != value)
            {
                this.Navigated = false;
            }

            _baseUrl = value;
        }

        #endregion picker

        /// <summary>
        /// Without UIMode nothing is navigated, matching ShowDialog, which shows no window in that
        /// case.
        /// </summary>
        protected virtual void Navigate(string url)
        { 
            // form to decide when to navigate
            if (UIMode)
            {
                this._browser.Navigate(url);
            }
        }

        /// <summary>
        /// Picker forms override this to supply a fresh token; null or empty leaves the current
        /// token.
        /// </summary>
        protected virtual object OnPickerAuthRequired()
        {
            return null;
        }

        /// <summary>
        /// bDisposed keeps the cleanup to one run even if Dispose is called again; the base Form is
        /// disposed on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // use this flag to indicate if a browser dialog can call browser interface after this dialog instance is closed.
            // cleanup/release/free resources only happens when closing open dialog.
            if (disposing && !bDisposed)
            {
                CleanupBeforeDispose();

                // Cleanup the objects creates by this form, including the Form itself.
                if (components != null)
                {
                    this.TryDispose(components);
                    components = null;
                }
                if (_browser != null)
                {
                    this.TryDispose(_browser);
                    _browser = null;
                }

                if (HttpServer != null)
                {
                    TryDispose(_httpServer);
                    _httpServer = null;
                }

                if (this.BrowserRefreshButton != null)
                {
                    this.TryDispose(this.BrowserRefreshButton);
                    this.BrowserRefreshButton = null;
                }

                if (this.RefreshButtonTimer != null)
                {
                    this.TryDispose(this.RefreshButtonTimer);
                    this.RefreshButtonTimer = null;
                }

                if (this._errorBanner != null)
                {
                    this.TryDispose(this._errorBanner);
                    this._errorBanner = null;
                }
            }

            base.Dispose(disposing);

            bDisposed = true;
        }
        /// <summary>
        /// Set after the first Dispose; the cleanup above checks it.
        /// </summary>
        protected bool bDisposed = false;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(baseWebForm));
            this.SuspendLayout();
            // 
            // baseWebForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(780, 444);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "baseWebForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "iwBrowseForm";
            this.ResumeLayout(false);

        }
        #endregion

        #region internal class/delegate
        /// <summary>
        /// A handler of AddressChanged sets Close to make OnNavigated start closing the form.
        /// </summary>
        public class AddressChangedEventArgs : EventArgs
        {
            public bool Close { get; set; }
        }

        /// <summary>
        /// Signature of AddressChanged, which passes the previous and the new URL.
        /// </summary>
        public delegate void AddressChangedHandler(object source, string oldUrl, string newUrl, AddressChangedEventArgs e);
        public delegate void CloseRequest(object source, EventArgs e);
        public delegate void SwitchServer(object source, EventArgs e);

        #endregion
    }
}
