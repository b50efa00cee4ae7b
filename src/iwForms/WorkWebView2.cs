using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace iwForms
{
    /// <summary>
    /// WebView2 browser control implementing <see cref="IWorkWebView2"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WorkWebView2 : WebView2, IWorkWebView2
    {
        #region FIELD
        private static int _cInstance = 0;

        private static object _lock = new object();

        private Tuple<string, string> HostedScriptingObject;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating the instance count for WorkWebView2
        /// </summary>
        public static int InstanceCount { get { return _cInstance; } }
        /// <summary>
        /// Adds the instance.
        /// </summary>
        private static void AddInstance()
        {
            _cInstance++;
        }
        /// <summary>
        /// Removes the instance.
        /// </summary>
        private static void RemoveInstance()
        {
            _cInstance--;
        }

        /// <summary>
        /// Gets or sets the target identifier.
        /// </summary>
        /// <value>
        /// The target identifier.
        /// </value>
        private string CallerId { get; set; }

        /// <summary>
        /// Gets or sets the user data folder.
        /// </summary>
        /// <value>
        /// The user data folder.
        /// </value>
        private string UserDataFolder { get; set; }

        /// <summary>
        /// Gets or sets the browser ready.
        /// </summary>
        /// <value>
        /// The browser ready.
        /// </value>
        private bool BrowserReady { get; set; }

        /// <summary>
        /// Gets or sets a value whether browser object is disposed by itself
        /// </summary>
        private bool SelfDisposing { get; set; }

        /// <summary>
        /// queued actions before the browser is ready
        /// </summary>
        private Queue<Action> QueuedActions { get; set; }

        /// <summary>
        /// Browser view controller
        /// </summary>
        private CoreWebView2Controller BrowserViewController { get; set; }

        /// <summary>
        /// Dev tools console log receiver
        /// </summary>
        private CoreWebView2DevToolsProtocolEventReceiver LogReceiver { get; set; }

        /// <summary>
        /// Dev tools console log receiver
        /// </summary>
        private CoreWebView2DevToolsProtocolEventReceiver ConsoleReceiver { get; set; }

        #endregion Properties

        #region EVENTS
        /// <summary>
        /// The work navigation starting event
        /// Occurs when the main frame is starting to navigate to a new URI, or when a new navigation is started
        /// in a child frame.
        /// </summary>
        public event EventHandler<WorkNavigationStartingEventArgs> WorkNavigationStarting;

        /// <summary>
        /// The work called when the DOMContentLoaded event is raised.
        /// DOMContentLoaded under HTML - Marks the point when the opening HTML and nested HTML elements
        /// have been fully loaded. Scripts may execute at this point but CSS or images may still be loading.
        /// If you need to instrument/alter HTML content in order for it to load correctly, you should use this
        /// event to perform your modification. If you need to delay the load of your other objects, you should
        /// just issue an AddScriptToExecuteOnDocumentCreatedAsync(String) and schedule a function to perform whatever
        /// execution you need.
        /// </summary>
        public event EventHandler<WorkDomContentLoadedEventArgs> WorkDOMContentLoaded;

        /// <summary>
        /// The work navigation completed event
        /// </summary>
        public event EventHandler<WorkNavigationCompletedEventArgs> WorkNavigationCompleted;

        /// <summary>
        /// The work web resource resource received event
        /// Called when the WebView recorded web resource response event occurs.
        /// </summary>
        public event EventHandler<WorkWebResourceResponseReceivedEventArgs> WorkWebResourceResponseReceived;

        /// <summary>
        /// The work called when access points are available for executing scripts
        /// </summary>
        public event EventHandler WorkScriptingReady;

        /// <summary>
        /// The work accelerator key pressed event.
        /// The accelerator keys are:
        /// The keys that provide system focus
        /// The F10 key, which activates the menu bar.
        /// The ALT key, which, when pressed with a second key or when held while the second key is pressed and released,
        /// activates a menu item
        /// The UP, DOWN, LEFT, and RIGHT ARROW keys, which allow the user to select an adjacent control (sibling window)
        /// from a group of child windows (window elements of type WS_CHILD).
        /// The TAB key, which allows the user to select the next control group. In the Microsoft Win32® application
        /// programming interface (API), a control group is a set of controls from the CreateWindowEx
        /// WS_TABSTOP style to the first succeeding control with the WS_GROUP style.
        /// The ACCELERATOR key, which is a key, or combination of keys, that generates a WM_COMMAND or WM_SYSCOMMAND
        /// message.These keys are usually defined as function keys (F1 to F9), Control keys (CONTROL+W or CONTROL+C),
        /// or ALT combinations (ALT+SPACEBAR). The TranslateAccelerator function read WM_SYSCHAR and WM_CHAR messages,
        /// not WM_SYSKEYDOWN and WM_KEYDOWN messages.
        /// 
        /// The other keys are negative condition keys(keys that are tested when any other key is pressed),
        /// including the arrow keys, the ENTER key, the SPACEBAR key, and similar controlling keys.
        /// </summary>
        public event EventHandler<WorkAcceleratorKeyPressedEventArgs> WorkAcceleratorKeyPressed;

        /// <summary>
        /// The work called when the WebView detects the web content within has crashed in some way.
        /// </summary>
        public event EventHandler<WorkProcessFailedEventArgs> WorkProcessFailed;

        /// <summary>
        /// The work frame navigation completed event
        /// </summary>
        public event EventHandler<WorkNavigationCompletedEventArgs> WorkFrameNavigationCompleted;

        /// <summary>
        /// The work frame navigation starting event
        /// Occurs when the a link in an iframe is clicked, or navigation is initiated by a script in an iframe.
        /// Similar events, but ones that do not fire for iframes, are WorkNavigationCompleted(EventHandler_WorkWebView2NavigationCompleted)
        /// and WorkHistoryChanged(EventHandler_WorkWebView2HistoryChanged).
        /// </summary>
        public event EventHandler<WorkNavigationStartingEventArgs> WorkFrameNavigationStarting;

        /// <summary>
        /// The work called when the WebView will create a new window.
        /// </summary>
        public event EventHandler<WorkNewWindowRequestedEventArgs> WorkNewWindowRequested;

        /// <summary>
        /// The work called when the CoreWebView2Controller.ZoomFactor property changes.
        /// </summary>
        public event EventHandler<double> WorkZoomFactorChanged;

        /// <summary>
        /// The work called when the page console reports an error.
        /// Parameter contains the console event data as json
        /// </summary>
        public event EventHandler<string> WorkConsoleErrorReceived;
        #endregion EVENTS


        #region Constructor, Destructor and Finalizer
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkWebView2"/> class.
        /// </summary>
        public WorkWebView2() 
            : base()
        {
            this.InitializeComponent();
        }
        #endregion Constructor, Destructor and Finalizer

        #region PROPERTY - Delegate

        /// <summary>
        /// Gets or sets delegate to create a browser instance.
        /// </summary>
        public static Func<string, IWorkWebView2> CreateInstance { get; set; } = (callerId) =>
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            WorkWebView2 workBrowser = ManufactureBrowser(callerId);
            timer.Stop();
            Log.Debug($"created new WebView2 instance in {timer.ElapsedMilliseconds} ms, total count: {InstanceCount}");
            // Each call builds a fresh control with its own user data folder; the result is null
            // when no folder path can be made, so callers must handle a null browser.
            return (IWorkWebView2)workBrowser;
        };



        /// <summary>
        /// Gets or sets delegate to reset browser data folder
        /// </summary>
        public static Action<string> ResetBrowserDataFolder { get; set; } = (callerId) =>
        {
            try
            {
                string browserDataFolderPath = GetBrowserDataFolderPath(callerId);
                if (string.IsNullOrEmpty(browserDataFolderPath))
                {
                    // A null path means a test host or no installed WebView2 runtime, so there is
                    // nothing to delete.
                    return;
                }

                Log.Debug($"clean browser data folder - {browserDataFolderPath}");
                string error = string.Empty;
                DateTime start = DateTime.Now;
                // Retries the recursive delete every 500 ms for at most about 3 seconds, because
                // the browser processes can still hold files in the folder for a short while after
                // the control is disposed. The error text is cleared on a successful delete, so
                // only a failure on the last attempt is logged.
                while (Directory.Exists(browserDataFolderPath) && (DateTime.Now - start).TotalMilliseconds < 3000)
                {
                    try
                    {
                        // The sleep comes before the first delete, so even a folder that can be
                        // deleted at once costs at least 500 ms.
                        Thread.Sleep(500);
                        Directory.Delete(browserDataFolderPath, recursive: true);
                        error = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        error = ex.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(error))
                {
                    Log.Error($"failed to clean browser data folder - {error}");
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, nameof(ResetBrowserDataFolder));
            }
        };

        #endregion PROPERTY - Delegate

        #region Private Methods

        /// <summary>
        /// Creates an instance of <see cref="WorkWebView2"/> together with its user data folder
        /// </summary>
        /// <returns></returns>
        private static WorkWebView2 ManufactureBrowser(string callerId)
        {
            WorkWebView2 webview2 = null;
            Log.Info($"_lock object: {(_lock == null ? "null" : "not null")}");
            // The lock covers building the folder path and creating the control. The same lock
            // also guards the action queue of every instance, because it is static.
            lock (_lock)
            {
                string userDataFolder = GetBrowserDataFolderPath(callerId);
                if (string.IsNullOrEmpty(userDataFolder))
                {
                    // Returns null without creating a control. The shared instance count therefore
                    // goes up only when a control is really built.
                    return null;
                }

                webview2 = new WorkWebView2()
                {
                    CallerId = callerId,
                    UserDataFolder = userDataFolder
                };

                Log.Debug($"<{webview2.CallerId}> UserDataFolder: {webview2.UserDataFolder}");
            }

            return webview2;
        }

        /// <summary>
        /// Gets the browser data folder path.
        /// </summary>
        /// <param name="callerId">The caller identifier.</param>
        /// <returns></returns>
        private static string GetBrowserDataFolderPath(string callerId)
        {
            // The folder name is built from the process name and the caller id, so two processes,
            // or two callers in one process, never share a profile folder.
            string processName = IWorkProcess.GetCurrentProcess().ProcessName.ToLowerInvariant();

            // exclude for testing case 
            if (processName.StartsWith("testhost") || processName.StartsWith("vstest"))
            {
                // Under a test host there is no profile folder, so no browser gets created.
                return null;
            }

            // The folder is also keyed by the installed runtime version. A runtime update then
            // starts a fresh profile instead of reusing one written by the older runtime.
            string availableBrowserVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
            if (string.IsNullOrWhiteSpace(availableBrowserVersion))
            {
                // An empty version string means no WebView2 runtime is installed, so null is
                // returned and no browser is built.
                return null;
            }

            // avoiding use Tools.GetTempDir to leverage DMS tmp folder configuration
            return Path.Combine(Path.GetTempPath(), "weldaVo", "WebView2", availableBrowserVersion
                , $"iw{processName}.{callerId}");
        }
        #endregion Private Methods


        /// <summary>
        /// Converts to control.
        /// </summary>
        /// <returns></returns>
        public Control AsControl()
        {
            return this;
        }

        /// <summary>
        /// Initializes the browser.
        /// </summary>
        /// <returns></returns>
        async Task InitializeAsync()
        {
            try
            {
                Log.Debug($"<{CallerId}> CoreWebView2Environment.CreateAsync");
                var options = new CoreWebView2EnvironmentOptions(null, null, null);
                // The extra argument turns off GPU use in the browser processes.
                options.AdditionalBrowserArguments = "--disable-gpu";
                options.Language = Locale.GetUserDefaultUILanguageName();
                // The environment is tied to this instance's own user data folder, so cookies and
                // cache stay apart from other callers.
                var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: UserDataFolder, options: options);
                Log.Debug($"<{CallerId}> EnsureCoreWebView2Async");
                await EnsureCoreWebView2Async(environment);
                // The flag is set before the events are hooked and the queue is drained. Hook
                // needs it to be true to take its hooking branch, and queued actions that call
                // public methods then run at once instead of being queued again.
                BrowserReady = true;
                // The init-completed handler only logs, so it is detached once the engine is
                // ready.
                CoreWebView2InitializationCompleted -= WebView2_CoreWebView2InitializationCompleted;
                Hook();
                // Queued actions run in the order they were queued, after the events are hooked,
                // so the navigation events fire for queued navigations too.
                DequeueActions();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}>");
            }
        }

        /// <summary>
        /// Runs the action at once when the engine is ready; otherwise it is kept until
        /// DequeueActions runs. BrowserReady is checked outside the lock, so an action can run
        /// directly while the queue is still being drained.
        /// </summary>
        private void EnqueueAction(Action f)
        {
            if (BrowserReady)
            {
                f();
            }
            else
            {
                lock (_lock)
                {
                    if (QueuedActions == null)
                    {
                        QueuedActions = new Queue<Action>();
                    }
                    QueuedActions.Enqueue(f);
                    Log.Debug($"<{CallerId}> action enqueued");
                }
            }
        }

        private void DequeueActions()
        {
            lock (_lock)
            {
                // Each action runs inside the shared static lock. A failing action is logged and
                // the rest still run.
                while (QueuedActions != null && QueuedActions.Any())
                {
                    try
                    {
                        QueuedActions.Dequeue()();
                        Log.Debug($"<{CallerId}> action dequeued");
                    }
                    catch (Exception ex)
                    {
                        Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> DequeueActions");
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // WorkWebView2
            //
            this.Name = $"WorkWebView2.{InstanceCount}";
            this.CreationProperties = null;
            this.Dock = DockStyle.Fill;
            this.Location = new Point(0, 0);
            this.TabIndex = 0;
            this.ZoomFactor = 1;
            AddInstance();
        }

        /// <summary>
        /// Raises the <see cref="E:Visible" /> event.
        /// </summary>
        /// <param name="e"><see cref="EventArgs" /> that contains the event data.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            try
            {
                // Once DisposeBrowser has begun, base visibility handling is skipped, so the
                // disposed engine is not touched while the control is torn down.
                Log.Debug($"<{CallerId}> Visible: {Visible}, SelfDisposing: {SelfDisposing}");
                if (!SelfDisposing)
                {
                    base.OnVisibleChanged(e);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }

        /// <summary>
        /// Raises the <see cref="E:GotFocus" /> event.
        /// </summary>
        /// <param name="e"><see cref="EventArgs" /> that contains the event data.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            try
            {
                // Like OnVisibleChanged, base focus handling is skipped once self-disposal has
                // started.
                Log.Debug($"<{CallerId}> Focused: {Focused}, SelfDisposing: {SelfDisposing}");
                if (!SelfDisposing)
                {
                    base.OnGotFocus(e);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }
        #region Implementation of IWorkWebView2
        /// <summary>
        /// Gets the uniform resource locator (URI) of the current webView2.
        /// </summary>
        /// <value>
        /// The uniform resource locator (URI) of the current webView2.
        /// </value>
        Uri IWorkWebView2.Source => this.Source;

        /// <summary>
        /// Hooks this instance.
        /// </summary>
        public void Hook()
        {
            Log.Debug($"<{CallerId}> BrowserReady: {BrowserReady}");
            // The first call starts initialization. When the engine becomes ready, InitializeAsync
            // calls Hook again, and that second call does the hooking.
            if (BrowserReady)
            {
                // hook web view events
                this.NavigationStarting += WebView2_NavigationStarting;
                this.NavigationCompleted += WebView2_NavigationCompleted;
                this.ZoomFactorChanged += WorkWebView2_ZoomFactorChanged;
                // Default context menus and script dialogs are turned off in the page, while dev
                // tools stay on.
                this.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                this.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                this.CoreWebView2.Settings.AreDevToolsEnabled = true;
                this.CoreWebView2.Settings.IsStatusBarEnabled = false;
                this.CoreWebView2.ContentLoading += CoreWebView2_ContentLoading;
                this.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
                this.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                this.CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
                this.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                this.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
                this.CoreWebView2.FrameNavigationStarting += CoreWebView2_FrameNavigationStarting;
                this.CoreWebView2.FrameNavigationCompleted += CoreWebView2_FrameNavigationCompleted;
                this.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                // The controller is read from a private field of the base WebView2 class by
                // reflection. If that field is renamed, the result is null and accelerator key
                // events are silently not relayed.
                BrowserViewController = this.GetInstanceField<WebView2>(this, "_coreWebView2Controller") as CoreWebView2Controller;
                if (BrowserViewController != null)
                {
                    BrowserViewController.AcceleratorKeyPressed += BrowserViewController_AcceleratorKeyPressed;
                }

                // The Log domain receiver exists only when debug logging is on. The Runtime
                // console receiver below is always made, because console errors are raised to
                // callers.
                if (Log.IsDebugEnabled)
                {
                    this.LogReceiver = this.CoreWebView2.GetDevToolsProtocolEventReceiver("Log.entryAdded");
                    if (this.LogReceiver != null)
                    {
                        this.LogReceiver.DevToolsProtocolEventReceived += LogReceiver_DevToolsProtocolEventReceived;
                    }
                }
                
                // Console events arrive only after "Runtime.enable" is sent, and that happens in
                // AddHostObjectToScriptAsync.
                this.ConsoleReceiver = this.CoreWebView2.GetDevToolsProtocolEventReceiver("Runtime.consoleAPICalled");
                if (this.ConsoleReceiver != null)
                {
                    this.ConsoleReceiver.DevToolsProtocolEventReceived += ConsoleReceiver_DevToolsProtocolEventReceived;
                } 

                // Raised only once the engine is ready and hooked, so handlers can run scripts or
                // add host objects at once.
                WorkScriptingReady?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // hook ready checker if browser is NOT ready
                // ready checker will be hook to wait browser get ready to call Hook again
                this.CoreWebView2InitializationCompleted += WebView2_CoreWebView2InitializationCompleted;
                Log.Debug($"<{CallerId}> InitializeAsync");
                // no await
                this.InitializeAsync();
            }
        }

        /// <summary>
        /// Passes the new zoom factor to listeners as a double.
        /// </summary>
        private void WorkWebView2_ZoomFactorChanged(object sender, EventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> {ZoomFactor}");
                WorkZoomFactorChanged?.Invoke(this, ZoomFactor);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> WorkWebView2_ZoomFactorChanged");
            }
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> Uri: {e?.Uri}, IsUserInitiated: {e?.IsUserInitiated}, Handled: {e?.Handled}");
                WorkNewWindowRequested?.Invoke(this, new WorkNewWindowRequestedEventArgs
                {
                    TargetObject = e
                });

                // Handled is read after listeners have run, so a listener that set it stops the
                // new window, and the rejection is logged.
                if (e != null && e.Handled)
                {
                    Log.Info($"<{CallerId}> rejected NewWindow request, Uri: {e.Uri}");
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> CoreWebView2_NewWindowRequested");
            }
        }

        private void CoreWebView2_FrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> NavigationId: {e?.NavigationId}, IsSuccess: {e?.IsSuccess}, WebErrorStatus: {e?.WebErrorStatus}");
                WorkFrameNavigationCompleted?.Invoke(this, new WorkNavigationCompletedEventArgs
                {
                    TargetObject = e
                });
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> CoreWebView2_FrameNavigationCompleted");
            }
        }

        private void CoreWebView2_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // NavigationId is read without a null check, unlike the other fields.
                Log.Debug($"<{CallerId}> NavigationId: {e.NavigationId}, Uri: {DumpUri(e?.Uri)}, IsRedirected: {e?.IsRedirected}, IsUserInitiated: {e?.IsUserInitiated}, RequestHeaders: {Dump(e?.RequestHeaders)}");
                WorkFrameNavigationStarting?.Invoke(this, new WorkNavigationStartingEventArgs
                {
                    TargetObject = e
                });
                // Listeners can cancel the frame navigation through the wrapped args; Cancel is
                // read after they return.
                if (e.Cancel)
                {
                    Log.Debug($"<{CallerId}> frame navigation cancelled");
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> CoreWebView2_FrameNavigationStarting");
            }
        }

        private void LogReceiver_DevToolsProtocolEventReceived(object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> {e.ParameterObjectAsJson}");
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> LogReceiver_DevToolsProtocolEventReceived");
            }
        }

        private void ConsoleReceiver_DevToolsProtocolEventReceived(object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
        {
            try
            {
                // Empty payloads and payloads with no values are dropped without notice.
                if (string.IsNullOrEmpty(e?.ParameterObjectAsJson))
                {
                    return;
                }

                JObject parameters = JObject.Parse(e.ParameterObjectAsJson);
                if (parameters == null || !parameters.HasValues)
                {
                    return;
                }

                // The console type is compared in lower case. Only "error" is raised to callers,
                // with the raw JSON; other types only go to the log at a matching level.
                string type = parameters["type"]?.ToString()?.ToLowerInvariant();
                if (!string.IsNullOrEmpty(type))
                {
                    switch (type)
                    {
                        case "error":
                            WorkConsoleErrorReceived?.Invoke(this, e.ParameterObjectAsJson);
                            break;
                        case "warning":
                            Log.Warn($"<{CallerId}> {e.ParameterObjectAsJson}");
                            break;
                        case "info":
                            Log.Info($"<{CallerId}> {e.ParameterObjectAsJson}");
                            break;
                        default:
                            Log.Debug($"<{CallerId}> {e.ParameterObjectAsJson}");
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> ConsoleReceiver_DevToolsProtocolEventReceived");
            }
        }

        /// <summary>
        /// Reads a field declared on T, public or not, by reflection. It returns null when the
        /// field does not exist or the read fails, after logging.
        /// </summary>
        private object GetInstanceField<T>(T instance, string fieldName)
        {
            object fieldValue = null;
            try
            {
                const BindingFlags bindFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                FieldInfo fieldInfo = typeof(T).GetField(fieldName, bindFlags);
                fieldValue = fieldInfo?.GetValue(instance);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> GetInstanceField");
            }
            return fieldValue;
        }

        /// <summary>
        /// Unhooks this instance.
        /// </summary>
        public void Unhook()
        {
            Log.Debug($"<{CallerId}> BrowserReady: {BrowserReady}");
            // Does nothing before the engine is ready, since no events were hooked then.
            if (BrowserReady)
            {
                // unhook web view events
                this.NavigationStarting -= WebView2_NavigationStarting;
                this.NavigationCompleted -= WebView2_NavigationCompleted;
                this.ZoomFactorChanged -= WorkWebView2_ZoomFactorChanged;
                this.CoreWebView2.ContentLoading -= CoreWebView2_ContentLoading;
                this.CoreWebView2.DocumentTitleChanged -= CoreWebView2_DocumentTitleChanged;
                this.CoreWebView2.DOMContentLoaded -= CoreWebView2_DOMContentLoaded;
                this.CoreWebView2.PermissionRequested -= CoreWebView2_PermissionRequested;
                this.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                this.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceived;
                this.CoreWebView2.FrameNavigationStarting -= CoreWebView2_FrameNavigationStarting;
                this.CoreWebView2.FrameNavigationCompleted -= CoreWebView2_FrameNavigationCompleted;
                if (BrowserViewController != null)
                {
                    BrowserViewController.AcceleratorKeyPressed -= BrowserViewController_AcceleratorKeyPressed;
                    BrowserViewController = null;
                }

                if (this.LogReceiver != null)
                {
                    this.LogReceiver.DevToolsProtocolEventReceived -= LogReceiver_DevToolsProtocolEventReceived;
                    this.LogReceiver = null;
                }

                if (this.ConsoleReceiver != null)
                {
                    this.ConsoleReceiver.DevToolsProtocolEventReceived -= ConsoleReceiver_DevToolsProtocolEventReceived;
                    this.ConsoleReceiver = null;
                }


                // Also removes the page alias script and the host object, so a later page load
                // does not expose the old object.
                UnhookHostedScriptingObject();
            }
        }

        /// <summary>
        /// Unhooks the previous scripting object
        /// </summary>
        private void UnhookHostedScriptingObject()
        {
            // Only one host object is tracked at a time. The fields are cleared in the finally
            // block, so a failed removal is not tried again.
            if (!string.IsNullOrEmpty(HostedScriptingObject?.Item1))
            {
                try
                {
                    Log.Debug($"<{CallerId}> Remove scripting object, scripting id: {HostedScriptingObject.Item1}, object name: {HostedScriptingObject.Item2}");
                    // Item1 is the id of the document-created script and Item2 is the name of the
                    // host object.
                    this.CoreWebView2.RemoveScriptToExecuteOnDocumentCreated(HostedScriptingObject.Item1);
                    this.CoreWebView2.RemoveHostObjectFromScript(HostedScriptingObject.Item2);
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> UnhookHostedScriptingObject");
                }
                finally
                {
                    HostedScriptingObject = null;
                }
            }
        }

        private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            try
            {
                // e.Response is read without a null check before StatusCode.
                Log.Debug($"<{CallerId}> Method: {e?.Request?.Method}, StatusCode: {e?.Response.StatusCode}, Uri: {e?.Request?.Uri}, Request Headers: {Dump(e?.Request?.Headers)}, Response Headers: {Dump(e?.Response?.Headers)}, ReasonPhrase: {e?.Response?.ReasonPhrase}");
                WorkWebResourceResponseReceived?.Invoke(this, new WorkWebResourceResponseReceivedEventArgs
                {
                    TargetObject = e
                });
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }

        }
        private string Dump(CoreWebView2HttpRequestHeaders headers)
        {
            if (!Log.IsDebugEnabled || headers == null || !headers.Any())
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            bool justStarted = true;
            foreach (var headerPair in headers)
            {
                if (justStarted)
                {
                    justStarted = false;
                }
                else
                {
                    builder.Append(", ");
                }
                builder.AppendFormat("{0}={1}", headerPair.Key, headerPair.Value);
            }
            builder.Append("]");

            return builder.ToString();
        }

        /// <summary>
        /// Same format as the request header dump.
        /// </summary>
        private string Dump(CoreWebView2HttpResponseHeaders headers)
        {
            if (!Log.IsDebugEnabled || headers == null || !headers.Any())
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            bool justStarted = true;
            foreach (var headerPair in headers)
            {
                if (justStarted)
                {
                    justStarted = false;
                }
                else
                {
                    builder.Append(", ");
                }
                builder.AppendFormat("{0}={1}", headerPair.Key, headerPair.Value);
            }
            builder.Append("]");

            return builder.ToString();
        }

        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            try
            {
                Log.Warn($"<{CallerId}> ProcessFailedKind: {e?.ProcessFailedKind}");
                WorkProcessFailed?.Invoke(this, new WorkProcessFailedEventArgs
                {
                    TargetObject = e
                });

            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }

        }

        private void CoreWebView2_PermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            try
            {
                // Permission requests are only logged; the request is left in its default state.
                Log.Warn($"<{CallerId}> Uri: {DumpUri(e?.Uri)}, IsUserInitiated: {e?.IsUserInitiated}, PermissionKind: {e?.PermissionKind}, State: {e?.State}");
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }

        }

        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {
            try
            {
                Log.Debug($"<{CallerId}> DocumentTitle: {CoreWebView2?.DocumentTitle}");
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }

        }

        private void CoreWebView2_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> NavigationId: {e?.NavigationId}, IsErrorPage: {e?.IsErrorPage}");
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }

        }

        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> NavigationId: {e?.NavigationId}");
                WorkDOMContentLoaded?.Invoke(this, new WorkDomContentLoadedEventArgs
                {
                    TargetObject = e
                });

            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }

        private void WebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> NavigationId, {e?.NavigationId}, IsSuccess: {e?.IsSuccess}, WebErrorStatus: {e?.WebErrorStatus}");
                WorkNavigationCompleted?.Invoke(this, new WorkNavigationCompletedEventArgs
                {
                    TargetObject = e
                });

            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }

        private void WebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> IsSuccess: {e?.IsSuccess}, InitializationException: {e?.InitializationException?.Message}");
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }
         
        private void WebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> NavigationId: {e?.NavigationId}, Uri: {DumpUri(e?.Uri)}, IsUserInitiated: {e?.IsUserInitiated}, IsRedirected: {e?.IsRedirected}, RequestHeaders: {Dump(e?.RequestHeaders)}");
                WorkNavigationStarting?.Invoke(this, new WorkNavigationStartingEventArgs
                {
                    TargetObject = e
                });

                // Listeners can cancel the navigation by setting Cancel on the wrapped args; it is
                // checked after they return.
                if (e != null && e.Cancel) // if user already marked as cancelled
                {
                    Log.Debug($"<{CallerId}> navigation cancelled");
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }

        private void BrowserViewController_AcceleratorKeyPressed(object sender, CoreWebView2AcceleratorKeyPressedEventArgs e)
        {
            try
            {
                Log.Debug($"<{CallerId}> VirtualKey: {e?.VirtualKey}, {e?.KeyEventKind}, KeyEventKind: {e?.KeyEventKind}");
                WorkAcceleratorKeyPressed?.Invoke(this, new WorkAcceleratorKeyPressedEventArgs
                {
                    TargetObject = e
                });

                // A listener marks a key as consumed by setting Handled, which is checked after
                // they return.
                if (e != null && e.Handled)
                {
                    Log.Debug($"<{CallerId}> keyboard event handled");
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}>");
            }
        }

        /// <summary>
        /// Well-formed URIs are logged as they are. Anything else, such as a long data: URI that
        /// holds a whole page, is cut to its first 8 characters plus "..." so the log does not hold
        /// the page content.
        /// </summary>
        private string DumpUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            if (Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute))
            {
                return uri;
            }

            // it must has been used to load page and break "data:text/html;base64,...." string  
            if (uri.Length <= 8)
            {
                return uri;
            }

            return uri.Substring(0, 8) + "...";
        }
        /// <summary>
        /// Navigates the specified target.
        /// </summary>
        /// <param name="url">The target.</param>
        public void Navigate(string url)
        {
            Log.Debug($"<{CallerId}> url: {url}, BrowserReady: {BrowserReady}");
            if (!BrowserReady)
            {
                // Queued until the engine is ready. The queued call comes back here and passes the
                // ready and thread checks again.
                EnqueueAction(() => Navigate(url));
                return;
            }

            // The engine must be called on the UI thread, so the call is sent back through Invoke
            // and waits until it has run.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.Navigate(url);
                }));
                return;
            }

            this.CoreWebView2.Navigate(url);
        }

        /// <summary>
        /// Navigates the specified target.
        /// </summary>
        /// <param name="url">The target.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="extraHeaders">The extra headers or RequestHeaders.Allopen.</param>
        public void Navigate(string url, string postData, string extraHeaders)
        {
            Log.Debug($"<{CallerId}> url: {url}, postData: {postData}, extraHeaders: {extraHeaders}, BrowserReady: {BrowserReady}");
            if (!BrowserReady)
            {
                EnqueueAction(() => Navigate(url, postData, extraHeaders));
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.Navigate(url, postData, extraHeaders);
                }));
                return;
            }

            // POST bodies are refused. A non-empty postData throws on the UI thread, and from a
            // queued action that exception is only logged.
            if (!string.IsNullOrEmpty(postData))
            {
                throw new NotImplementedException("postDAta is not supported");
            }

            // extraHeaders is passed as raw header text on a GET request.
            var request = this.CoreWebView2.Environment.CreateWebResourceRequest(url, "GET", null, extraHeaders);
            this.CoreWebView2.NavigateWithWebResourceRequest(request);
        }

        /// <summary>
        /// Disposes the browser.
        /// </summary>
        public void DisposeBrowser()
        {
            Log.Debug($"<{CallerId}> BrowserReady: {BrowserReady}");
            // Before the engine is ready this does nothing, and the instance count is not lowered.
            if (BrowserReady)
            {
                // Set before Dispose, so the visibility and focus overrides skip base handling
                // while the control is torn down.
                SelfDisposing = true;
                try
                {
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> DisposeBrowser");
                }
                finally
                {
                    // The count is lowered even when Dispose throws.
                    RemoveInstance();
                }
            }
        }

        /// <summary>
        /// Sets the cookie.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="domain">The domain.</param>
        public bool SetCookie(string name, string value, string domain)
        {
            Log.Debug($"<{CallerId}> name: {name}, value(length): {value?.Length}, domain: {domain}, BrowserReady: {BrowserReady}");
            // Name, value and domain must all be non-empty; the checks run before queuing, so a
            // bad argument fails at once.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(value)) { throw new ArgumentNullException(nameof(value)); }
            if (string.IsNullOrEmpty(domain)) { throw new ArgumentNullException(nameof(domain)); }
            bool success = false;

            if (!BrowserReady)
            {
                EnqueueAction(() => SetCookie(name, value, domain));
                // Returns true when the cookie is only queued, and also after a marshalled call,
                // whatever that call's own result was. The result is only a real outcome when the
                // call ran directly on the UI thread.
                success = true; // queued;
            }
            else
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        SetCookie(name, value, domain);
                    }));
                }
                else
                {
                    // The path is empty, so the cookie is created without a specific path.
                    CoreWebView2Cookie cookie = this.CoreWebView2.CookieManager.CreateCookie(name, value, domain, string.Empty);
                    if (cookie != null)
                    {
                        this.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
                        success = true;
                    }
                    else
                    {
                        Log.Error($"<{CallerId}> failed to create cookie - name: {name}, value length: {value.Length}, domain: {domain}");
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Loads the HTML.
        /// </summary>
        /// <param name="htmlContent">Content of the HTML.</param>
        public void LoadHtml(string htmlContent)
        {
            Log.Debug($"<{CallerId}> htmlContent(length): {htmlContent?.Length}, BrowserReady: {BrowserReady}"); 
            // Empty HTML throws before anything is queued.
            if (string.IsNullOrEmpty(htmlContent)) { throw new ArgumentNullException(nameof(htmlContent)); }

            if (!BrowserReady)
            {
                EnqueueAction(() => LoadHtml(htmlContent));
                return;
            }
            
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.LoadHtml(htmlContent);
                }));
                return;
            }

            Log.Debug($"<{CallerId}> LoadHtml, content length: {htmlContent.Length}");
            // Loads the HTML through the base control's NavigateToString.
            this.NavigateToString(htmlContent);
        }

        /// <summary>
        /// Executes the java script.
        /// </summary>
        /// <param name="script">The script.</param>
        public void ExecuteJavaScript(string script)
        {
            Log.Debug($"<{CallerId}> BrowserReady: {BrowserReady}, script: {script}");
            if (string.IsNullOrEmpty(script))
            {
                throw new ArgumentNullException(nameof(script));
            }

            if (!BrowserReady)
            {
                EnqueueAction(() => ExecuteJavaScript(script));
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.ExecuteJavaScript(script);
                }));
                return;
            }

            try
            {
                // The script task is not awaited, so errors from the script do not reach this
                // catch. Only errors thrown while starting it are logged here.
                this.ExecuteJavaScriptAsync(script);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, $"<{CallerId}> ExecuteJavaScript");
            }
        }

        /// <summary>
        /// Executes the java script.
        /// </summary>
        /// <param name="script">The script.</param>
        private async Task<string> ExecuteJavaScriptAsync(string script)
        {
            return await this.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Gets the document HTML as an asynchronous operation.
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetDocumentHtmlAsync()
        {
            Log.TraceEnter();
            string ret = string.Empty;
            // Not queued: before the engine is ready this logs an error and returns an empty
            // string.
            if (BrowserReady)
            {
                try
                {
                    string AFTER = await this.ExecuteJavaScriptAsync("document.documentElement.outerHTML");

                    if (!string.IsNullOrEmpty(AFTER))
                    {
                        // ExecuteScriptAsync returns the result as a JSON string literal. Escapes
                        // are undone first, and then the surrounding quotes are cut off. Example:
                        // "\"<html>\"" becomes <html>.
                        AFTER = Regex.Unescape(AFTER);
                        // trim heading & tainling double quote
                        AFTER = AFTER.Remove(0, 1);
                        AFTER = AFTER.Remove(AFTER.Length - 1, 1);
                        ret = AFTER;
                    }
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> GetDocumentHtmlAsync");
                }
            }
            else
            {
                Log.Error($"<{CallerId}> GetDocumentHtmlAsync failed - BrowserReady is false");
            }

            Log.TraceExit($"DocumentHTML(length): {ret?.Length}");
            return ret;
        }
        /// <summary>
        /// Adds the object to script.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="scriptingObject">The object.</param>
        public void AddHostObjectToScript(string name, object scriptingObject)
        {
            Log.Debug($"<{CallerId}> name: {name}, scriptingObject: {(scriptingObject == null ? "null" : "not null")},  BrowserReady: {BrowserReady}");
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (scriptingObject == null) { throw new ArgumentNullException(nameof(scriptingObject)); }

            // Not queued: before the engine is ready the object is not added, and only an error is
            // logged.
            if (BrowserReady)
            {
                // it is async but no dispatch implemented so that we can call it without thread shifting
                var ignored = AddHostObjectToScriptAsync(name, scriptingObject);
            }
            else
            {
                Log.Error($"<{CallerId}> AddHostObjectToScript failed - BrowserReady is false");
            }
        }

        /// <summary>
        /// Adds the object to script.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="scriptingObject">The scripting object.</param>
        /// <returns></returns>
        private async Task AddHostObjectToScriptAsync(string name, object scriptingObject)
        {
            try
            {
                // step 1: add host object
                UnhookHostedScriptingObject();
                Log.Debug($"<{CallerId}> CoreWebView2.AddHostObjectToScript - name: {name}");
                CoreWebView2.AddHostObjectToScript(name, scriptingObject);

                // step 2: add script to set alias else scripting object is not accessible in document
                const string SCRIPT_TEMPLATE = "window['{0}'] = chrome.webview.hostObjects.sync.{0}; ";
                string script = string.Format(SCRIPT_TEMPLATE, name);
                // The script id is kept so that UnhookHostedScriptingObject can remove the alias
                // later.
                string scriptingId = await CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
                if (!string.IsNullOrEmpty(scriptingId))
                {
                    Log.Debug($"cache hosted scripting object, name: {name}, scriptingId: {scriptingId}");
                    HostedScriptingObject = new Tuple<string, string>(scriptingId, name);
                }
                else
                {
                    Log.Error($"<{CallerId}> AddScriptToExecuteOnDocumentCreatedAsync failed");
                }

                // enable console output receiving
                if (this.LogReceiver != null)
                {
                    CallDevToolsProtocolMethodAsync("Log.enable", "{}");
                }
                
                if (this.ConsoleReceiver != null)
                {
                    CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> AddHostObjectToScriptAsync");
            }
        }

        /// <summary>
        /// Stops the navigation.
        /// </summary>
        public void StopNavigation()
        {
            Log.Debug($"<{CallerId}> BrowserReady: {BrowserReady}");
            if (BrowserReady)
            {
                this.Stop();
            }
        }

        /// <summary>
        /// Resets the browser cache.
        /// </summary>
        public void ResetBrowserCache()
        {
            Log.Debug($"<{CallerId}> BrowserReady: {BrowserReady}");
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.ResetBrowserCache();
                }));
                return;
            }

            // Needs an absolute source URI, because the origin is built from its scheme, host and
            // port.
            if (BrowserReady && this.Source.IsAbsoluteUri)
            {
                try
                {
                    string originUrl = this.Source.Scheme + "://" + this.Source.Host + (this.Source.IsDefaultPort ? "" : $":{this.Source.Port}");
                    string storageTypes = "all";
                    const string METHOD_CLEAR_DATA = "Storage.clearDataForOrigin";
                    string parametersAsJson = $"{{\"origin\": \"{originUrl}\", \"storageTypes\": \"{storageTypes}\"}}";
                    // Both calls are started without being awaited, so failures inside them do not
                    // reach the catch below.
                    CallDevToolsProtocolMethodAsync(METHOD_CLEAR_DATA, parametersAsJson);
                    ExecuteJavaScriptAsync("window.sessionStorage.clear(); ");
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Exception, ex, $"<{CallerId}> ResetBrowserCache");
                }
            }
        }

        /// <summary>
        /// Calls the devTools protocol method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parametersAsJson">The parameters as json.</param>
        /// <returns></returns>
        private async Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            Log.Debug($"<{CallerId}> methodName: {methodName}, params: {parametersAsJson}");
            string result = await this.CoreWebView2.CallDevToolsProtocolMethodAsync(methodName, parametersAsJson);
            Log.Debug($"<{CallerId}> result: {result}, methodName: {methodName}, params: {parametersAsJson}");
            return result;
        }


        /// <summary>
        /// Sets the zoom factor.
        /// </summary>
        /// <param name="val">The value.</param>
        public void SetZoomFactor(double val)
        {
            Log.Debug($"zoom factor: {val}");
            // Zoom values are compared to four decimal places, so tiny differences do not set the
            // zoom again. Zero or negative values are ignored. Example: 1.00001 against 1.0 is
            // treated as unchanged.
            if (val > 0 && ((long)(val * 10000)) != ((long)(this.ZoomFactor * 10000)))
            {
                this.ZoomFactor = val;
            }
        }

        /// <summary>
        /// force to hide browser control when parent object is closed
        /// </summary>
        public void OnParentClosed()
        {
            try
            {
                Log.Debug("force to hide browser control after parent is closed");
                this.Visible = false;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Exception, ex, nameof(ResetBrowserDataFolder));
            }
        }
        #endregion Implementation of IWorkWebView2
    }
}
