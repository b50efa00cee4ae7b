/*
 * Adapts a WebView2-based browser to the WBrowserControl contract by overriding its navigation,
 * scripting, cookie and cache hooks and forwarding them to the inner IWorkWebView2. OnHook
 * subscribes to browser, scripting-object, error-handler and health-checker events, and OnUnhook
 * removes the same subscriptions. The private handlers log any exception and delegate to virtual
 * On* methods that subclasses can override. Those handlers keep ErrorHandler.Status and
 * DomReader.DocumentCompleted in step with navigation. ReloadContext remembers the last absolute
 * URL and auth token so that a refresh, a shortcut key or a cache clear can navigate there again.
 */
using System;
using System.Windows.Forms;
using System.Web;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using DotNetBrowser;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using Newtonsoft.Json.Linq;
using System.Drawing;
using Newtonsoft.Json;


namespace iwForms
{
    using weldaVo.Utilities;
    using iwZipHttpServer;

    public partial class WorkWebView2Control
    {
        #region Protected Fields

        /// <summary>
        /// Object published to page script as "imExternal" once scripting is ready; it holds the
        /// input parameters and raises the message and output-parameter events that this control
        /// consumes.
        /// </summary>
        protected ScriptingObject JsHandler { get; set; }
        protected IWorkWebView2HealthChecker HealthChecker { get; set; }
        protected DocumentHtmlReader DomReader { get; set; }
        protected IWorkWebView2 Browser { get; set; }
        /// <summary>
        /// Set by OnNavigate when input parameters exist, so they are reloaded once after the next
        /// successful document completion; OnBrowserDocumentCompleted then clears it.
        /// </summary>
        protected bool ReloadInputParametersOnDocumentCompleted { get; set; }
        /// <summary>
        /// Holds the URL and auth token that refresh, the refresh shortcut and cache clearing
        /// navigate back to; SetDocumentHtml empties it.
        /// </summary>
        protected PageReloadContext ReloadContext { get; set; }
        /// <summary>
        /// Tracks navigation status and decides whether a browser error triggers a cache clear or a
        /// BrowserFailure event.
        /// </summary>
        protected NavErrorHandler ErrorHandler { get; set; }

        #endregion





        #region Protected Methods

        protected void CreateInnerBrowser(string callerId)
        {
            Log.TraceEnter();

            // Must run before OnHook, which subscribes to Browser's events only when it is
            // non-null.
            Browser = WorkWebView2.CreateInstance(callerId);
            
            Log.TraceExit();
        }

        /// <summary>
        /// The cache clear is started through IWorkTask.Run_Async instead of inside the error
        /// handler's event call.
        /// </summary>
        private void ErrorHandler_BrowserCacheClearRequested(object sender, EventArgs e)
        {
            IWorkTask.Run_Async(()=>
            {
                ClearBrowserCache();
            });
        }

        /// <summary>
        /// The health checker is disposed first, then the browser.
        /// </summary>
        protected override void DisposeInnerBrowser()
        {
            HealthChecker?.Dispose();
            Browser?.DisposeBrowser();
        }

        /// <summary>
        /// Returns the HTML from the previous completed read and then starts a new background read,
        /// so a first call after navigation returns an empty string and later calls return the page
        /// as it was when that read finished.
        /// </summary>
        protected override string GetDocumentHtml()
        {
            var html = DomReader.DocumentHtml;

            DomReader.Read(Browser);

            return html;
        }

        /// <summary>
        /// Waits for the page to settle and then reads the HTML straight from the browser; returns
        /// an empty string if it does not settle in time.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetDocumentHtmlAsync()
        {
            var i=0;
            // First phase: polls every 500 ms, up to 60 times (about 30 seconds), for
            // DocumentCompleted.
            for (; (i < 60) && (!DomReader.DocumentCompleted); ++i)
            {
                await System.Threading.Tasks.Task.Delay(500);
            }

            if (!DomReader.DocumentCompleted)
            {
                Log.Warn($"Abort GetDocumentHtmlAsync(), document navigation is still in progress");
                return string.Empty ;
            }

            // Second phase: waits in 3-second steps until at least 3 seconds have passed since the
            // last completion. While navigation is incomplete the timestamp is DateTime.MaxValue,
            // so the elapsed time is negative and waiting continues.
            i = 0;
            while (
                (i < 10) && 
                ( IWorkDateTime.Now() - DomReader.LastDocumentCompletedTime ).TotalSeconds < 3 
            )
            {
                await System.Threading.Tasks.Task.Delay(3000);
                ++i;
            }

            // If all ten waits are used up (about 30 seconds), the read is abandoned even if the
            // page settled during the last wait.
            if (i == 10)
            {
                Log.Warn($"Abort GetDocumentHtmlAsync(), document navigation is still in progress");
                return string.Empty;
            }

            var html = await Browser?.GetDocumentHtmlAsync();

            return html;
        }

