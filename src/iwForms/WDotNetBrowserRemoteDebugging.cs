/*
 * While debugging is activated, Debug logs the Chromium remote-debugging URL of each browser
 * passed to it. It can also open that URL in Chrome, depending on a per-user registry setting.
 * Activate, Deactivate and Debug share the Activated flag and the list of URLs already handled,
 * all under one lock, so each URL is reported at most once per activation.
 */
using weldaVo.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using DotNetBrowser;

namespace iwForms
{ 
    public class WDotNetBrowserRemoteDebugging : IWDotNetBrowserRemoteDebugging
    {
        private readonly object _lock = new object();
        private List<string> VisitedUrls { get; set; } = new List<string>();

        private bool? _launchInChrome;
        /// <summary>
        /// Read from the current user's registry on first use with "0" as the default, converted
        /// with ToBoolean and cached. If reading throws, the error is logged and the value is read
        /// again on the next access.
        /// </summary>
        private bool LaunchInChrome
        {
            get
            {
                if (!_launchInChrome.HasValue)
                {
                    try
                    {
                        var str = RegistryHandler.GetStringValue(Registry.CurrentUser, "Software\\weldaVo\\Work\\10.0\\Client\\Office\\", "RemoteDebuggingChromiumBrowser", "0");
                        str.ToBoolean(out var ret);
                        _launchInChrome = ret;
                    }
                    catch (Exception ex)
                    {
                        Log.PublishException(ExceptionType.Error, ex, "RegistryHandler.GetStringValue");
                    }
                }

                return _launchInChrome.Value;
            }
        }

        private bool Activated { get; set; }

        /// <summary>
        /// Replaceable factory that hands callers the interface rather than this class.
        /// </summary>
        public static Func<IWDotNetBrowserRemoteDebugging> CreateInstance { get; set; } = () =>
        {
            return new WDotNetBrowserRemoteDebugging();
        };

        /// <summary>
        /// Clears the visited list only when switching from inactive to active, so a second
        /// Activate keeps it.
        /// </summary>
        public void Activate()
        {
            lock (_lock)
            {
                if (!Activated)
                {
                    VisitedUrls.Clear();
                    Activated = true;
                }
            }
        }

        /// <summary>
        /// Leaves the visited list intact; it is cleared on the next Activate.
        /// </summary>
        public void Deactivate()
        {
            lock (_lock)
            {
                if (Activated)
                {
                    Activated = false;
                }
            }
        }

        /// <summary>
        /// Skips null browsers, empty or non-absolute URLs and URLs already seen. The URL is
        /// recorded after the optional Chrome launch, so a launch that throws leaves it unrecorded
        /// and it is tried again next time. All errors are logged, never rethrown.
        /// </summary>
        public void Debug(Browser browser)
        {
            lock (_lock)
            {
                try
                {
                    if (!Activated)
                    {
                        return;
                    }

                    var url = browser?.GetRemoteDebuggingURL();
                    if (string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute) || VisitedUrls.Contains(url))
                    {
                        return;
                    }
                    Log.Info("Remote Debugging URL - " + url);
                    if (LaunchInChrome)
                    {
                        Log.Debug("open remote debugging url in Chrome - " + url);
                        IWorkProcess.StartWithArguments.Invoke("chrome.exe", url);
                    }
                    VisitedUrls.Add(url);
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Error, ex, nameof(Debug));
                }
            }
        }
    }
}
