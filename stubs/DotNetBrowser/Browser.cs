// A stand-in for the DotNetBrowser renderer, written for this project: the browser object iwForms drives.
// Nothing is rendered; loading records the address and raises the load events the callers use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using DotNetBrowser.Events;

namespace DotNetBrowser
{
    /// <summary>The browser engine object (not a control: callers test it with "as Control").</summary>
    public interface Browser : IDisposable
    {
        BrowserContext Context { get; }
        CookieStorage CookieStorage { get; }
        CacheStorage CacheStorage { get; }
        NativeCrashHandler NativeCrashHandler { get; set; }
        PopupHandler PopupHandler { get; set; }
        bool Loading { get; }

        event StartLoadingFrameHandler StartLoadingFrameEvent;
        event ProvisionalLoadingFrameHandler ProvisionalLoadingFrameEvent;
        event FinishLoadingFrameHandler FinishLoadingFrameEvent;
        event FailLoadingFrameHandler FailLoadingFrameEvent;
        event ScriptContextCreatedHandler ScriptContextCreated;
        event ScriptContextDestroyedHandler ScriptContextDestroyed;
        event ConsoleMessageHandler ConsoleMessageEvent;
        event DragDropHandler DragEnterEvent;
        event DragDropHandler DropEvent;
        event EventHandler<TitleEventArgs> TitleChangedEvent;
        event EventHandler DisposeEvent;

        void LoadURL(string url);
        void LoadHTML(string html);
        void Reload();
        void Stop();
        string GetHTML();
        JSValue ExecuteJavaScriptAndReturnValue(string javaScript);
        string GetRemoteDebuggingURL();
        void ZoomIn();
        void ZoomOut();
        void ZoomReset();
    }

    /// <summary>An offscreen browser: keeps the address, HTML, zoom and handlers set on it.</summary>
    internal sealed class OffscreenBrowser : Browser
    {
        private const string EmptyDocument = "<html><head></head><body></body></html>";
        private int _loadId;
        private string _html = EmptyDocument;
        private bool _hasScriptContext;

        internal OffscreenBrowser(BrowserContext context)
        {
            Context = context ?? new BrowserContext(new BrowserContextParams(BrowserPreferences.GetDefaultDataDir()));
            CacheStorage = new CacheStorage();
        }

        public BrowserContext Context { get; }
        public CookieStorage CookieStorage => Context.Cookies;
        public CacheStorage CacheStorage { get; }
        /// <summary>
        /// Kept only: no Chromium process runs in this stub, so the crash handler is never called
        /// and the popup handler is never asked for a container, unlike the library, which calls
        /// them when the renderer exits abnormally or a page opens a popup.
        /// </summary>
        public NativeCrashHandler NativeCrashHandler { get; set; }
        public PopupHandler PopupHandler { get; set; }
        public bool Loading { get; private set; }
        internal string Url { get; private set; } = "about:blank";
        internal double ZoomLevel { get; set; }
        internal bool IsDisposed { get; private set; }

        public event StartLoadingFrameHandler StartLoadingFrameEvent;
        public event ProvisionalLoadingFrameHandler ProvisionalLoadingFrameEvent;
        public event FinishLoadingFrameHandler FinishLoadingFrameEvent;
        public event FailLoadingFrameHandler FailLoadingFrameEvent;
        public event ScriptContextCreatedHandler ScriptContextCreated;
        public event ScriptContextDestroyedHandler ScriptContextDestroyed;
        // Never raised: an empty view shows no page console and takes no drops.
#pragma warning disable CS0067
        public event ConsoleMessageHandler ConsoleMessageEvent;
        public event DragDropHandler DragEnterEvent;
        public event DragDropHandler DropEvent;
#pragma warning restore CS0067
        public event EventHandler<TitleEventArgs> TitleChangedEvent;
        public event EventHandler DisposeEvent;

        public void LoadURL(string url) => StartLoad(url ?? string.Empty, EmptyDocument);

        public void LoadHTML(string html) => StartLoad("about:blank", html ?? string.Empty);

        public void Reload() => StartLoad(Url, _html);

        /// <summary>Cancels a pending load; a load in progress ends with ERR_ABORTED.</summary>
        public void Stop()
        {
            _loadId++;
            if (Loading)
            {
                Loading = false;
                FailLoadingFrameEvent?.Invoke(this, new FailLoadingEventArgs(Url, true, NetError.ERR_ABORTED, "net::ERR_ABORTED"));
            }
        }

        public string GetHTML() => _html;

