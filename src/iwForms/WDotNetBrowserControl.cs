/*
 * Hosts a DotNetBrowser Chromium view as a browser control and links page script to the host.
 * CreateInnerBrowser builds the inner browser, a ScriptingObject and remote debugging, and it must
 * run before OnHook and the other overrides, which use _browser and _jsHandler directly. OnHook
 * subscribes to browser and control events, and OnUnhook removes them again. Once scripting
 * starts, the ScriptingObject is placed on window.imExternal. Page calls to imSendMessage, or
 * writes to OutputParameters, raise events whose handlers turn the text into output parameters and
 * marshal SetOutputParameters onto the control's thread. Navigation adds a protocol=chromium query
 * parameter, and certain network failures clear the cache and reload, at most three times between
 * successful loads.
 */
using DotNetBrowser;
using DotNetBrowser.Events;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Windows.Forms;

namespace iwForms
{
    /// <summary>
    /// DotNetBrowser native crash handler.
    /// </summary>
    internal class WDotNetBrowserCrashHandler : NativeCrashHandler
    {
        /// <summary>
        /// The event.
        /// </summary>
        public event EventHandler Crashed;

        /// <summary>
        /// OnChromiumProcessExitNotOk
        /// </summary>
        /// <param name="errorCode"></param>
        public void OnChromiumProcessExitNotOk(long errorCode)
        {
            // Exceptions from logging or from Crashed subscribers are caught and published, so
            // none leave OnChromiumProcessExitNotOk.
            try
            {
                Log.Fatal("Chromium Browser Exit with Error code - " + errorCode.ToString());
                // Subscribers get an empty EventArgs, so the error code is available only in the
                // fatal log entry above.
                Crashed?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                Log.PublishException(
                    ExceptionType.Troubleshoot, 
                    e, 
                    "OnChromiumProcessExitNotOk");
            }
        }
    }

    /// <summary>
    /// dotNet browser class.
    /// </summary>
    public abstract class WDotNetBrowserControl : WBrowserControl, IWDotNetBrowserControl
    {
        /// <summary>
        /// Each method passes its string unchanged to the Log level of the same name; an instance
        /// is reached through ScriptingObject.Logger.
        /// </summary>
        public class ScriptingLogger
        {
            public void Debug(string value)
            {
                Log.Debug(value);
            }

            public void Info(string value)
            {
                Log.Info(value);
            }

            public void Warn(string value)
            {
                Log.Warn(value);
            }

            public void Error(string value)
            {
                Log.Error(value);
            }

            public void Fatal(string value)
            {
                Log.Fatal(value);
            }
        }

        /// <summary>
        /// ScriptEventHandler is the signature of both ScriptingObject events; the string from
        /// script travels in ScriptEventArgs.Message.
        /// </summary>
        public delegate void ScriptEventHandler(object sender, ScriptEventArgs e);
        public delegate void BrowserCrashedEventHandler(object sender, EventArgs e);

        public class ScriptEventArgs : EventArgs
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// An instance is assigned to window.imExternal in _browser_ScriptingEnabled. Script reads
        /// InputParameters, writes OutputParameters and calls imSendMessage, and each write or call
        /// becomes an event that this control handles.
        /// </summary>
        public class ScriptingObject
        {
            /// <summary>
            /// Both flags start true and have private setters, so every instance reports true for
            /// both; script sees them through imCapabilities.
            /// </summary>
            public class Capabilities
            {
                public bool im_tracker_dnd
                {
                    get;
                    private set;
                } = true;

                public bool im_tracker_individual_tasks_dnd
                {
                    get;
                    private set;
                } = true;
            }

            public event ScriptEventHandler ReceivedMessage;

            public event ScriptEventHandler ReceivedOutputParameters;

