/*
 * Supporting types nested in the WebView2 control. They cover the COM-visible objects exposed to
 * page script (scripting object, logger and capability flags), a lock-guarded cache of the
 * document's HTML, the remembered URL and auth token used for reloads, and the navigation error
 * policy. Script calls on ScriptingObject and ScriptingLogger become .NET events that the control
 * subscribes to. NavErrorHandler turns browser and navigation failures into either a cache-clear
 * request or a failure event.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace iwForms
{
    using weldaVo.IWInterfaces;
    using weldaVo.Utilities;
    using iwZipHttpServer;

    public partial class WorkWebView2Control: IWorkWebView2Control
    {
        #region Public Classes

        public class ScriptEventArgs : EventArgs
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// Exposed to script through ScriptingObject.Logger. Debug writes to the local log; the
        /// other levels raise events, prefixing "[web] ", which the control forwards to the cloud
        /// log.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [ComVisible(true)]
        public class ScriptingLogger
        {
            public event EventHandler<string> CloudLogInfo;
            public event EventHandler<string> CloudLogWarn;
            public event EventHandler<string> CloudLogError;
            public event EventHandler<string> CloudLogFatal;

            public void Debug(string value)
            {
                weldaVo.Utilities.Log.Debug("[web] " + value);
            }

            public void Info(string value)
            {
                CloudLogInfo?.Invoke(this, "[web] " + value);
            }
            public void Warn(string value)
            {
                CloudLogWarn?.Invoke(this, "[web] " + value);
            }
            public void Error(string value)
            {
                CloudLogError?.Invoke(this, "[web] " + value);
            }
            public void Fatal(string value)
            {
                CloudLogFatal?.Invoke(this, "[web] " + value);
            }
        }

        [ClassInterface(ClassInterfaceType.None)]
        [ComVisible(true)]
        public class Capabilities
        {
            /// <summary>
            /// Read-only flags visible to script through imCapabilities. Their values are fixed at
            /// true, since the setters are private.
            /// </summary>
            public bool im_tracker_dnd { get; private set; } = true;

            public bool im_tracker_individual_tasks_dnd { get; private set; } = true;
        }

        [ClassInterface(ClassInterfaceType.None)]
        [ComVisible(true)]
        public class ScriptingObject
        {
            /// <summary>
            /// Backing value for OutputParameters. It is kept separate so the public setter can
            /// raise an event on every assignment.
            /// </summary>
            private string InnerOutputParameters { get; set; }

            public string InputParameters { get; set; }

            public string OutputParameters
            {
                get
                {
                    return InnerOutputParameters;
                }
                // Every assignment raises ReceivedOutputParameters, even when the value is
                // unchanged.
                set
                {
                    InnerOutputParameters = value;
                    ReceivedOutputParameters?.Invoke(this, new ScriptEventArgs() { Message = value });
                }
            }

            public event EventHandler<ScriptEventArgs> ReceivedMessage;
            public event EventHandler<ScriptEventArgs> ReceivedOutputParameters;

            /// <summary>
            /// Entry point for script messages; the text is passed on unchanged to ReceivedMessage
            /// subscribers.
            /// </summary>
            public void imSendMessage(string val)
            {
                ReceivedMessage?.Invoke(this, new ScriptEventArgs() { Message = val });
            }

            public ScriptingLogger Logger { get; internal set; }
            public Capabilities imCapabilities { get; internal set; }
        }

        /// <summary>
        /// Caches the document's outer HTML between reads. Navigation events set DocumentCompleted,
        /// which empties the cache. Read starts a refresh only when the document is complete and no
        /// read is running.
        /// </summary>
        public class DocumentHtmlReader
        {
            private string _outerHtml = String.Empty;
            private bool _canRead = false;
            private bool _reading = false;
            private readonly object _lock = new object();

            /// <summary>
            /// Stays at DateTime.MaxValue until a completion, so "time since completion" is
            /// negative while a navigation is in progress.
            /// </summary>
            public DateTime LastDocumentCompletedTime { get; private set; } = DateTime.MaxValue;

            public bool DocumentCompleted
            {
                get => _canRead;
                set
                {
                    lock (_lock)
                    {
                        // Any change, including setting the same value again, clears the cached
                        // HTML and restamps the time.
                        _canRead = value;
                        _outerHtml = String.Empty;

                        if (value)
                        {
                            LastDocumentCompletedTime = DateTime.Now;
                        }
                        else
                        {
                            LastDocumentCompletedTime = DateTime.MaxValue;
                        }

                    }
                }
            }

            public string DocumentHtml
            {
                get
                {
                    var outerHtml = String.Empty;
                    lock (_lock)
                    {
                        outerHtml = this._outerHtml;
                    }
                    return outerHtml;
                }
            }

            /// <summary>
            /// Does nothing while the document is incomplete or a read is running; otherwise the
            /// read is started through IWorkTask.Run_Async.
            /// </summary>
            public void Read(IWorkWebView2 browser)
            {
                if (_canRead && !_reading)
                {
                    IWorkTask.Run_Async(() => InternalRead(browser));
                }
            }

            /// <summary>
            /// Re-enters itself on the control's UI thread through Invoke, so the browser is
            /// queried only from that thread.
            /// </summary>
            private void InternalRead(IWorkWebView2 browser)
            {
                if (browser.AsControl().InvokeRequired)
                {
                    browser.AsControl().Invoke(new Action(() => InternalRead(browser)));
                }
                else
                {
                    // _reading is set before the read begins, so further Read calls do nothing
                    // until the finally block clears it.
                    _reading = true;
                    ReadAsync(browser);
                }
            }

            private async Task ReadAsync(IWorkWebView2 browser)
            {
                try
                {
                    var html = await browser.GetDocumentHtmlAsync();
                    lock (_lock)
                    {
                        _outerHtml = html;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the cached HTML keeps its previous value, often empty.
                    weldaVo.Utilities.Log.Debug("Reading document HTML failed: " + ex.Message);
                }
                finally
                {
                    lock (_lock)
                    {
                        _reading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Remembers the last absolute navigation URL and auth token, along with the host they
        /// belong to.
        /// </summary>
        public class PageReloadContext
        {
            private string Host { get; set; }

            public string NavigationUrl { get; private set; }

            public object AuthToken { get; private set; }
            
            public bool IsValidUrl => !String.IsNullOrEmpty(NavigationUrl) && Uri.IsWellFormedUriString(NavigationUrl, UriKind.Absolute);

            public void Reset()
            {
                Host = String.Empty;
                NavigationUrl = String.Empty;
                AuthToken = null;
            }

            /// <summary>
            /// Returns true only for absolute URLs. When the host differs (case-insensitive) from
            /// the stored one, everything is reset first. For example, a token cached for a.com is
            /// dropped when b.com is navigated to. Relative URLs leave all state unchanged.
            /// </summary>
            private bool UpdateHost(string url)
            {
                var validUrl = false;

                if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri) && uri.IsAbsoluteUri)
                {
                    if (!String.IsNullOrEmpty(Host) && !uri.Host.Equals(Host, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Reset();
                    }
                    Host = uri.Host;
                    validUrl = true;
                }

                return validUrl;
            }

            public void CacheToken(string url, object token)
            {
                if (UpdateHost(url))
                {
                    AuthToken = token;
                }
            }

            public void CacheNavigationUrl(string url)
            {
                if (UpdateHost(url))
                {
                    NavigationUrl = url;
                }
            }
        }

        /// <summary>
        /// Decides how browser failures are handled. With DisallowSelfRepair set, failures raise
        /// BrowserFailure. Otherwise eligible failures request a cache clear, at most
        /// ERROR_THRESHOLD (3) times in this object's lifetime, because Reset clears only Status.
        /// </summary>
        public class NavErrorHandler
        {
            private const int ERROR_THRESHOLD = 3;

            public int BrowserCacheClearRequestedCount { get; private set; } = 0;

            public NavStatus Status { get; set; } = NavStatus.Unknown;

            public bool BrowserProcessExited { get; set; } = false;

            public bool DisallowSelfRepair { get; set; } = false;

            public event EventHandler BrowserCacheClearRequested;
            public event EventHandler<string> BrowserFailure;

            public void ProcessError(CoreWebView2ProcessFailedKind err)
            {
                switch (err)
                {
                    // A browser-process exit only records a flag; it neither repairs nor reports.
                    case CoreWebView2ProcessFailedKind.BrowserProcessExited:
                        BrowserProcessExited = true;
                        break;

                    default:
                        if (DisallowSelfRepair)
                        {
                            BrowserFailure?.Invoke(this, $"browser process failure (ProcessFailedKind: {err}, Status: {Status})");
                        }
                        else
                        {
                            if (CanHandleError())
                            {
                                RequestToClearBrowserCache();
                            }
                        }
                        break;
                }
            }

            public void ProcessError(CoreWebView2WebErrorStatus err)
            {
                // Cancelled navigations and unknown errors are ignored in both modes.
                if (err == CoreWebView2WebErrorStatus.OperationCanceled ||
                    err == CoreWebView2WebErrorStatus.Unknown)
                {
                    return;
                }

                if (DisallowSelfRepair)
                {
                    BrowserFailure?.Invoke(this, $"browser navigation failure (WebErrorStatus: {err}, Status: {Status})");
                }
                else
                {
                    if (CanHandleError())
                    {
                        // In self-repair mode only UnexpectedError clears the cache; other web
                        // errors are dropped without notice.
                        if (err == CoreWebView2WebErrorStatus.UnexpectedError)
                        {
                            RequestToClearBrowserCache();
                        }
                    }
                }
            }

            private void RequestToClearBrowserCache()
            {
                // Subscribers run before the count increases, so a handler sees the count as it
                // was before this request.
                BrowserCacheClearRequested?.Invoke(this, EventArgs.Empty);
                ++BrowserCacheClearRequestedCount;
            }

            public void Reset()
            {
                Status = NavStatus.Unknown;
            }

            /// <summary>
            /// Repair is refused while a frame navigation is starting or after three cache-clear
            /// requests.
            /// </summary>
            private bool CanHandleError()
            {
                return (Status != NavStatus.FrameNavigationStarting && BrowserCacheClearRequestedCount < ERROR_THRESHOLD);
            }

            public enum NavStatus
            {
                Unknown = 0,

                FrameNavigationStarting = 1,

                FrameNavigationCompleted = 2,

                NavigationStarting = 3,

                NavigationCompleted = 4
            }
        }

        #endregion
    }
}