        /// <summary>No page runs, so every script evaluates to undefined.</summary>
        public JSValue ExecuteJavaScriptAndReturnValue(string javaScript) => JSValue.Undefined;

        /// <summary>No remote debugging port exists in this stand-in.</summary>
        public string GetRemoteDebuggingURL() => null;

        /// <summary>
        /// The stub only keeps this number, moving it by 1.0 a call, and scales nothing, whereas
        /// the library zooms the rendered page.
        /// </summary>
        public void ZoomIn() => ZoomLevel += 1.0;
        public void ZoomOut() => ZoomLevel -= 1.0;
        public void ZoomReset() => ZoomLevel = 0.0;

        public void Dispose()
        {
            if (IsDisposed) return;
            _loadId++;
            Loading = false;
            IsDisposed = true;
            DisposeEvent?.Invoke(this, EventArgs.Empty);
        }

        // The events follow on the caller's UI thread (posted like a real asynchronous load) when
        // there is a Windows Forms context, and right away otherwise.
        private void StartLoad(string url, string html)
        {
            if (IsDisposed) return;
            int id = ++_loadId;
            Url = url;
            _html = html;
            Loading = true;
            var ui = SynchronizationContext.Current;
            if (ui != null && ui.GetType() != typeof(SynchronizationContext))
                ui.Post(_ => RaiseLoadEvents(id, url), null);
            else
                RaiseLoadEvents(id, url);
        }

        /// <summary>
        /// Only main-frame events are raised, once per load, and no request is made, so a
        /// NetworkDelegate or registered protocol handler is never called here, unlike the library,
        /// which consults them for the page's requests.
        /// </summary>
        private void RaiseLoadEvents(int id, string url)
        {
            if (id != _loadId || IsDisposed) return;
            if (_hasScriptContext)
            {
                _hasScriptContext = false;
                ScriptContextDestroyed?.Invoke(this, new ScriptContextEventArgs(true));
            }
            StartLoadingFrameEvent?.Invoke(this, new StartLoadingArgs(url, true));
            ProvisionalLoadingFrameEvent?.Invoke(this, new ProvisionalLoadingArgs(url, true));
            if (id != _loadId) return;
            _hasScriptContext = true;
            ScriptContextCreated?.Invoke(this, new ScriptContextEventArgs(true));
            // The title given is the address itself, whereas the library reports the loaded page's
            // own title.
            TitleChangedEvent?.Invoke(this, new TitleEventArgs(url));
            if (id != _loadId) return; // a handler started another load or stopped this one
            Loading = false;
            FinishLoadingFrameEvent?.Invoke(this, new FinishLoadingEventArgs(url, true));
        }
    }

    public static class BrowserFactory
    {
        public static Browser Create(BrowserContext context) => new OffscreenBrowser(context);
    }

    public class BrowserException : Exception
    {
        public BrowserException(string message) : base(message) { }
    }

    /// <summary>Session cookies by URL and name; Save has nothing to write.</summary>
    public class CookieStorage
    {
        private readonly Dictionary<string, string> _cookies = new Dictionary<string, string>();

        public bool SetSessionCookie(string url, string name, string value, string domain, string path, bool secure, bool httpOnly)
        {
            if (string.IsNullOrEmpty(name) || !Uri.IsWellFormedUriString(url, UriKind.Absolute)) return false;
            lock (_cookies) _cookies[url + "\n" + name] = value;
            return true;
        }

        public void Save() { }
    }

    public class CacheStorage
    {
        /// <summary>
        /// Does nothing in this stub; the library's call clears the browser's HTTP cache.
        /// </summary>
        public void ClearCache() { }

        public void ClearCache(Action callback) => callback?.Invoke();
    }

    public interface NativeCrashHandler
    {
        void OnChromiumProcessExitNotOk(long errorCode);
    }

    public interface PopupHandler
    {
        PopupContainer HandlePopup(PopupParams popupParams);
    }

    public interface PopupContainer
    {
        void InsertBrowser(Browser browser, Rectangle initialBounds);
    }

    public class PopupParams
    {
        internal PopupParams(string url) { URL = url; }
        public string URL { get; }
    }

    public enum NetError
    {
        ERR_ABORTED,
        ERR_CONNECTION_FAILED,
        ERR_NAME_RESOLUTION_FAILED,
        ERR_INTERNET_DISCONNECTED,
        ERR_NETWORK_CHANGED,
        ERR_TIMED_OUT,
        ERR_SSL_PROTOCOL_ERROR,
        ERR_CONNECTION_RESET,
        ERR_UNEXPECTED,
    }
}
