using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using weldaVo.Utilities;

using DotNetBrowser;
using DotNetBrowser.Events;

using iwForms.Events.WDotNetBrowser;

namespace iwForms
{
    public class WDotNetBrowser : DotNetBrowser.WinForms.WinFormsBrowserView, IWDotNetBrowser
    {
        private const string APP_FOLDER_NAME_PREFIX = "iw";

        public static int InstanceCount { get; protected set; } = 0;

        // K2150195: Reuse browser context
        private static DotNetBrowser.BrowserContext _context = null;
        private static object _lock = new object();

        private static bool _initPreferences = false;

        private static object _lockPreferences = new object();

        public static Func<string, bool, bool, string, bool, DotNetBrowser.BrowserContext, IWDotNetBrowser> CreateInstance =
            (name, bSetNetworkDelegate, bRegisterCustomProtocols, sDataDirectory, bUseCommonBrowserContext, oContext) =>
            {
                // K2150195: capture initialization related performance
                Stopwatch swDurationWDotNetBrowser = new Stopwatch();
                swDurationWDotNetBrowser.Start();

                WDotNetBrowser oWDotNetBrowser =
                ManufactureBrowser(
                    bSetNetworkDelegate, bRegisterCustomProtocols, sDataDirectory, bUseCommonBrowserContext, oContext);
                oWDotNetBrowser.Name = name;
                oWDotNetBrowser.Dock = DockStyle.Fill;

                // K2150195: capture initialization related performance
                swDurationWDotNetBrowser.Stop();
                // The count is incremented only after the browser is created, so a throwing
                // ManufactureBrowser leaves it unchanged.
                InstanceCount++;
                Log.Debug($"created new dot-net-browser instance in {swDurationWDotNetBrowser.ElapsedMilliseconds} ms, total count: {InstanceCount}");

                return oWDotNetBrowser;
            };

        public static Action<string> SetBrowserPreferences { get; set; } =
            (procName) =>
            {
                Log.Debug("set dot-net-browser preferences.");
                // _initPreferences is read and set inside the lock, so concurrent first calls
                // apply the Chromium switches only once. Later calls return without changing the
                // preferences.
                lock (_lockPreferences)
                {
                    if (_initPreferences)
                    {
                        return;
                    }

                    ReadRegCustom oReadRegCustom = new ReadRegCustom();
                    BrowserPreferences.SetChromiumDir(oReadRegCustom.EMMChromiumDirectory);

                    // set browser language to current UI language
                    string uiLanguageSwitch = $"--lang={Locale.GetUserDefaultUILanguageName()}";

                    if (Log.IsDebugEnabled)
                    {
                        LoggerProvider.Instance.LoggingEnabled = true;
                        LoggerProvider.Instance.FileLoggingEnabled = true;
                        LoggerProvider.Instance.ConsoleLoggingEnabled = true;
                        // example: DotNetBrowser.PACT.weldaVo.Work.2023-01-31.log
                        LoggerProvider.Instance.OutputFile = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"weldaVo\Work\Logs",
                            $"DotNetBrowser.{procName}{GetProductVersion()}.weldaVo.Work.{DateTime.Now:yyyy-MM-dd}.log");

                        // The remote debugging port is only opened when debug logging is on, and
                        // it is chosen per host process so several hosts can expose it at the same
                        // time.
                        BrowserPreferences.SetChromiumSwitches("--disable-gpu", "--enable-com-in-drag-drop", $"--remote-debugging-port={GetRemoteDebuggingPort(procName)}", uiLanguageSwitch);
                    }
                    else
                    {
                        BrowserPreferences.SetChromiumSwitches("--disable-gpu", "--enable-com-in-drag-drop", uiLanguageSwitch);
                    }

                    _initPreferences = true;
                }
            };
        // DotNetBrowser initialization code end.
        protected WDotNetBrowser(Browser value)
            : base(value)
        {
            WDotNetBrowserCrashHandler crashHandler = new WDotNetBrowserCrashHandler();
            value.NativeCrashHandler = crashHandler;
            crashHandler.Crashed += BrowserCrashedHandler;
        }
        public event BrowserCrashedEventHandler OnBrowserCrash;

        #region IWDotNetBrowser implementation

