using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Microsoft.Web.WebView2.WinForms;
using System.Linq.Expressions;
using WLog = weldaVo.Utilities.Log;

namespace iwForms
{
    /// <summary>
    /// This class creates the browser control, that is used in various places (forms, panels) for the browser emulation.
    /// </summary>
    public static class WBrowserControlFactory
    {
        /// <summary>
        /// Resets static members
        /// </summary>
        public static void Reset()
        {
            // Clearing the cached choice makes the next IsWebView2WorkPane read check the registry
            // and the server list again.
            _isWebView2workPane = null;
        }

        /// <summary>
        /// Creates the browser for the ext and connect form.
        /// </summary>
        private static IWBrowserControl CreateFormWebView2()
        {
            return new WFormWebView2Control();
        }

        /// <summary>
        /// Creates the browser for the task pane area.
        /// </summary>
        private static IWBrowserControl CreateTaskPaneWebView2(IWTaskPanelActionHandler o)
        {
            return new WTaskPaneWebView2Control(o);
        }

        /// <summary>
        /// Creates the browser for the work pane area.
        /// </summary>
        private static IWBrowserControl CreateWorkPaneDotNetBrowser()
        {
            // The DotNetBrowser work pane comes from a factory method, not a constructor; the cast
            // gives null if that instance does not implement IWBrowserControl.
            return WWorkPaneDotNetBrowserControl.CreateInstance() as IWBrowserControl;
        }

        /// <summary>
        /// Creates the browser for the work pane area.
        /// </summary>
        private static IWBrowserControl CreateWorkPaneWebView2()
        {
            return new WorkPaneWebView2Control();
        }

        private static IWBrowserControl CreateTrackerPaneWebView2()
        {
            return new TrackerPaneWebView2Control();
        }

        /// <summary>
        /// Creates the browser for the ext and connect form.
        /// </summary>
        public static IWBrowserControl CreateFormBrowser()
        {
            return CreateFormWebView2();
        }

        /// <summary>
        /// Creates the browser for the work pane area.
        /// </summary>
        public static IWBrowserControl CreateWorkPaneBrowser()
        {
            // Uses DotNetBrowser only when the WebView2 work-pane check has come out false;
            // otherwise WebView2 is used.
            if (IsWebView2WorkPane == false)
            {
                return CreateWorkPaneDotNetBrowser();
            }

            return CreateWorkPaneWebView2();
        }

        public static IWBrowserControl CreateTrackerPaneBrowser()
        {
            return CreateTrackerPaneWebView2();
        }

        /// <summary>
        /// Creates the browser for the task pane area.
        /// </summary>
        public static IWBrowserControl CreateTaskPaneBrowser(IWTaskPanelActionHandler o)
        {
            return CreateTaskPaneWebView2(o);
        }

        /// <summary>
        /// Sets the browser preferences and activates the background browser disposer
        /// </summary>
        public static void PrepareBrowser()
        {
            // Preferences and the disposer only concern DotNetBrowser, so nothing is done when the
            // work pane uses WebView2.
            if (IsWebView2WorkPane == false)
            {
                // Runs off the calling thread; any failure in setting preferences or starting the
                // disposer is swallowed, and the work pane then runs without them.
                IWorkTask.Run_Async(() =>
                {
                    try
                    {
                        WDotNetBrowser.SetBrowserPreferences(System.Diagnostics.Process.GetCurrentProcess().ProcessName);

                        // Runs after the preferences are set, so the disposer only starts once
                        // that call has returned without an exception.
                        ActivateBrowserDisposer();
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Activates the background thread to close unused browser instances
        /// </summary>
        private static void ActivateBrowserDisposer()
        {
            // get feature status from setting
            RegistryHandler.GetDWORDValue("Software\\weldaVo\\Work\\10.0\\Client\\", "BackgroundBrowserDisposer", 1).ToBoolean(out var isFeatureEnabled);

            WLog.Debug($"background browser disposing option: {isFeatureEnabled}");

            // The registry value defaults to 1, so the disposer starts unless
            // BackgroundBrowserDisposer is explicitly set to a value that converts to false.
            if (isFeatureEnabled)
            {
                WDotNetBrowserDisposer.Instance.Start();
            }
        }

        // Private

        #region Private

        private static bool ?
            _isWebView2workPane;

        /// <summary>
        /// Decided once and cached until Reset. WebView2 is the default; it falls back to
        /// DotNetBrowser only when the registry switch is off and a server lacks the embedded
        /// Chromium capability.
        /// </summary>
        private static bool IsWebView2WorkPane
        {
            get
            {
                var hasValue = false;
                try { hasValue = _isWebView2workPane.HasValue; } catch { }
                
                if (hasValue == false)
                {
                    // Set to true before the server scan, so the cached value is true when the
                    // registry enables the feature or when every server reports the capability.
                    _isWebView2workPane = true;

                    // see if the feature is enabled by setting
                    var isFeatureEnabled =
                        RegistryHandler.GetDWORDValue("Software\\weldaVo\\Work\\10.0\\Client\\", "EnableWebView2WorkPane", 0) == 1;

                    // A registry value of 1 skips the server check and forces WebView2. Any other
                    // value, or a missing value (default 0), leaves the choice to the servers.
                    if (isFeatureEnabled == false)
                    {
                        // see if the server does not support WebView2 support for WorkPane
                        foreach (IWWeldaVoServer server in WGlobals.ServerManager.AllServers)
                        {
                            if (server.CompatibilityChecker.IsCapabilityAvailableOffline(EnumCapability.EmbeddedChromiumEngine) == false)
                            {
                                // One server without the capability is enough to switch every work
                                // pane to DotNetBrowser.
                                _isWebView2workPane = false;
                                break;
                            }
                        }
                    }
                }

                return _isWebView2workPane.Value; 
            }
        }

        /// <summary>
        /// Resets prepared data for form browser so that it could a start preparation.
        /// </summary>
        public static void ResetFormBrowserDataFolder()
        {
            WFormWebView2Control.ResetBrowserDataFolder();
        }

        /// <summary>
        /// Resets prepared data for work pane browser so that it could a start preparation.
        /// </summary>
        public static void ResetWorkPaneBrowserDataFolder(string callerId)
        {
            WorkPaneWebView2Control.ResetBrowserDataFolder(callerId);
        }

        public static IWFilePickerErrorBannerControl CreatePickerErrorBanner() 
        {
            return WFilePickerErrorBannerControl.CreatePickerInstance();
        }

        public static IWFilePickerErrorBannerControl CreatePaneErrorBanner()
        {
            return WFilePickerErrorBannerControl.CreatePaneInstance();
        }
        #endregion
    }
}