            /// <summary>
            /// Kept private so that every write goes through the public OutputParameters setter,
            /// which raises ReceivedOutputParameters.
            /// </summary>
            private string InnerOutputParameters { get; set; }
            /// <summary>
            /// Written by SetInputParameters and read by GetInputParameters and by the
            /// wsResetBrowseDialog call in _browser_ScriptingEnabled.
            /// </summary>
            public string InputParameters { get; set; }
            public string OutputParameters
            {
                get => InnerOutputParameters;
                set
                {
                    // The value is stored before the event is raised, so a handler that reads
                    // OutputParameters sees the new value. The event fires on every write,
                    // including null or a repeated value; the handler skips null and empty
                    // strings.
                    InnerOutputParameters = value;

                    ReceivedOutputParameters?.Invoke(this, new ScriptEventArgs
                    {
                        Message = value
                    });
                }
            }

            /// <summary>
            /// Raises ReceivedMessage with the raw string, which _jsHandler_ReceivedMessage parses
            /// as JSON via Message2OutputParameters.
            /// </summary>
            public void imSendMessage(string val)
            {
                ReceivedMessage?.Invoke(this, new ScriptEventArgs
                {
                    Message = val
                });
            }

            public ScriptingLogger Logger { get; internal set; }

            public Capabilities imCapabilities { get; private set; } = new Capabilities();
        }

        /// <summary>
        /// _browser and _jsHandler are set by CreateInnerBrowser and nulled by DisposeInnerBrowser;
        /// most overrides below dereference them without a check, so they are usable only between
        /// those two calls.
        /// </summary>
        protected ScriptingObject _jsHandler;
        protected IWDotNetBrowser _browser;
        /// <summary>
        /// Set by OnNavigate when InputParameters is non-empty, and cleared only after
        /// wsResetBrowseDialog has been found and called.
        /// </summary>
        protected bool _reloadInputParametersOnDocumentCompleted;

        protected IWDotNetBrowserRemoteDebugging _remoteDebugging;

        /// <summary>
        /// Becomes true only when this control installs window.imExternal itself;
        /// InvokeScriptWithOptionalParameters does nothing while it is false.
        /// </summary>
        protected bool ScriptingEnabled { get; set; }

        #region Browser creation and disposal methods
        /// <summary>
        /// Uses the defaults: no network delegate, no custom protocols, a null data directory and
        /// the common browser context.
        /// </summary>
        protected void CreateInnerBrowser(string name)
        {
            CreateInnerBrowser(
                name, 
                false, 
                false, 
                null, 
                true);
        }

        protected virtual void CreateInnerBrowser(
            string name, 
            bool bSetNetworkDelegate, 
            bool bRegisterCustomProtocols, 
            string sDataDirectory,
            bool bUseCommonBrowserContext)
        {
            // Forwards with a null BrowserContext to the full overload.
            CreateInnerBrowser(
                name,
                bSetNetworkDelegate,
                bRegisterCustomProtocols,
                sDataDirectory,
                bUseCommonBrowserContext, 
                null);
        }

        protected virtual void CreateInnerBrowser(
            string name, 
            bool bSetNetworkDelegate, 
            bool bRegisterCustomProtocols,
            string sDataDirectory, 
            bool bUseCommonBrowserContext,
            BrowserContext oContext)
        {
            Log.TraceEnter();

            // A null, empty or whitespace name is replaced by "dotNetBrowser1".
            _browser = WDotNetBrowser.CreateInstance(
                string.IsNullOrWhiteSpace(name) ? "dotNetBrowser1" : name,
                bSetNetworkDelegate, 
                bRegisterCustomProtocols, 
                sDataDirectory,
                bUseCommonBrowserContext, 
                oContext);

            // A fresh ScriptingObject is made on every creation, so handlers attached to an
            // earlier one are not carried over; OnHook must run afterwards to subscribe to it.
            _jsHandler = new ScriptingObject
            {
                Logger = new ScriptingLogger()
            };

            // Activated here and deactivated in DisposeInnerBrowser.
            _remoteDebugging = WDotNetBrowserRemoteDebugging.CreateInstance();
            _remoteDebugging.Activate();
            
            Log.TraceExit();
        }