        protected override System.Windows.Forms.Control GetInnerBrowser()
        {
            return Browser?.AsControl();
        }

        protected override Uri GetInnerBrowserUrl()
        {
            return Browser?.Source;
        }

        protected override string GetInputParameters()
        {
            return JsHandler.InputParameters;
        }

        protected override string GetOutputParameters()
        {
            return null;
        }

        protected override void OnAllowBrowserDebugging()
        {
        }

        protected override void OnCleanupWebPage()
        {
        }

        /// <summary>
        /// While health checking is active, a refresh request goes to the owner instead of a local
        /// cache reset. Without a valid cached URL, nothing happens.
        /// </summary>
        protected override void OnClearBrowserCache()
        {
            if (HealthChecker.Activated)
            {
                InvokeRequestRefresh(EventArgs.Empty);
            }
            else if (ReloadContext.IsValidUrl)
            {
                // After the cache reset the cached token is written again as a cookie before the
                // URL is reloaded.
                Browser.ResetBrowserCache();

                SetAuthToken(ReloadContext.NavigationUrl, ReloadContext.AuthToken);
                Refresh(ReloadContext.NavigationUrl);
            }
        }

        /// <summary>
        /// Every subscription added here has a matching removal in OnUnhook; add and remove new
        /// events in both places.
        /// </summary>
        protected override void OnHook()
        {
            if (JsHandler.Logger != null)
            {
                JsHandler.Logger.CloudLogInfo += JsHandler_CloudLogInfo;
                JsHandler.Logger.CloudLogWarn += JsHandler_CloudLogWarn;
                JsHandler.Logger.CloudLogError += JsHandler_CloudLogError;
                JsHandler.Logger.CloudLogFatal += JsHandler_CloudLogFatal;
            }
            JsHandler.ReceivedMessage += JsHandler_ReceivedMessage;
            JsHandler.ReceivedOutputParameters += JsHandler_ReceivedOutputParameters;

            ErrorHandler.BrowserCacheClearRequested += ErrorHandler_BrowserCacheClearRequested;
            ErrorHandler.BrowserFailure += ErrorHandler_BrowserFailure;
            HealthChecker.Unhealthy += HealthChecker_Unhealthy;
            HealthChecker.FalseAlarm += HealthChecker_FalseAlarm;

            if (Browser != null)
            {
                Browser.WorkNavigationStarting += Browser_WorkNavigationStarting;
                Browser.WorkDOMContentLoaded += Browser_WorkDomContentLoaded;
                Browser.WorkNavigationCompleted += Browser_WorkNavigationCompleted;
                Browser.WorkScriptingReady += Browser_WorkScriptingReady;
                Browser.WorkAcceleratorKeyPressed += Browser_WorkAcceleratorKeyPressed;
                Browser.WorkFrameNavigationStarting += Browser_WorkFrameNavigationStarting;
                Browser.WorkFrameNavigationCompleted += Browser_WorkFrameNavigationCompleted;
                Browser.WorkProcessFailed += Browser_WorkProcessFailed;
                Browser.WorkNewWindowRequested += Browser_WorkNewWindowRequested;
                Browser.WorkZoomFactorChanged += Browser_WorkZoomFactorChanged;
                Browser.WorkConsoleErrorReceived += Browser_WorkConsoleErrorReceived;

                // Called after the handlers are attached, so no browser event arrives before a
                // handler exists.
                Browser.Hook();
            }
        }
        
        private void HealthChecker_FalseAlarm(object sender, EventArgs e)
        {
            WProdCloudLog.Info(ReloadContext.NavigationUrl, $"handle health checker false alarm event");
            InvokeFalseAlarm(e);
        }

        private void JsHandler_CloudLogFatal(object sender, string e)
        {
            WProdCloudLog.Fatal(ReloadContext.NavigationUrl, e);
        }