        public bool IsBrowserDisposed { get => IsDisposed; }
        public void DisposeBrowser()
        {
            try
            {
                // Each disposal step has its own try, so a failure in Dispose still lets
                // Browser.Dispose run, and the count is decremented either way.
                Dispose();
                Log.Debug("disposed WDotNetBrowser object");
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Warn, Ex, "dispose WDotNetBrowser object");
            }
            try
            {
                Browser.Dispose();
                Log.Debug("disposed DotNetBrowser.WinForms.WinFormsBrowserView object");
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Warn, Ex, "dispose DotNetBrowser.WinForms.WinFormsBrowserView object");
            }

            // InstanceCount goes down on every call, even if both disposals threw, so calling this
            // twice for one instance undercounts.
            InstanceCount--;
            Log.Debug($"active dot-net-browser instance count after dispose: {InstanceCount}");
        }
        public string BrowserURL
        {
            get
            {
                // Property used to be "Url", with auto-navigation to 
                // address in it, as soon as page is ready.  In other
                // words, some kind of a "GoNow".  That upset some of
                // the internal expectations. Simply renamed it now
                // a "BrowserURL" to avoid the automatic navigation.
                return URL;
            }
        }
        public Browser BrowserView { get => Browser; } // Changes the meaning of "Browser"
        public Control AsControl() { return this; }
        public bool IsControlKeyDown
        {
            get => (Control.ModifierKeys).HasFlag(Keys.Control);
        }
        public string ControlName
        {
            // allow WDotNetBrowser to be fetched via Control.Controls("name")
            get => Name;
        }
        public void SetFocus(bool bFocus)
        {
            try
            {
                GetInnerView().Focused = bFocus;
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Warn, Ex, Ex.Message);
            }
        }
        public void ClearNetworkDelegate()
        {
            try
            {
                Browser.Context.NetworkService.NetworkDelegate = null;
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Warn, Ex, Ex.Message);
            }
        }
        #endregion IWDotNetBrowser implementation

        #region Browser Manufacturing

        // Don't call this method directly, use CreateInstance() instead!
        [ExcludeFromCodeCoverage]
        private static WDotNetBrowser ManufactureBrowser(
            bool bSetNetworkDelegate, bool bRegisterProtocolHandlers, string sDataDirectory, bool bUseCommonBrowserContext, BrowserContext oContext)
        {
            Log.TraceEnter();

            WDotNetBrowser oWDotNetBrowser = null;

            Log.Info("_lock object: " + (_lock == null ? "null" : "not null"));
            // Context lookup or creation and browser creation are done together under _lock. This
            // way concurrent callers cannot both build a static context or use one that is not yet
            // assigned.
            lock (_lock)
            {
                BrowserContext context = null;
                Log.Debug("calling GetOrCreateStaticBrowserContext");
                if (oContext == null)
                {
                    // make sure only one browser instance at a time inside lock, 
                    // so that context is created, always, before browser instances try to use it.
                    context = GetOrCreateStaticBrowserContext(sDataDirectory, bUseCommonBrowserContext);
                }
                else
                {
                    context = oContext;
                }
                Browser dotNet_browser = null;
                try
                {
                    if (context != null)
                    {
                        if (bSetNetworkDelegate)
                        {
                            Log.Debug("set network delegate");
                            context.NetworkService.NetworkDelegate = new WDotNetBrowserNetworkDelegate(null);
                        }

                        dotNet_browser = BrowserFactory.Create(context);
                    }
                }
                catch (BrowserException BEx)
                {
                    Log.PublishException(ExceptionType.Error, BEx, "BrowserFactory.Create");
                    // Setting context to null sends control into the dynamic-context branch below.
                    // That branch retries BrowserFactory.Create without a catch, so a second
                    // failure propagates to the caller.
                    context = null; // create dynamic context instead of static
                }

                if (context == null)
                {
                    // try creating dynamic browser context
                    Log.Warn("failed to create browser via static context, try dynamic context instead");
                    context = CreateDynamicBrowserContext();
                    if (context != null)
                    {
                        if (bSetNetworkDelegate)
                        {
                            Log.Debug("set network delegate");
                            context.NetworkService.NetworkDelegate = new WDotNetBrowserNetworkDelegate(null);
                        }

                        dotNet_browser = BrowserFactory.Create(context);
                    }
                    else
                    {
                        Log.Error("Failed to create dynamic browser context");
                    }
                }

                // register custom protocol handlers
                if (context != null && bRegisterProtocolHandlers)
                {
                    Log.Debug("register custom protocol handlers");
                    RegisterCustomProtocols(context);
                }

                // If both attempts yield no context, dotNet_browser is still null and is passed to
                // the constructor as is.
                oWDotNetBrowser = new WDotNetBrowser(dotNet_browser);
            }
            Log.TraceExit();

            return oWDotNetBrowser;
        }
        private static void RegisterCustomProtocols(BrowserContext context)
        {
            try
            {
                // Register iWorks custom protocol handler:
                SafeRegisterCustomProtocol("iwl", context);

                // The built-in "iwl" scheme is registered first. Each scheme is wrapped
                // separately, so one bad entry does not stop the others.
                foreach (var sScheme in Preferences.WorkPane.AllowedCustomProtocols)
                {
                    SafeRegisterCustomProtocol(sScheme, context);
                }
            }
            catch
            {
            }
        }
        private static void SafeRegisterCustomProtocol(string sScheme, BrowserContext context)
        {
            try
            {
                // IsNullOrWhiteSpace already covers null and empty, so blank or whitespace schemes
                // from preferences are skipped instead of registered.
                if (!string.IsNullOrEmpty(sScheme) && !string.IsNullOrWhiteSpace(sScheme))
                {
                    context?.ProtocolService?.Register(sScheme, new WDotNetBrowserProtocolHandler());
                }
            }
            catch
            {
            }
        }
        private void BrowserCrashedHandler(object sender, EventArgs e)
        {
            try
            {
                OnBrowserCrash?.Invoke(sender, e);
            }
            catch
            {
            }
        }
        private static BrowserContext CreateDynamicBrowserContext()
        {
            IfIWorkProcess proc = IWorkProcess.GetCurrentProcess();
            string tempDataFolder =
                Path.Combine(
                    BrowserPreferences.GetDefaultDataDir(),
                    $"{APP_FOLDER_NAME_PREFIX}{proc.ProcessName.ToUpperInvariant()}.{proc.Id}.{DateTime.Now.Ticks}");
            Log.Debug($"dot-net-browser data folder path: {tempDataFolder}");

            return new BrowserContext(new BrowserContextParams(tempDataFolder) { StorageType = StorageType.MEMORY });
        }
        private static BrowserContext GetOrCreateStaticBrowserContext(string sDataDirectory, bool bUseCommonBrowserContext)
        {
            Log.TraceEnter();

            // K2150195: If _context != null and we decide to use it --> reuse the existing _context --> 
            if (_context != null & bUseCommonBrowserContext)
            {
                Log.TraceExit("return existing static dot-net-browser context");
                return _context;
            }

            IfIWorkProcess proc = IWorkProcess.GetCurrentProcess();

            // Runs before the early return for multiple processes, so Chromium directory and
            // switches are set on every path that creates a browser; the lambda itself does the
            // work only once.
            SetBrowserPreferences(proc.ProcessName.ToUpperInvariant());

            // K2150195: If we are already serving multiple processes --> then use dynamic context -->
            // skip creation of static context all together --> for the FIRST instance for the current process
            var processes = IWorkProcess.GetProcessesByName(proc.ProcessName);
            // Returning null here makes ManufactureBrowser fall back to a dynamic context, so a
            // second running instance of the same process never shares the ".0" data folder with
            // the first.
            if (processes.Length > 1)
            {
                Log.TraceExit($"cannot use static context because of multiple instances of {proc.ProcessName} running");
                return null;
            }

            // else we may create a new static context and store it in memory
            string dataDir = string.IsNullOrEmpty(sDataDirectory) ? GetDataFolderPath(proc) : sDataDirectory;

            Log.Debug($"dot-net-browser data folder path: {dataDir}");
            _context = new BrowserContext(new BrowserContextParams(dataDir) { StorageType = StorageType.MEMORY, AcceptLanguage = Locale.GetUserDefaultUILanguageName() });

            Log.Debug($"[{proc.Id}] return new static dot-net-browser context");

            // K2150195 -- to test the perf improvements by disabling the spell checker
            try
            {
                if (_context.SpellCheckerService != null)
                {
                    _context.SpellCheckerService.Enabled = false;
                }
            }
            catch
            {
            }

            Log.TraceExit();

            return _context;
        }
        private static int GetRemoteDebuggingPort(string procName)
        {
            string[] IW_PROCESSES = { "outlook", "iwsingleton", "winword", "excel", "powerpnt", "visio", "winproj", "acrobat", "acrord32" };
            int index = Array.IndexOf(IW_PROCESSES, procName.ToLowerInvariant());

            // Index is -1 for a process name not in the list, giving port 9221; "outlook" maps to
            // 9222, "winword" to 9224. The list order fixes each host's port, so appending keeps
            // existing ports stable but inserting shifts them.
            return 9222 + index;
        }
        // path of folder where temporary data is kept for an execution of this application.
        [ExcludeFromCodeCoverage]
        private static string GetDataFolderPath(IfIWorkProcess proc)
        {
            DirectoryInfo baseDir = new DirectoryInfo(BrowserPreferences.GetDefaultDataDir());

            string namePrefix = $"{APP_FOLDER_NAME_PREFIX}{proc.ProcessName.ToUpperInvariant()}";
            string N0 = $"{namePrefix}.0";
            string curDir = Path.Combine(baseDir.FullName, N0);

            try
            {
                if (!baseDir.Exists) // no dirs for any run
                {
                    return curDir;
                }

                DirectoryInfo[] dirs = baseDir.GetDirectories($"{namePrefix}*");
                // With no matching folders there is nothing to prune, and the shared ".0" path is
                // used.
                if (dirs == null || !dirs.Any()) // already pointing to the current/fist folder
                {
                    return curDir;
                }
                else
                {
                    foreach (var dir in dirs) // prune stale dirs
                    {
                        // The shared ".0" folder is never pruned, because it belongs to whichever
                        // single instance holds the static context.
                        if (string.Compare(dir.Name, N0, StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            try
                            {
                                // Remove never throws here, because GetDirectories matched on
                                // namePrefix*, so every name is at least as long as the prefix.
                                string subProc = dir.Name.Remove(0, namePrefix.Length);
                                string[] parts = subProc.Split('.');
                                // Folder names look like prefix + "<pid>.<ticks>", e.g.
                                // "iwWINWORD.4312.638000000000000000" gives parts "4312" and the
                                // ticks. A folder is deleted when the name does not split into
                                // exactly two parts, the pid does not parse, or no process with
                                // that pid is found.
                                if (parts.Length != 2 || !int.TryParse(parts[0], out var pid) || IWorkProcess.GetProcessById(pid) == null)
                                {
                                    dir.Delete(recursive: true);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return curDir;
        }
        private static string GetProductVersion()
        {
            string productVersion = "";
            try
            {
                System.Reflection.Assembly asm = typeof(Log).Assembly;
                // Location can be empty for assemblies loaded from memory, in which case the
                // version suffix is left empty.
                if (File.Exists(asm.Location))
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);
                    // The leading dot keeps the log file name readable, e.g.
                    // "DotNetBrowser.WINWORD.1.2.3.4.weldaVo.Work…".
                    productVersion = $".{fvi.FileVersion}";
                }
            }
            catch
            {
            }

            return productVersion;
        }

        #endregion Browser Manufacturing

        #region Browser Events

        // Public defs for web-control event handlers
        public event StartLoadingFrameHandler Navigating;
        public event ProvisionalLoadingFrameHandler Navigated;
        public event FinishLoadingFrameHandler DocumentCompleted;
        public event FailLoadingFrameHandler NavigateError;
        public event ScriptContextCreatedHandler ScriptingEnabled;
        public event ScriptContextDestroyedHandler ScriptingDisabled;
        public event ConsoleMessageHandler ConsoleMessageLog;
        public event DragDropHandler BrowserDragEnter;
        public event DragDropHandler BrowserDropEvent;

        // Register eventHandlers, and transfer them to the caller, if there are any
        public void Hook()
        {
            Browser.FinishLoadingFrameEvent += new FinishLoadingFrameHandler(Browser_FinishLoadingFrameEvent);
            Browser.FailLoadingFrameEvent += new FailLoadingFrameHandler(Browser_FailLoadingFrameEvent);
            Browser.StartLoadingFrameEvent += new StartLoadingFrameHandler(Browser_StartLoadingFrameEvent);
            Browser.ProvisionalLoadingFrameEvent += new ProvisionalLoadingFrameHandler(Browser_ProvisionalLoadingFrameEvent);
            Browser.ScriptContextCreated += new ScriptContextCreatedHandler(Browser_ScriptContextCreated);
            Browser.ScriptContextDestroyed += new ScriptContextDestroyedHandler(Browser_ScriptContextDestroyed);
            Browser.ConsoleMessageEvent += new ConsoleMessageHandler(Browser_ConsoleMessageEvent);
            Browser.DragEnterEvent += new DragDropHandler(Browser_DragEnterEvent);
            Browser.DropEvent += new DragDropHandler(Browser_DropEvent);
        }

        private void Browser_ConsoleMessageEvent(object sender, ConsoleEventArgs e)
        {
            // transfer to subscriber:
            ConsoleMessageLog?.Invoke(sender, e);
        }

        private void Browser_ScriptContextDestroyed(object sender, ScriptContextEventArgs e)
        {
            // transfer to subscriber:
            ScriptingDisabled?.Invoke(sender, e);
        }

        private void Browser_ScriptContextCreated(object sender, ScriptContextEventArgs e)
        {
            // transfer to subscriber:
            ScriptingEnabled?.Invoke(sender, e);
        }

        private void Browser_DragEnterEvent(object sender, DragDropEventArgs e)
        {
            // transfer to subscriber:
            BrowserDragEnter?.Invoke(sender, e);
        }

        private void Browser_DropEvent(object sender, DragDropEventArgs e)
        {
            // transfer to subscriber:
            BrowserDropEvent?.Invoke(sender, e);
        }

        // Un-register eventHandlers
        public void Unhook()
        {
            // The crash handler is detached before the events, so a crash during teardown is no
            // longer forwarded to OnBrowserCrash.
            Browser.NativeCrashHandler = null;
            // Removal works with new delegate instances because delegates to the same method on
            // the same target compare equal. Calling Hook twice without Unhook would raise each
            // event twice.
            Browser.FinishLoadingFrameEvent -= new FinishLoadingFrameHandler(Browser_FinishLoadingFrameEvent);
            Browser.FailLoadingFrameEvent -= new FailLoadingFrameHandler(Browser_FailLoadingFrameEvent);
            Browser.StartLoadingFrameEvent -= new StartLoadingFrameHandler(Browser_StartLoadingFrameEvent);
            Browser.ProvisionalLoadingFrameEvent -= new ProvisionalLoadingFrameHandler(Browser_ProvisionalLoadingFrameEvent);
            Browser.ScriptContextCreated -= new ScriptContextCreatedHandler(Browser_ScriptContextCreated);
            Browser.ScriptContextDestroyed -= new ScriptContextDestroyedHandler(Browser_ScriptContextDestroyed);
            Browser.ConsoleMessageEvent -= new ConsoleMessageHandler(Browser_ConsoleMessageEvent);
            Browser.DragEnterEvent -= new DragDropHandler(Browser_DragEnterEvent);
            Browser.DropEvent -= new DragDropHandler(Browser_DropEvent);
        }
        private void Browser_ProvisionalLoadingFrameEvent(object sender, ProvisionalLoadingArgs e)
        {
            // transfer to subscriber if exists
            Navigated?.Invoke(sender, e);
        }

        private void Browser_StartLoadingFrameEvent(object sender, StartLoadingArgs e)
        {
            if (e.IsMainFrame)
            {
                bDocumentLoaded = false;
            }
            // transfer to subscriber
            Navigating?.Invoke(sender, e);
        }

        private void Browser_FailLoadingFrameEvent(object sender, FailLoadingEventArgs e)
        {
            // transfer to subscriber
            NavigateError?.Invoke(sender, e);
        }

        bool bDocumentLoaded = false;
        private void Browser_FinishLoadingFrameEvent(object sender, FinishLoadingEventArgs e)
        {
            // Only main-frame completion sets the loaded flag, so iframes finishing do not mark
            // the document as loaded.
            if (e.IsMainFrame)
            {
                // We are invoked from the DotNetBrowser framework on a thread other then
                // the one that created the control.  But there usually is same kind of a
                // loop, spinning not so far away, that is checking on a value (fDocumentCompleted)
                // that is populated by the caller's own delegate of this event, and suspects 
                // that it is not going to even happen, because it is overwritten by the loop
                // behind the scene.  So ...

                // Transfer to subscriber
                DocumentCompleted?.Invoke(sender, e);

                // Not sure why it is important to get access directly to the BROWSER
                // object to check the Loading state, which seems to me is one of the
                // warning signs that the event may not be delivered where it is expected.
                // It is the underlying browser that knows whether document is completed
                // or not. And it may be update its state earlier than we discover here.
                // But, as the old code behaved identically, may be there is some
                // reason that I don't see.

                bDocumentLoaded = true;
            }
        }

        public bool DocumentLoaded { get => bDocumentLoaded && !DocumentLoading; }

        private bool DocumentLoading
        {
            get
            {
                bool bres = false;

                Control oThreadTest = this;
                // Browser.Loading is queried only on the thread that owns the control. From any
                // other thread DocumentLoading reports false, and DocumentLoaded then reflects
                // only the flag.
                if (oThreadTest != null && !oThreadTest.InvokeRequired)
                {
                    try
                    {
                        // Synchronous call that checks state of underlying Chromium browser.
                        // The other way to do it is asynchronous call: 
                        //    bool lock = Browser.IsLoading(x => bres = x)
                        // Not doing that here since we don't have an async thread synchronisation here.
                        bres = Browser.Loading;
                    }
                    catch
                    {
                        // ignore - could not be executed under the Admin command line?
                    }
                }

                return bres;
            }
        }
        public void SetPopupHandler(PopupHandler oHandler)
        {
            Browser.PopupHandler = oHandler;
        }
        #endregion Browser Events
    }
}