        /// <summary>
        /// Safe to call repeatedly; after the first call _browser is null and only _jsHandler is
        /// cleared again.
        /// </summary>
        protected override void DisposeInnerBrowser()
        {
            if (_browser != null)
            {
                _remoteDebugging?.Deactivate();
                _remoteDebugging = null;

                // An already disposed browser is only dropped. Otherwise it is not disposed inline
                // but queued on WDotNetBrowserDisposer.Instance.
                if (!_browser.IsBrowserDisposed)
                {
                    Log.Debug("request to dispose dot-net-browser control");
                    WDotNetBrowserDisposer.Instance.Enqueue(_browser);
                }

                _browser = null;
            }

            // Cleared even when no browser existed; CreateInnerBrowser must run again before the
            // control is used.
            _jsHandler = null;
        }
        #endregion

        #region Overridden properties and methods of base class

        protected override string GetDocumentHtml()
        {
            return _browser.BrowserView.GetHTML();
        }

        protected override Control GetInnerBrowser()
        {
            return _browser.AsControl();
        }

        /// <summary>
        /// BrowserURL must be an absolute URI string, because new Uri throws UriFormatException
        /// otherwise.
        /// </summary>
        protected override Uri GetInnerBrowserUrl()
        {
            return new Uri(_browser.BrowserURL);
        }

        protected override string GetInputParameters()
        {
            return _jsHandler.InputParameters;
        }

        protected override string GetOutputParameters()
        {
            return null;
        }

        protected override void OnInvokeScript(string scriptName)
        {
            InvokeScriptWithOptionalParameters(scriptName);
        }

        protected override void OnInvokeScript(string scriptName, string param)
        {
            // The string is wrapped with JSValue.Create so the script function receives it as a
            // JavaScript string argument.
            InvokeScriptWithOptionalParameters(scriptName, JSValue.Create(param));
        }