        private void JsHandler_CloudLogError(object sender, string e)
        {
            WProdCloudLog.Error(ReloadContext.NavigationUrl, e);
        }

        private void JsHandler_CloudLogWarn(object sender, string e)
        {
            WProdCloudLog.Warn(ReloadContext.NavigationUrl, e);
        }

        private void JsHandler_CloudLogInfo(object sender, string e)
        {
            WProdCloudLog.Info(ReloadContext.NavigationUrl, e);
        }

        /// <summary>
        /// Each private browser and script handler follows this pattern: it calls a virtual On*
        /// method and logs any exception instead of letting it escape the event call.
        /// </summary>
        private void Browser_WorkConsoleErrorReceived(object sender, string error)
        {
            try
            {
                OnBrowserConsoleError(error);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkConsoleErrorReceived));
            }
        }

        /// <summary>
        /// The raw error text is inserted unquoted into a JSON-shaped log string.
        /// </summary>
        protected virtual void OnBrowserConsoleError(string error)
        {
            WProdCloudLog.Warn(ReloadContext.NavigationUrl, $"{{ \"browser console error\": {error} }}");
        }

        /// <summary>
        /// This event is raised only when ErrorHandler.DisallowSelfRepair is set, so the failure is
        /// reported as an internal error instead of being repaired by a cache clear.
        /// </summary>
        private void ErrorHandler_BrowserFailure(object sender, string error)
        {
            WProdCloudLog.Warn(ReloadContext.NavigationUrl, $"handle browser failure - {error}");
            
            InvokeInternalError(error);
        }

        /// <summary>
        /// Health-checker failures are logged with the cached navigation URL and then reported the
        /// same way as browser failures.
        /// </summary>
        private void HealthChecker_Unhealthy(object sender, string error)
        {
            WProdCloudLog.Warn(ReloadContext.NavigationUrl, $"handle browser unhealthy event - {error}");

            InvokeInternalError(error);
        }

        private void Browser_WorkZoomFactorChanged(object sender, double e)
        {
            try
            {
                OnBrowserZoomFactorChanged(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkZoomFactorChanged));
            }
        }
        protected virtual void OnBrowserZoomFactorChanged(double e)
        {
        }

        private void Browser_WorkNewWindowRequested(object sender, WorkNewWindowRequestedEventArgs e)
        {
            try
            {
                OnBrowserNewWindowRequested(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkNewWindowRequested));
            }
        }

        protected virtual void OnBrowserNewWindowRequested(WorkNewWindowRequestedEventArgs e)
        {
            // new Uri throws for a relative or malformed string; the calling handler catches and
            // logs that exception.
            var uri = new Uri(e.Uri);
            var paramters = HttpUtility.ParseQueryString(uri.Query);
            var loadAsInternalWindow = "true".Equals(paramters?.Get("imInternalWindow")?.Trim(), StringComparison.InvariantCultureIgnoreCase);
            if (!loadAsInternalWindow)
            {
                // The request is marked handled even when the scheme is rejected, so non-http(s)
                // links open nowhere.
                e.Handled = true;
                if (uri.IsAbsoluteUri &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    IWorkProcess.Start(e.Uri);
                }
                else
                {
                    Log.Warn($"skipped opening new window - unsupported scheme: {uri.Scheme}");
                }
            }
        }

        private void Browser_WorkProcessFailed(object sender, WorkProcessFailedEventArgs e)
        {
            try
            {
                OnBrowserProcessFailed(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkProcessFailed));
            }
        }

        /// <summary>
        /// The failure kind decides what happens: process exit only sets a flag, and other kinds
        /// may trigger a cache clear or a failure event.
        /// </summary>
        protected virtual void OnBrowserProcessFailed(WorkProcessFailedEventArgs e)
        {
            ErrorHandler.ProcessError(e.ProcessFailedKind);
        }

        private void Browser_WorkFrameNavigationCompleted(object sender, WorkNavigationCompletedEventArgs e)
        {
            try
            {
                // Setting this status stops error self-repair until another navigation event
                // changes it (see CanHandleError). DocumentCompleted also lets DomReader read
                // again.
                ErrorHandler.Status = NavErrorHandler.NavStatus.FrameNavigationCompleted;
                DomReader.DocumentCompleted = true;

                OnBrowserFrameNavigationCompleted(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkFrameNavigationCompleted));
            }
        }

        protected virtual void OnBrowserFrameNavigationCompleted(WorkNavigationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Frame navigation marks the document incomplete, which also clears the cached HTML in
        /// DomReader.
        /// </summary>
        private void Browser_WorkFrameNavigationStarting(object sender, WorkNavigationStartingEventArgs e)
        {
            try
            {
                ErrorHandler.Status = NavErrorHandler.NavStatus.FrameNavigationStarting;
                DomReader.DocumentCompleted = false;

                OnBrowserFrameNavigationStarting(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkFrameNavigationStarting));
            }
        }

        protected virtual void OnBrowserFrameNavigationStarting(WorkNavigationStartingEventArgs e)
        {
        }

        private void Browser_WorkAcceleratorKeyPressed(object sender, WorkAcceleratorKeyPressedEventArgs e)
        {
            try
            {
                OnBrowserAcceleratorKeyPressed(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkAcceleratorKeyPressed));
            }
        }

        /// <summary>
        /// Only key-down events reach the shortcut logic. A shortcut's action is run through
        /// IWorkTask.Run_Async after it is marked handled.
        /// </summary>
        protected virtual void OnBrowserAcceleratorKeyPressed(WorkAcceleratorKeyPressedEventArgs e)
        {
            Log.Debug($"{e.VirtualKey}, {e.KeyEventKind}");
            if (e.KeyEventKind == CoreWebView2KeyEventKind.KeyDown)
            {
                e.Handled = OnBrowserKeyDown(e.VirtualKey, out Action action);
                if (e.Handled && action != null)
                {
                    IWorkTask.Run_Async(action);
                }
            }
        }

        /// <summary>
        /// Returns whether the key is a shortcut of this control and, if so, the action to run.
        /// With Ctrl held, virtual key 0x74 or Ctrl+Shift with virtual key 0x2E clears the cache.
        /// Without Ctrl, virtual key 0x74 reloads the cached URL, but only if it is a valid
        /// absolute URL.
        /// </summary>
        protected virtual bool OnBrowserKeyDown(uint virtualKey, out Action handler)
        {
            var shortcutKeyHandled = false;

            handler = null;
            
            // ModifierKeys reads the current keyboard state, not state carried in the event.
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                if (((ModifierKeys & Keys.Shift) == Keys.Shift && virtualKey == 0x2E) || (virtualKey == 0x74))
                {
                    shortcutKeyHandled = true;
                    handler = () =>
                    {
                        ClearBrowserCache();
                    };
                }
            }
            else if (virtualKey == 0x74)
            {
                // Without a valid cached URL the key is not claimed, so the browser keeps its own
                // handling.
                if (ReloadContext.IsValidUrl)
                {
                    shortcutKeyHandled = true;
                    handler = () =>
                    {
                        Refresh(ReloadContext.NavigationUrl);
                    };
                }
            }
            
            return shortcutKeyHandled;
        }

        private void Browser_WorkDomContentLoaded(object sender, WorkDomContentLoadedEventArgs e)
        {
            try
            {
                OnBrowserNavigated(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkDomContentLoaded));
            }
        }

        /// <summary>
        /// Raised on DOMContentLoaded, so Navigated fires before NavigationCompleted and
        /// DocumentCompleted.
        /// </summary>
        protected virtual void OnBrowserNavigated(WorkDomContentLoadedEventArgs e)
        {
            Log.Debug($"Source: {Browser?.Source}");
            InvokeNavigated(new WebBrowserNavigatedEventArgs(Browser?.Source));
        }

        private void Browser_WorkScriptingReady(object sender, EventArgs e)
        {
            try
            {
                OnScriptingReady();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkScriptingReady));
            }
        }

        /// <summary>
        /// Publishes JsHandler to page script under the name "imExternal"; page calls such as
        /// imSendMessage and OutputParameters reach the events hooked in OnHook.
        /// </summary>
        protected virtual void OnScriptingReady()
        {
            Log.Debug($"Browser.AddHostObjectToScript");
            Browser?.AddHostObjectToScript("imExternal", JsHandler);
        }

        private void JsHandler_ReceivedMessage(object sender, ScriptEventArgs e)
        {
            try
            {
                OnReceivedScriptingMessage(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(JsHandler_ReceivedMessage));
            }
        }

        /// <summary>
        /// Messages are JSON objects from page script. They are converted to an output-parameter
        /// string, or logged as unsupported if no conversion applies.
        /// </summary>
        protected virtual void OnReceivedScriptingMessage(ScriptEventArgs e)
        {
            Log.Debug($"Message: {e.Message}");
            if (!String.IsNullOrEmpty(e.Message))
            {
                // Malformed JSON makes JToken.Parse throw; JsHandler_ReceivedMessage catches and
                // logs that exception.
                var outParameters = Message2OutputParameters(e.Message);
                if (!String.IsNullOrEmpty(outParameters))
                {
                    // The update runs through IWorkTask.Run_Async, and any exception there is
                    // discarded.
                    IWorkTask.Run_Async(() =>
                    {
                        try
                        {
                            SetOutputParametersAsync(outParameters);
                        }
                        catch { }
                    });
                }
                else
                {
                    Log.Warn($"recevied Json message is not supported: {e.Message}");
                }
            }
        }

        private void JsHandler_ReceivedOutputParameters(object sender, ScriptEventArgs e)
        {
            try
            {
                OnReceivedScriptingOutputParameters(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(JsHandler_ReceivedOutputParameters));
            }
        }

        /// <summary>
        /// Unlike ReceivedMessage, the value set by script is passed on unchanged as output
        /// parameters.
        /// </summary>
        protected virtual void OnReceivedScriptingOutputParameters(ScriptEventArgs e)
        {
            Log.Debug($"Message: {e.Message}");
            if (!String.IsNullOrEmpty(e.Message))
            {
                IWorkTask.Run_Async(() =>
                {
                    try
                    {
                        SetOutputParametersAsync(e.Message);
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Runs SetOutputParameters on the browser control's UI thread, marshalling there with a
        /// blocking Invoke when called from another thread.
        /// </summary>
        private void SetOutputParametersAsync(string outParameters)
        {
            if (Browser != null && Browser.AsControl().InvokeRequired)
            {
                Browser.AsControl().Invoke(new Action(() =>
                {
                    SetOutputParameters(outParameters);
                }));
            }
            else
            {
                SetOutputParameters(outParameters);
            }
        }

        /// <summary>
        /// Converts a script message into output parameters. Returns null if "type" is missing or
        /// empty, or if "data" is not an object. A message of type "unauthorized" is returned
        /// unchanged. Otherwise the type is stored in data under "message":
        /// {"type":"save","data":{"id":1}} becomes {"id":1,"message":"save"}.
        /// </summary>
        private string Message2OutputParameters(string message)
        {
            var jsonMessage = JToken.Parse(message);
            if (jsonMessage == null)
            {
                return null;
            }
            var typeProperty = jsonMessage.SelectToken("type");
            var type = typeProperty?.Value<string>();
            if (String.IsNullOrEmpty(type))
            {
                return null;
            }

            // Case-insensitive, so "Unauthorized" also matches.
            if (string.Compare(type, "unauthorized", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return message;
            }

            var dataProperty = jsonMessage.SelectToken("data");
            var data = dataProperty?.Value<JObject>();
            if (data == null)
            {
                return null;
            }

            // JObject.Add throws if data already contains a "message" key; the calling handler
            // logs that exception.
            data.Add("message", type);
            return data.ToString();
        }

        /// <summary>
        /// Sets the status and completion flag before calling the virtual handler, so overrides
        /// already see the completed state.
        /// </summary>
        private void Browser_WorkNavigationCompleted(object sender, WorkNavigationCompletedEventArgs e)
        {
            try
            {
                ErrorHandler.Status = NavErrorHandler.NavStatus.NavigationCompleted;
                DomReader.DocumentCompleted = true;
                OnBrowserDocumentCompleted(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkNavigationCompleted));
            }
        }

        /// <summary>
        /// On success, tells the health checker, raises DocumentCompleted and, if OnNavigate
        /// scheduled it, reloads the input parameters once. On failure, passes the web error status
        /// to ErrorHandler.
        /// </summary>
        protected virtual void OnBrowserDocumentCompleted(WorkNavigationCompletedEventArgs e)
        {
            Log.Debug($"IsSuccess: {e.IsSuccess}, WebErrorStatus: {e.WebErrorStatus}");
            if (e.IsSuccess)
            {
                HealthChecker.OnNavigated();
                InvokeDocumentCompleted(new WebBrowserDocumentCompletedEventArgs(Browser?.Source));
                // The flag is still true while ReloadInputParameters runs and is cleared
                // afterwards; OnReloadInputParameters relies on this to skip its health-checker
                // notice.
                if (ReloadInputParametersOnDocumentCompleted)
                {
                    Log.Debug($"ReloadInputParameters");
                    ReloadInputParameters();
                    ReloadInputParametersOnDocumentCompleted = false;
                }
            }
            else
            {
                ErrorHandler.ProcessError(e.WebErrorStatus);
            }
        }

        /// <summary>
        /// Marks the document incomplete before subclasses see the navigation, which also clears
        /// DomReader's cached HTML.
        /// </summary>
        private void Browser_WorkNavigationStarting(object sender, WorkNavigationStartingEventArgs e)
        {
            try
            {
                ErrorHandler.Status = NavErrorHandler.NavStatus.NavigationStarting;
                DomReader.DocumentCompleted = false;
                OnBrowserNavigating(e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(Browser_WorkNavigationStarting));
            }
        }

        protected virtual void OnBrowserNavigating(WorkNavigationStartingEventArgs e)
        {
            HealthChecker.OnNavigating();
            // Navigating is raised only for well-formed URI strings, relative or absolute; other
            // strings are logged and skipped.
            if (Uri.IsWellFormedUriString(e.Uri, UriKind.RelativeOrAbsolute))
            {
                InvokeNavigating(new WebBrowserNavigatingEventArgs(new Uri(e.Uri), null));
            }
            else
            {
                Log.Debug("skipped calling InvokeNavigating() - Uri is not well formed");
            }
        }

        /// <summary>
        /// The script name is inserted verbatim, so it must be a valid member name of window.
        /// </summary>
        protected override void OnInvokeScript(string scriptName)
        {
            var script = $"window.{scriptName}(); ";
            Browser?.ExecuteJavaScript(script);
        }

        protected override void OnInvokeScript(string scriptName, string param)
        {
            // The parameter is serialized as a JSON string literal, so quotes and backslashes are
            // escaped: param a"b becomes window.f("a\"b"); and null becomes window.f(null);.
            var script = $"window.{scriptName}({JsonConvert.SerializeObject(param)}); ";
            Browser?.ExecuteJavaScript(script);
        }

        /// <summary>
        /// Prepares the URL, records navigation state, and then navigates. about:blank and URLs
        /// that are not absolute skip the rewrite and the input-parameter flag.
        /// </summary>
        protected override void OnNavigate(string url)
        {
            if (String.Compare(url, "about:blank", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    var iwExternalProtocol = "protocol=external";
                    var iwLocalProtocol = "protocol=chromium";
                    
                    if (url.Contains(iwExternalProtocol))
                    {
                        url = url.Replace(iwExternalProtocol, iwLocalProtocol);
                    }
                    else if (!url.Contains(iwLocalProtocol))
                    {
                        // A plain Contains check, so a '?' inside a fragment also leads to '&'
                        // being used.
                        if (url.Contains("?"))
                        {
                            url += $"&{iwLocalProtocol}";
                        }
                        else
                        {
                            url += $"?{iwLocalProtocol}";
                        }
                    }

                    // Schedules the one-time input-parameter reload after the next successful
                    // DocumentCompleted.
                    ReloadInputParametersOnDocumentCompleted = !String.IsNullOrEmpty(InputParameters);
                }
            }

            // Status goes back to Unknown, so error self-repair is allowed again if the threshold
            // has not been reached.
            ErrorHandler.Reset();
            // Cached only when the URL is absolute; a change of host also drops the cached auth
            // token.
            ReloadContext.CacheNavigationUrl(url);

            // A detected conflict is logged and does not stop the navigation.
            if (DetectDpiAwarenessConflict(out var reason))
            {
                WProdCloudLog.Warn(url, $"detected WebView2 DPI awareness conflict, reason: {reason}");
            }

            // The health checker is told before the navigation starts.
            HealthChecker.OnNavigate();
            Browser?.Navigate(url);
        }

        /// <summary>
        /// Reports a mismatch between the system DPI and the primary monitor's effective DPI. The
        /// check runs only when the thread's DPI awareness context equals DpiAwarenessContexts[1].
        /// Any exception is logged and the method returns false.
        /// </summary>
        private bool DetectDpiAwarenessConflict(out string reason)
        {
            var detectConflicts = false;
            reason = String.Empty;

            try
            {
                var dpiAwareness = (NativeMethods.DPI_AWARENESS_CONTEXT)StaticMethods.GetThreadDpiAwarenessContext();
                Log.Debug($"thread DPI awareness: {dpiAwareness}");

                if ((IntPtr)dpiAwareness == NativeMethods.DpiAwarenessContexts[1])
                {
                    var primaryScreenDpi = 0;
                    // The monitor DPI is read inside a WDpiContextBlock created with the
                    // per-monitor-aware context.
                    using (var block = new WDpiContextBlock((NativeMethods.DPI_AWARENESS_CONTEXT)NativeMethods.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
                    {
                        var primaryScreen = Screen.PrimaryScreen;
                        // The point sits one pixel inside the primary screen's top-left corner, so
                        // the query resolves to that screen's monitor.
                        var monitor = StaticMethods.MonitorFromPoint(new System.Drawing.Point(primaryScreen.Bounds.Left + 1, primaryScreen.Bounds.Top + 1), 0x00000002);
                        StaticMethods.GetDpiForMonitor(monitor, NativeMethods.MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out int screenDpi, out int unused);
                        primaryScreenDpi = screenDpi;
                    }

                    var systemDpi = StaticMethods.GetDpiForSystem();

                    Log.Debug($"primary screen dpi: {primaryScreenDpi}, system dpi: {systemDpi}");
                    // For example, system DPI 96 and monitor DPI 144 give the reason "DPI changed
                    // from 96 to 144".
                    if (systemDpi != primaryScreenDpi)
                    {
                        detectConflicts = true;
                        reason = $"DPI changed from {systemDpi} to {primaryScreenDpi}";
                    }
                }
            }
            catch(Exception exc)
            {
                Log.PublishException(ExceptionType.General, exc, String.Empty);
            }

            return detectConflicts;
        }

        /// <summary>
        /// A refresh is a full OnNavigate, so the URL rewrite, error reset, URL caching and
        /// health-checker notice all happen again.
        /// </summary>
        protected override void OnRefresh(string url)
        {
            Log.Debug($"reload browser, url: {url}");
            OnNavigate(url);
        }

        protected override void OnRemoveContainingControlReference()
        {
            ClearField(Browser, "reflectParent");
        }

        protected override void OnResetScripting()
        {
        }

        /// <summary>
        /// Rejects URLs that are not absolute and tokens whose string form is empty. Otherwise it
        /// caches the token for later cache-clear reloads and writes it as cookie "X-Auth-Token" on
        /// the URL's host. Returns false if Browser is null or SetCookie fails, but the token stays
        /// cached in either case.
        /// </summary>
        protected override bool OnSetAuthToken(string url, object token)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                Log.Warn($"operation aborted, not an absolute url - {url}");
                return false;
            }

            var value = token?.ToString();
            if (String.IsNullOrEmpty(value))
            {
                Log.Warn($"operation aborted, empty token");
                return false;
            }

            ReloadContext.CacheToken(url, token);

            return Browser != null && Browser.SetCookie("X-Auth-Token", value, new Uri(url, UriKind.Absolute).Host);
        }

        protected override void OnSetCookie(string url, string name, string value)
        {
            // new Uri throws if url is not absolute; no check is made here.
            Browser?.SetCookie(name, value, new Uri(url, UriKind.Absolute).Host);
        }

        protected override void OnSetInputParameters(string id, string value)
        {
        }

        protected override void OnStop()
        {
            Browser?.StopNavigation();
        }

        /// <summary>
        /// Mirrors OnHook; each subscription removed here must match one added there.
        /// </summary>
        protected override void OnUnhook()
        {
            if (JsHandler.Logger != null)
            {
                JsHandler.Logger.CloudLogInfo -= JsHandler_CloudLogInfo;
                JsHandler.Logger.CloudLogWarn -= JsHandler_CloudLogWarn;
                JsHandler.Logger.CloudLogError -= JsHandler_CloudLogError;
                JsHandler.Logger.CloudLogFatal -= JsHandler_CloudLogFatal;
            }
            JsHandler.ReceivedMessage -= JsHandler_ReceivedMessage;
            JsHandler.ReceivedOutputParameters -= JsHandler_ReceivedOutputParameters;

            ErrorHandler.BrowserCacheClearRequested -= ErrorHandler_BrowserCacheClearRequested;
            ErrorHandler.BrowserFailure -= ErrorHandler_BrowserFailure;
            HealthChecker.Unhealthy -= HealthChecker_Unhealthy;
            HealthChecker.FalseAlarm -= HealthChecker_FalseAlarm;

            if (Browser != null)
            {
                Browser.WorkNavigationStarting -= Browser_WorkNavigationStarting;
                Browser.WorkDOMContentLoaded -= Browser_WorkDomContentLoaded;
                Browser.WorkNavigationCompleted -= Browser_WorkNavigationCompleted;
                Browser.WorkScriptingReady -= Browser_WorkScriptingReady;
                Browser.WorkAcceleratorKeyPressed -= Browser_WorkAcceleratorKeyPressed;
                Browser.WorkFrameNavigationStarting -= Browser_WorkFrameNavigationStarting;
                Browser.WorkFrameNavigationCompleted -= Browser_WorkFrameNavigationCompleted;
                Browser.WorkProcessFailed -= Browser_WorkProcessFailed;
                Browser.WorkNewWindowRequested -= Browser_WorkNewWindowRequested;
                Browser.WorkZoomFactorChanged -= Browser_WorkZoomFactorChanged;
                Browser.WorkConsoleErrorReceived -= Browser_WorkConsoleErrorReceived;

                Browser.Unhook();
            }
        }

        /// <summary>
        /// Loading raw HTML clears the cached URL and token, so a later refresh or cache clear
        /// finds no valid URL and does nothing.
        /// </summary>
        protected override void SetDocumentHtml(string html)
        {
            ErrorHandler.Reset();
            ReloadContext.Reset();
            Browser?.LoadHtml(html);
        }

        protected override void SetInputParameters(string value)
        {
            JsHandler.InputParameters = value;
        }

        protected override void SetOutputParameters(string value)
        {
        }

        /// <summary>
        /// Delegates to WorkWebView2.ResetBrowserDataFolder with the caller id.
        /// </summary>
        protected static void ResetBrowserDataFolder( string callerId )
        {
            WorkWebView2.ResetBrowserDataFolder(callerId);
        }
        

        #endregion




        #region Public Methods

        public override void OnParentClosed()
        {
            Browser?.OnParentClosed();
        }
        
        /// <summary>
        /// An active health checker disables self-repair, so browser errors go to BrowserFailure
        /// and then to InvokeInternalError instead of clearing the cache.
        /// </summary>
        protected override void OnEnableHealthChecking(EBrowserHealthCheckingLevel level)
        {
            Log.Debug($"set health checking level to {level}");
            HealthChecker.Level = level;
            if (HealthChecker.Activated)
            {
                ErrorHandler.DisallowSelfRepair = true;
            }
        }

        /// <summary>
        /// Both dialog notifications are logged with the cached URL and passed to the health
        /// checker; any exception is logged and not rethrown.
        /// </summary>
        protected void OnDialogLoadingComplete()
        {
            try
            {
                WProdCloudLog.Info(ReloadContext.NavigationUrl, "received dialog-loading-complete notification");
                HealthChecker.OnDialogLoadingComplete();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(OnDialogLoadingComplete));
            }
        }

        protected void OnDialogResetComplete()
        {
            try
            {
                WProdCloudLog.Info(ReloadContext.NavigationUrl, "received dialog-reset-complete notification");
                HealthChecker.OnDialogResetComplete();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.General, ex, nameof(OnDialogResetComplete));
            }
        }
        
        /// <summary>
        /// Only reloads not scheduled by the post-navigation flag are reported to the health
        /// checker, and the base reload then runs in every case.
        /// </summary>
        protected override void OnReloadInputParameters()
        {
            if (!ReloadInputParametersOnDocumentCompleted)
            {
                HealthChecker.OnReloadInputParameters();
            }

            base.OnReloadInputParameters();
        }

        /// <summary>
        /// The health checker is stopped before the base class removes the control.
        /// </summary>
        protected override void OnRemoveFromControls(Control.ControlCollection controls)
        {
            HealthChecker.Stop();
            base.OnRemoveFromControls(controls);
        }
        #endregion
    }
}
