// A stand-in for the WebView2 package's Core namespace, written for this project: the environment,
// the browser core iwForms drives, its settings, cookies, requests and headers. Nothing is rendered and
// no page runs: navigating records the address and raises the navigation and content events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// The browser environment: the version it reports, and the requests it makes. Nothing is kept
    /// in the user data folder it is given.
    /// </summary>
    public class CoreWebView2Environment
    {
        /// <summary>The version this stand-in reports for its (absent) runtime.</summary>
        public const string StandInVersion = "1.0.0.0";

        /// <summary>
        /// The real method reports the version of the runtime found in the given folder or
        /// installed on the machine; this stub ignores the folder and always returns
        /// StandInVersion, even where no runtime exists.
        /// </summary>
        public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null) => StandInVersion;

        /// <summary>
        /// All three arguments are ignored here, unlike the real method, which starts the browser
        /// with that folder, user data folder and options.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
            => Task.FromResult(new CoreWebView2Environment());

        public CoreWebView2WebResourceRequest CreateWebResourceRequest(string uri, string method, Stream postData, string headers)
            => new CoreWebView2WebResourceRequest(uri, method, postData, new CoreWebView2HttpRequestHeaders(headers));
    }

    public class CoreWebView2EnvironmentOptions
    {
        /// <summary>
        /// The target version argument is dropped, whereas the real options keep it in a
        /// TargetCompatibleBrowserVersion property.
        /// </summary>
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null, string targetCompatibleBrowserVersion = null)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
            Language = language;
        }

        public string AdditionalBrowserArguments { get; set; }
        public string Language { get; set; }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    /// <summary>The controller of a core: zoom and the accelerator keys the view reports.</summary>
    public class CoreWebView2Controller
    {
        private double _zoomFactor = 1.0;

        public double ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                if (value == _zoomFactor) return;
                _zoomFactor = value;
                ZoomFactorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ZoomFactorChanged;
        public event EventHandler<CoreWebView2AcceleratorKeyPressedEventArgs> AcceleratorKeyPressed;

        /// <summary>Reports a key the view received; true when a handler marked it handled.</summary>
        internal bool RaiseAcceleratorKey(CoreWebView2KeyEventKind kind, uint virtualKey)
        {
            var e = new CoreWebView2AcceleratorKeyPressedEventArgs(kind, virtualKey);
            AcceleratorKeyPressed?.Invoke(this, e);
            return e.Handled;
        }
    }

    /// <summary>The browser core: navigation, scripts, host objects, cookies and their events.</summary>
    public class CoreWebView2
    {
        /// <summary>
        /// Objects added here are only stored: no page runs, so no script can reach them, as page
        /// scripts can with the real core.
        /// </summary>
        private readonly Dictionary<string, object> _hostObjects = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _documentCreatedScripts = new Dictionary<string, string>();
        private readonly Dictionary<string, CoreWebView2DevToolsProtocolEventReceiver> _receivers = new Dictionary<string, CoreWebView2DevToolsProtocolEventReceiver>();
        private ulong _navigationId;
        private int _scriptId;
        private bool _stopped;

        internal CoreWebView2(CoreWebView2Environment environment)
        {
            Environment = environment;
            Controller = new CoreWebView2Controller();
        }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2CookieManager CookieManager { get; } = new CoreWebView2CookieManager();
        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = string.Empty;
        internal CoreWebView2Controller Controller { get; }
        internal bool IsClosed { get; set; }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2ContentLoadingEventArgs> ContentLoading;
        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        // Never raised: an empty page has no frames, asks no permissions, fetches no resources,
        // opens no windows and does not crash.
#pragma warning disable CS0067
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> FrameNavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> FrameNavigationCompleted;
        public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
#pragma warning restore CS0067

        public void Navigate(string uri)
        {
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                throw new ArgumentException("The value is not an absolute URI: " + uri, nameof(uri));
            StartNavigation(uri, new CoreWebView2HttpRequestHeaders(null));
        }

        /// <summary>The page is not kept (no script can read it back); its address is about:blank.</summary>
        public void NavigateToString(string htmlContent) => StartNavigation("about:blank", new CoreWebView2HttpRequestHeaders(null));

        public void NavigateWithWebResourceRequest(CoreWebView2WebResourceRequest request)
            => StartNavigation(request.Uri, request.Headers);

        public void Stop() => _stopped = true;

        /// <summary>No page runs, so every script gives the JSON "null".</summary>
        public Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("null");

        public void AddHostObjectToScript(string name, object rawObject)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            _hostObjects[name] = rawObject ?? throw new ArgumentNullException(nameof(rawObject));
        }

        public void RemoveHostObjectFromScript(string name) => _hostObjects.Remove(name);

        /// <summary>
        /// The script is kept under a counter id (1 for the first, then 2) but never runs, unlike
        /// the real core, which runs it in each new document.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            string id = (++_scriptId).ToString();
            _documentCreatedScripts[id] = javaScript;
            return Task.FromResult(id);
        }

        public void RemoveScriptToExecuteOnDocumentCreated(string id) => _documentCreatedScripts.Remove(id);

        /// <summary>There is no DevTools protocol behind the empty view: each method answers "{}".</summary>
        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson) => Task.FromResult("{}");

        public CoreWebView2DevToolsProtocolEventReceiver GetDevToolsProtocolEventReceiver(string eventName)
        {
            if (!_receivers.TryGetValue(eventName, out var receiver))
                _receivers[eventName] = receiver = new CoreWebView2DevToolsProtocolEventReceiver(eventName);
            return receiver;
        }

        // The events follow on the caller's UI thread (posted, as a real navigation is
        // asynchronous) when there is a Windows Forms context, and right away otherwise.
        private void StartNavigation(string uri, CoreWebView2HttpRequestHeaders headers)
        {
            // A closed core ignores the navigation silently, while the real one throws when it is
            // used after its control is disposed.
            if (IsClosed) return;
            ulong id = ++_navigationId;
            var ui = SynchronizationContext.Current;
            if (ui != null && ui.GetType() != typeof(SynchronizationContext))
                ui.Post(_ => RaiseNavigation(id, uri, headers), null);
            else
                RaiseNavigation(id, uri, headers);
        }

        private void RaiseNavigation(ulong id, string uri, CoreWebView2HttpRequestHeaders headers)
        {
            if (id != _navigationId || IsClosed) return;
            _stopped = false;
            var starting = new CoreWebView2NavigationStartingEventArgs(id, uri, headers);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel || _stopped || id != _navigationId) return; // cancelled, stopped or superseded
            Source = uri;
            ContentLoading?.Invoke(this, new CoreWebView2ContentLoadingEventArgs(id));
            // The title is always set to the address, whatever title element the page has, unlike
            // the real core.
            DocumentTitle = uri;
            DocumentTitleChanged?.Invoke(this, EventArgs.Empty);
            DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs(id));
            if (_stopped || id != _navigationId) return;
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(id, true, CoreWebView2WebErrorStatus.Unknown));
        }
    }

    /// <summary>Cookies by domain, path and name.</summary>
    public class CoreWebView2CookieManager
    {
        private readonly List<CoreWebView2Cookie> _cookies = new List<CoreWebView2Cookie>();

        public CoreWebView2Cookie CreateCookie(string name, string value, string domain, string path)
        {
            if (string.IsNullOrEmpty(name) || value == null || string.IsNullOrEmpty(domain)) return null;
            return new CoreWebView2Cookie(name, value, domain, string.IsNullOrEmpty(path) ? "/" : path);
        }

        /// <summary>
        /// Cookies only go into this list; no request carries them, as none is made.
        /// </summary>
        public void AddOrUpdateCookie(CoreWebView2Cookie cookie)
        {
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                _cookies.Add(cookie);
            }
        }
    }

    public class CoreWebView2Cookie
    {
        internal CoreWebView2Cookie(string name, string value, string domain, string path)
        {
            Name = name; Value = value; Domain = domain; Path = path;
        }

        public string Name { get; }
        public string Value { get; }
        public string Domain { get; }
        public string Path { get; }
    }

    /// <summary>Request headers, read from raw header text ("Name: value" lines).</summary>
    public class CoreWebView2HttpRequestHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        internal CoreWebView2HttpRequestHeaders(string rawHeaders)
        {
            foreach (string line in (rawHeaders ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) SetHeader(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
        }

        public bool Contains(string name) => _headers.Any(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));

        public string GetHeader(string name)
        {
            var found = _headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            if (found.Key == null) throw new ArgumentException("No such header: " + name, nameof(name));
            return found.Value;
        }

        private void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _headers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreWebView2HttpResponseHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _headers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri, string method, Stream content, CoreWebView2HttpRequestHeaders headers)
        {
            Uri = uri; Method = method; Content = content; Headers = headers;
        }

        public string Uri { get; }
        public string Method { get; }
        public Stream Content { get; }
        public CoreWebView2HttpRequestHeaders Headers { get; }
    }

    public class CoreWebView2WebResourceResponseView
    {
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public CoreWebView2HttpResponseHeaders Headers { get; } = new CoreWebView2HttpResponseHeaders();
    }

    /// <summary>Receives one DevTools protocol event; the empty view sends none.</summary>
    public class CoreWebView2DevToolsProtocolEventReceiver
    {
        internal CoreWebView2DevToolsProtocolEventReceiver(string eventName) { EventName = eventName; }

        internal string EventName { get; }

#pragma warning disable CS0067
        public event EventHandler<CoreWebView2DevToolsProtocolEventReceivedEventArgs> DevToolsProtocolEventReceived;
#pragma warning restore CS0067
    }
}