        /// <summary>
        /// Looks up window[scriptName] and calls it with window as this and args as arguments. It
        /// silently does nothing when scripting is not enabled, when window can't be obtained, or
        /// when the property is missing or is not a function; exceptions are logged rather than
        /// thrown.
        /// </summary>
        protected void InvokeScriptWithOptionalParameters(string scriptName, params object[] args)
        {
            if (ScriptingEnabled)
            {
                try
                {
                    Log.Debug($"ScriptingEnabled={ScriptingEnabled}");

                    // The expression "window" is evaluated and wrapped; the null-conditional
                    // covers a wrapper that could not be created.
                    var windowObject = IWorkJSValue.CreateInstance(_browser.BrowserView.ExecuteJavaScriptAndReturnValue("window"))?.AsObject();
                    if (windowObject != null)
                    {
                        var wFunction = windowObject.GetProperty(scriptName);
                        if (wFunction != null && wFunction.IsFunction())
                        {
                            Log.Debug(string.Format("call script function, method: {0}, params: {1}", scriptName, args));
                            var method = wFunction.AsFunction();
                            method?.Invoke(windowObject, args);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.PublishException(ExceptionType.Troubleshoot, e, e.Message);
                }
            }
        }

        protected override void OnNavigate(string url)
        {
            // The about:blank comparison ignores case, while the Contains checks below are
            // case-sensitive and search the whole URL.
            if (string.Compare(url, "about:blank", true) != 0 && 
                Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                // Editor URLs are broken, so we should specify this additional parameter
                if (url.Contains("protocol=external"))
                {
                    url = url.Replace("protocol=external", "protocol=chromium");
                }
                else if (!url.Contains("protocol=chromium"))
                {
                    if (url.Contains("?"))
                    {
                        url += "&protocol=chromium";
                    }
                    else
                    {
                        url += "?protocol=chromium";
                    }
                }

                // Set only for rewritten URLs, so the next ScriptingEnabled pushes InputParameters
                // into the new page through wsResetBrowseDialog.
                _reloadInputParametersOnDocumentCompleted = !string.IsNullOrEmpty(InputParameters);
            }

            // The rewritten URL is stored so that the retry in _browser_NavigateError reloads the
            // same address.
            m_strURL = url;
            _browser.BrowserView.LoadURL(url);
        }

        protected override void OnResetScripting()
        {
        }

        /// <summary>
        /// Stores token.ToString() as an X-Auth-Token session cookie with path "/". It returns true
        /// only when the cookie is set and then saved, and false for a null token or a failed set.
        /// </summary>
        protected override bool OnSetAuthToken(string url, object token)
        {
            if (token != null)
            {
                var cookieStorage = _browser.BrowserView.CookieStorage;
                if (cookieStorage.SetSessionCookie(url, "X-Auth-Token", token.ToString(), "", "/", false, false))
                {
                    cookieStorage.Save(); // it's necessary for saving to disk
                    return true;
                }
            }
            return false;
        }

        protected override void OnSetCookie(string url, string name, string value)
        {
            var cookieStorage = _browser.BrowserView.CookieStorage;
            // Unlike OnSetAuthToken, the result of SetSessionCookie is ignored and the storage is
            // not saved.
            cookieStorage.SetSessionCookie(url, name, value, "", "/", false, false);
        }

        protected override void OnStop()
        {
            _browser.BrowserView.Stop();
        }

        protected override void SetDocumentHtml(string html)
        {
            _browser.BrowserView.LoadHTML(html);
        }

        protected override void SetInputParameters(string value)
        {
            // Stored on the script object, where GetInputParameters and the wsResetBrowseDialog
            // call read it.
            _jsHandler.InputParameters = value;
        }

        protected override void SetOutputParameters(string value)
        {
        }

        protected override void OnSetInputParameters(string id, string value)
        {
        }
        #region MouseEvent on Browser
        /// <summary>
        /// _browser.Hook runs first, then every handler is attached; OnUnhook mirrors this with
        /// Unhook last. Calling OnHook twice without OnUnhook attaches every handler twice, because
        /// += does not skip duplicates.
        /// </summary>
        protected override void OnHook()
        {
            _browser.Hook();
            _browser.Navigating += _browser_Navigating;
            _browser.Navigated += _browser_Navigated;
            _browser.NavigateError += _browser_NavigateError;
            _browser.DocumentCompleted += _browser_DocumentCompleted;

            _browser.ScriptingEnabled += _browser_ScriptingEnabled;
            _browser.ScriptingDisabled += _browser_ScriptingDisabled;
            _browser.ConsoleMessageLog += _browser_ConsoleMessageLog;

            _browser.AsControl().PreviewKeyDown += _browser_PreviewKeyDown;
            _browser.AsControl().MouseWheel += _browser_MouseWheel;

            _jsHandler.ReceivedMessage += _jsHandler_ReceivedMessage;
            _jsHandler.ReceivedOutputParameters += _jsHandler_ReceivedOutputParameters;
        }

        private void _browser_ConsoleMessageLog(object sender, ConsoleEventArgs e)
        {
            Log.Info($"Browser_ConsoleMessageLog - {e.Message}");
        }

        /// <summary>
        /// Counts cache-clear retries since the last Navigated or DocumentCompleted, both of which
        /// reset it to 0; _browser_NavigateError stops retrying once it reaches 3.
        /// </summary>
        protected int m_iNavigateErrCount = 0;

        /// <summary>
        /// Called when the page load has some errors.
        /// </summary>
        protected void _browser_NavigateError(object sender, FailLoadingEventArgs e)
        {
            // For example, three ERR_TIMED_OUT failures in a row lead to three reloads, and a
            // fourth is only logged. Each retry clears the cache twice and reloads m_strURL, the
            // last URL given to OnNavigate, whichever frame failed; IsMainFrame is only logged.
            try
            {
                Log.Info("Browser_NavigateError Error Code - " + e.ErrorCode + "  Desc - " + e.ErrorDescription);

                if (m_iNavigateErrCount < 3 && CanHandleError(e))
                {
                    m_iNavigateErrCount++;
                    Log.Info($"clearing cache");
                    _browser.BrowserView.CacheStorage.ClearCache();
                    Log.Info($"clearing cache again...");
                    // The reload runs in the completion callback of the second clear, so it starts
                    // after that clear has finished.
                    _browser.BrowserView.CacheStorage.ClearCache(new Action(() =>
                    {
                        Log.Info("Reloading page");
                        _browser.BrowserView.LoadURL(m_strURL);
                    }));
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, "Browser_FailLoadingFrameEvent");
            }
        }

        /// <summary>
        /// Only retries this error, all other error we should ignore.
        /// You might want to update this method if you need to test new error categories.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool CanHandleError(FailLoadingEventArgs e)
        {
            // Returns true only for the listed connection, DNS, network-change, timeout, SSL,
            // reset and unexpected errors. ERR_ABORTED and any other code are logged and return
            // false, and a null argument also returns false.
            bool bCanHandleError = false;

            Log.Debug($"CanHandleError - IsMainFrame: {e?.IsMainFrame}");

            if (e != null)
            {
                switch (e.ErrorCode)
                {
                    case NetError.ERR_CONNECTION_FAILED:
                    case NetError.ERR_NAME_RESOLUTION_FAILED:
                    case NetError.ERR_INTERNET_DISCONNECTED:
                    case NetError.ERR_NETWORK_CHANGED:
                    case NetError.ERR_TIMED_OUT:
                    case NetError.ERR_SSL_PROTOCOL_ERROR:
                    case NetError.ERR_CONNECTION_RESET:
                    case NetError.ERR_UNEXPECTED:
                        bCanHandleError = true;
                        break;
                    case NetError.ERR_ABORTED:
                    default:
                        Log.Info($"CanHandleError - error ignored. errorCode: {e.ErrorCode}");
                        break;
                }
            }

            return bCanHandleError;
        }

        protected override void OnUnhook()
        {
            _browser.Navigating -= _browser_Navigating;
            _browser.Navigated -= _browser_Navigated;
            _browser.NavigateError -= _browser_NavigateError;
            _browser.DocumentCompleted -= _browser_DocumentCompleted;

            _browser.ScriptingEnabled -= _browser_ScriptingEnabled;
            _browser.ScriptingDisabled -= _browser_ScriptingDisabled;
            _browser.ConsoleMessageLog -= _browser_ConsoleMessageLog;

            _browser.AsControl().PreviewKeyDown -= _browser_PreviewKeyDown;
            _browser.AsControl().MouseWheel -= _browser_MouseWheel;

            _jsHandler.ReceivedMessage -= _jsHandler_ReceivedMessage;
            _jsHandler.ReceivedOutputParameters -= _jsHandler_ReceivedOutputParameters;

            _browser.Unhook();
        }

        /// <summary>
        /// OnPreviewKeyDown gets the first chance at the key; only when it leaves handled false
        /// does the key go on to InvokePreviewKeyDown.
        /// </summary>
        private void _browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            Log.TraceEnter();
            try
            {
                bool handled = false;
                OnPreviewKeyDown(e, ref handled);
                if (!handled)
                {
                    InvokePreviewKeyDown(e);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_browser_PreviewKeyDown));
            }
            Log.TraceExit();
        }

        /// <summary>
        /// With Ctrl held: plus or Add zooms in, minus or Subtract zooms out, Shift+Delete clears
        /// the cache, F5 reloads, and 0 resets zoom. Branches are tested in that order, and the
        /// first match sets handled.
        /// </summary>
        protected virtual void OnPreviewKeyDown(PreviewKeyDownEventArgs e, ref bool handled)
        {
            if (e.Control)
            {
                // Resolves the character the key yields with the current Shift state, so a layout
                // that puts "+" or "-" on some other key still matches.
                var keyString = GetCharsFromKeys(e.KeyCode, e.Shift, false);

                if (Keys.Oemplus == e.KeyCode || Keys.Add == e.KeyCode || "+" == keyString)
                {
                    // zoom in
                    ZoomIn();
                    handled = true;
                }
                else if (Keys.OemMinus == e.KeyCode || Keys.Subtract == e.KeyCode || "-" == keyString)
                {
                    // zoom out
                    ZoomOut();
                    handled = true;
                }
                else if (e.Shift && Keys.Delete == e.KeyCode)
                {
                    // clear cache
                    _browser.BrowserView.CacheStorage.ClearCache();
                    handled = true;
                }
                else if (Keys.F5 == e.KeyCode)
                {
                    // reload
                    _browser.BrowserView.Reload();
                    handled = true;
                }
                else if (Keys.D0 == e.KeyCode || "0" == keyString)
                {
                    // reset zoom
                    _browser.BrowserView.ZoomReset();
                    handled = true;
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can change keyboard zoom; the mouse-wheel handler calls
        /// BrowserView.ZoomIn directly and does not go through this method.
        /// </summary>
        protected virtual void ZoomIn()
        {
            _browser.BrowserView.ZoomIn();
        }

        protected virtual void ZoomOut()
        {
            _browser.BrowserView.ZoomOut();
        }

        /// <summary>
        /// Builds a 256-entry keyboard state in which 0xff marks Shift, and for altGr also Ctrl and
        /// Alt, as pressed. It then has NativeMethods.ToUnicode translate the virtual key into buf
        /// and returns what was written there.
        /// </summary>
        protected string GetCharsFromKeys(Keys keys, bool shift, bool altGr)
        {
            StringBuilder buf = new StringBuilder(256);
            byte[] keyboardState = new byte[256];
            if (shift)
                keyboardState[(int)Keys.ShiftKey] = 0xff;
            if (altGr)
            {
                keyboardState[(int)Keys.ControlKey] = 0xff;
                keyboardState[(int)Keys.Menu] = 0xff;
            }
            NativeMethods.ToUnicode((uint)keys, 0, keyboardState, buf, 256, 0);
            return buf.ToString();
        }

        /// <summary>
        /// Zooms only while _browser reports Ctrl held: a positive Delta zooms in, a negative one
        /// zooms out, and zero does nothing.
        /// </summary>
        private void _browser_MouseWheel(object sender, MouseEventArgs e)
        {
            Log.TraceEnter();
            try
            {
                if (_browser.IsControlKeyDown)
                {
                    if (e.Delta > 0)
                    {
                        // zoom in
                        _browser.BrowserView.ZoomIn();
                    }
                    else if (e.Delta < 0)
                    {
                        // zoom out
                        _browser.BrowserView.ZoomOut();
                    }
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_browser_MouseWheel));
            }

            Log.TraceExit();
        }
        #endregion

        private void _browser_ScriptingDisabled(object sender, ScriptContextEventArgs e)
        {
            Log.Debug("ScriptingDisabled event fired");
        }

        /// <summary>
        /// Turns a JSON message from imSendMessage into output parameters and hands them to a
        /// worker task. Non-JSON text makes JToken.Parse throw, which the outer catch publishes; a
        /// message that parses but yields nothing is logged as unsupported.
        /// </summary>
        protected virtual void _jsHandler_ReceivedMessage(object sender, ScriptEventArgs e)
        {
            Log.TraceEnter();
            try
            {
                if (!string.IsNullOrEmpty(e.Message))
                {
                    Log.Debug("received message: " + e.Message);

                    // See Message2OutputParameters for the accepted shapes and the result.
                    var outParameters = Message2OutputParameters(e.Message);
                    if(!string.IsNullOrEmpty(outParameters))
                    {
                        // Important:  Do not call the function from Message Handler as Windows messages might get queued up
                        IWorkTask.Run_Async(
                            () =>
                            {
                                try
                                {
                                    SetOutputParametersAsync(outParameters);
                                }
                                catch
                                {
                                }
                            });
                    }
                    else
                    {
                        Log.Warn("recevied Json message is not supported: " + e.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_jsHandler_ReceivedMessage));
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The raw OutputParameters string from script is passed on without any JSON check; null or
        /// empty values are skipped.
        /// </summary>
        void _jsHandler_ReceivedOutputParameters(object sender, ScriptEventArgs e)
        {
            Log.TraceEnter();
            try
            {
                if (!string.IsNullOrEmpty(e.Message))
                {
                    Log.Debug("received output parameters: " + e.Message);

                    IWorkTask.Run_Async(
                        () =>
                        {
                            try
                            {
                                SetOutputParametersAsync(e.Message);
                            }
                            catch
                            {
                            }
                        });
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_jsHandler_ReceivedOutputParameters));
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Control.Invoke blocks the calling worker until SetOutputParameters has run on the thread
        /// that owns the browser control, so the overridable SetOutputParameters never runs on the
        /// worker.
        /// </summary>
        private void SetOutputParametersAsync(string outParameters)
        {
            _browser.AsControl().Invoke(new Action(() =>
            {
                SetOutputParameters(outParameters);
            }));
        }

        /// <summary>
        /// For example {"type":"save","data":{"id":1}} becomes a JSON object with id 1 and message
        /// "save". A type of "unauthorized", in any case, returns the original message unchanged. A
        /// missing or empty type, or a missing data value, returns null.
        /// </summary>
        private string Message2OutputParameters(string message)
        {
            var jMsg = JToken.Parse(message);
            if (jMsg == null)
            {
                return null;
            }

            var type = jMsg.SelectToken("type")?.Value<string>();
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            if (string.Compare(type, "unauthorized", true) == 0)
            {
                return message;
            }

            // data must be a JSON object, because its properties are extended below.
            var data = jMsg.SelectToken("data")?.Value<JObject>();
            if (data == null)
            {
                return null;
            }

            // JObject.Add throws if data already has a "message" property, and the exception
            // reaches the caller's catch.
            data.Add("message", type);

            return data.ToString();
        }
        #endregion

        #region National Language specific (must) implementation
        /// <summary>
        /// Installs window.imExternal only when it is undefined; if the page already defines it,
        /// ScriptingEnabled keeps its previous value. The pending input-parameter reload is cleared
        /// only once wsResetBrowseDialog is found, so a page without it is tried again on the next
        /// ScriptingEnabled.
        /// </summary>
        protected virtual void _browser_ScriptingEnabled(object sender, ScriptContextEventArgs e)
        {
            try
            {
                var windowObject = IWorkJSValue.CreateInstance(_browser.BrowserView.ExecuteJavaScriptAndReturnValue("window"))?.AsObject();
                if (windowObject != null)
                {
                    var enabled = windowObject.GetProperty("imExternal");
                    if (enabled == null || enabled.IsUndefined())
                    {
                        if (windowObject.SetProperty("imExternal", _jsHandler))
                        {
                            ScriptingEnabled = true;
                        }
                    }

                    if (_reloadInputParametersOnDocumentCompleted)
                    {
                        var wLoadJsMethod = windowObject.GetProperty("wsResetBrowseDialog");
                        if (wLoadJsMethod != null && wLoadJsMethod.IsFunction())
                        {
                            var method = wLoadJsMethod.AsFunction();
                            // InputParameters is passed as a JavaScript string value.
                            method?.Invoke(windowObject, JSValue.Create(InputParameters));

                            _reloadInputParametersOnDocumentCompleted = false;
                        }
                    }
                }
                else
                {
                    Log.Warn("Unable to get window object from script");
                }

                // Remote debugging is attached to the view each time scripting becomes enabled.
                _remoteDebugging.Debug(_browser.BrowserView);
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_browser_ScriptingEnabled));
            }
        }

        private void _browser_DocumentCompleted(object sender, DotNetBrowser.Events.FinishLoadingEventArgs e)
        {
            try
            {
                // A completed load ends any retry sequence, so a later failure again gets up to
                // three retries.
                m_iNavigateErrCount = 0;

                // Browser events may arrive on another thread, so the virtual handler is
                // marshalled onto the control's thread when needed.
                if (_browser.AsControl().InvokeRequired)
                {
                    _browser.AsControl().Invoke(new Action(() => 
                    {
                        OnBrowserDocumentCompleted(e);
                    }));
                }
                else
                {
                    OnBrowserDocumentCompleted(e);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_browser_DocumentCompleted));
            }
        }

        protected virtual void OnBrowserDocumentCompleted(FinishLoadingEventArgs e)
        {
            // ValidatedURL must be absolute, because new Uri throws otherwise;
            // _browser_DocumentCompleted catches and publishes that.
            InvokeDocumentCompleted(new WebBrowserDocumentCompletedEventArgs(new Uri(e.ValidatedURL)));
        }

        private void _browser_Navigated(object sender, ProvisionalLoadingArgs e)
        {
            try
            {
                m_iNavigateErrCount = 0;

                if (_browser.AsControl().InvokeRequired)
                {
                    // Same marshalling as in _browser_DocumentCompleted, so OnBrowserNavigated
                    // always runs on the control's thread.
                    _browser.AsControl().Invoke(new Action(() => { OnBrowserNavigated(e); }));
                }
                else
                {
                    OnBrowserNavigated(e);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_browser_Navigated));
            }
        }

        protected virtual void OnBrowserNavigated(ProvisionalLoadingArgs e)
        {
            InvokeNavigated(new WebBrowserNavigatedEventArgs(new Uri(e.Url)));
        }

        /// <summary>
        /// Unlike Navigated and DocumentCompleted, starting a load does not reset the retry
        /// counter.
        /// </summary>
        private void _browser_Navigating(object sender, StartLoadingArgs e)
        {
            try
            {
                if (_browser.AsControl().InvokeRequired)
                {
                    _browser.AsControl().Invoke(new Action(() => { OnBrowserNavigating(e); }));
                }
                else
                {
                    OnBrowserNavigating(e);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Troubleshoot, exc, nameof(_browser_Navigating));
            }
        }

        protected virtual void OnBrowserNavigating(StartLoadingArgs e)
        {
            // The target frame name is passed as null.
            InvokeNavigating(new WebBrowserNavigatingEventArgs(new Uri(e.ValidatedURL), null));
        }

        protected override void OnCleanupWebPage()
        {
        }

        protected override void OnRemoveContainingControlReference()
        {
            // For fix savePdf issue - browser control must be removed a reference to the cs object
            ClearField(_browser, "reflectParent");
        }

        protected override void OnAllowBrowserDebugging() { }
        /// <summary>
        /// Reloads by navigating to url through Navigate rather than BrowserView.Reload.
        /// </summary>
        protected override void OnRefresh(string url)
        {
            Log.Debug($"reload browser, url: {url}");
            Navigate(url);
        }

        /// <summary>
        /// Clears the cache once with no callback, unlike the retry path, which clears twice and
        /// reloads.
        /// </summary>
        protected override void OnClearBrowserCache()
        {
            _browser.BrowserView.CacheStorage.ClearCache();
        }

        /// <summary>
        /// Delegates to the wrapped browser; callable only while _browser is set.
        /// </summary>
        protected void ClearNetworkDelegate()
        {
            _browser.ClearNetworkDelegate();
        }

        /// <summary>
        /// Holds the last URL given to LoadURL by OnNavigate, empty until the first navigation;
        /// _browser_NavigateError reloads it on retry.
        /// </summary>
        protected string m_strURL = "";
        #endregion
    }
}
