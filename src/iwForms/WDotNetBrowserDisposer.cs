using weldaVo.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;

namespace iwForms
{
    /// <summary>
    /// The <seealso cref="DotNetBrowser"/> disposer, which will dispose the <seealso cref="DotNetBrowser"/> controls safety in a separated thread.
    /// </summary>
    public class WDotNetBrowserDisposer : IWDotNetBrowserDisposer, IDisposable
    {
        // default wait interval : 30 mins
        private const int DEFAULT_WAIT_INTERVAL = 1800;

        // default threshold of disposer from queued to disposing : 30 seconds
        private const int DEFAULT_DISPOSE_THRESHOLD = 30;

        // threshold to power mode changed : 5 minutes
        private const int POWERMODECHANGED_THRESHOLD = 300;

        /// <summary>
        /// Gets the disposing browsers queue.
        /// </summary>
        protected Dictionary<IWDotNetBrowser, DateTime> BrowserQueue { get; set; }

        /// <summary>
        /// Gets the threshold of disposer from queued to disposing
        /// </summary>
        private int DisposeThreshold { get; set; } = DEFAULT_DISPOSE_THRESHOLD;

        /// <summary>
        /// Gets the last power mode changed time
        /// </summary>
        private DateTime LastPowerModeChangedTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Indicates weather the disposer is running.
        /// </summary>
        public bool Running { get; protected set; }

        /// <summary>
        /// The event to indicate if there are queued browsers.
        /// </summary>
        protected readonly AutoResetEvent _queuedHandle;

        /// <summary>
        /// The event to stop the disposer.
        /// </summary>
        protected readonly AutoResetEvent _stopHandle;

        /// <summary>
        /// The event to indicate the monitor thread is exiting.
        /// </summary>
        protected readonly AutoResetEvent _exitHandle;

        /// <summary>
        /// The lock used by disposer.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Created on first access to Instance; Dispose clears it so the next access builds a new
        /// disposer.
        /// </summary>
        private static WDotNetBrowserDisposer _instance;

        private IfIWorkDispatcher _threadingDispatcher;

        /// <summary>
        /// Initializes a new instance of <seealso cref="WDotNetBrowserDisposer"/>.
        /// </summary>
        protected WDotNetBrowserDisposer()
        {
            // Captured once here; the monitor thread later disposes every browser through this
            // dispatcher rather than on its own thread.
            _threadingDispatcher = IWorkDispatcher.CurrentDispatcher();
            _queuedHandle = new AutoResetEvent(false);
            _stopHandle = new AutoResetEvent(false);
            _exitHandle = new AutoResetEvent(false);
            BrowserQueue = new Dictionary<IWDotNetBrowser, DateTime>();
        }

        /// <summary>
        /// Gets the disposer instance.
        /// </summary>
        public static IWDotNetBrowserDisposer Instance
        {
            get { return _instance ?? (_instance = new WDotNetBrowserDisposer()); }
            private set { _instance = value as WDotNetBrowserDisposer; }
        }

        /// <summary>
        /// Enqueues a <seealso cref="DotNetBrowser"/> control to be disposed.
        /// </summary>
        /// <param name="browser">The <seealso cref="DotNetBrowser"/> control should be disposed.</param>
        public void Enqueue(IWDotNetBrowser browser)
        {
            if (browser == null) { throw new ArgumentNullException(nameof(browser)); }

            // Without a running monitor thread, the browser is disposed right away on the caller's
            // thread.
            if (!Running)
            {
                Log.Warn("disposer is not running, dispose the dot-net-browser control immediately.");

                OnDisposeBrowser(browser);
            }
            else
            {
                lock (_lock)
                {
                    // A browser already queued is ignored, so queuing it again keeps its first
                    // time and never postpones its disposal.
                    if (!BrowserQueue.ContainsKey(browser))
                    {
                        BrowserQueue.Add(browser, DateTime.Now);

                        Log.Debug($"enqueued the dot-net-browser control, count: {BrowserQueue.Count}");

                        // resume the thread to process the queued browsers.
                        _queuedHandle.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the disposer.
        /// </summary>
        public void Stop()
        {
            if (Running)
            {
                try
                {
                    Log.Debug("stopping browser disposer");

                    // Remove the handler before the terminating the monitoring thread
                    // otherwise the handler will still fire after Disposer is released, which throws an Exception.
                    SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

                    // stop the disposer
                    _stopHandle.Set();
                    // The monitor thread gets up to 5 seconds to exit; after that the queue is
                    // drained anyway.
                    _exitHandle.WaitOne(5000);

                    // to representing the browsers queue is empty
                    DisposeThreshold = int.MinValue;

                    // With the threshold at int.MinValue every entry counts as old enough, so this
                    // loop empties the whole queue whatever the entries' ages.
                    IWDotNetBrowser browser;

                    // dispose all the queued browsers.
                    while ((browser = Dequeue()) != null) { OnDisposeBrowser(browser); }

                    // Cleared only after draining, so an Enqueue during the drain still lands in
                    // the queue.
                    Running = false;

                    Log.Debug("stopped browser disposer");
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType._Exception, ex);
                }
            }
        }

        /// <summary>
        /// Starts the disposer
        /// </summary>
        public void Start()
        {
            if (!Running)
            {
                try
                {
                    Log.Debug("starting browser disposer");
                    // Signals left from an earlier run are cleared first; a leftover stop signal
                    // would end the new monitor loop at once.
                    _queuedHandle.Reset();
                    _stopHandle.Reset();
                    _exitHandle.Reset();

                    // restore the default threshold; the registry value, if any, is read by the monitor thread.
                    DisposeThreshold = DEFAULT_DISPOSE_THRESHOLD;

                    // track the power mode changes to postpone disposing the browsers.
                    Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                    //manual thread to monitor if there are queued browsers to dispose
                    IWorkTask.Run_Async(() => MonitorProc());

                    // Set only after the monitor task is started; until then Enqueue disposes
                    // directly.
                    Running = true;
                    Log.Debug("started browser disposer");
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType._Exception, ex);
                }
            }
        }

        /// <summary>
        /// Records the time of the last power mode change.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Read by the monitor thread, which holds back disposal for 300 seconds after any
            // suspend or resume.
            LastPowerModeChangedTime = System.DateTime.Now;

            Log.Debug($"power mode changed at {LastPowerModeChangedTime}, to {e.Mode}"); 
        }

        /// <summary>
        /// Implements of manual thread using the ThreadProc delegate.
        /// </summary>
        protected void MonitorProc()
        {
            // Each Enqueue wakes the loop early through _queuedHandle; only the stop signal ends
            // it.
            try
            {
                // update the model from registry
                UpdateDisposeThreshold();

                // the first wait interval
                int interval = DEFAULT_WAIT_INTERVAL;

                // wait for either queued browsers event or monitoring wait interval.
                while (!WaitForStop(interval))
                {
                    if (BrowserQueueCount > 0)
                    {
                        int elapsed = 0;

                        // With no power change seen since start, the delay counts as already
                        // passed.
                        if (LastPowerModeChangedTime == DateTime.MinValue)
                        {
                            elapsed = POWERMODECHANGED_THRESHOLD + 1;
                        }
                        else
                        {
                            // Truncated to whole seconds.
                            elapsed = (int)((DateTime.Now - LastPowerModeChangedTime).TotalSeconds);
                        }

                        if (elapsed >= POWERMODECHANGED_THRESHOLD)
                        {
                            // Only browsers queued for at least DisposeThreshold seconds are
                            // taken. Younger ones stay, and the next check comes DisposeThreshold
                            // + 1 seconds later (31 s by default), when they are old enough.
                            Log.Debug($"process queued dot-net-browser controls, count: {BrowserQueueCount}");

                            IWDotNetBrowser browser;

                            // dequeue and dispose the browser one by one.
                            while ((browser = Dequeue()) != null)
                            {
                                try
                                {
                                    // A failure is logged and the loop goes on with the next
                                    // browser.
                                    _threadingDispatcher?.Invoke(() => OnDisposeBrowser(browser));
                                }
                                catch (Exception e)
                                {
                                    Log.PublishException(ExceptionType._Exception, e, "invoke dispatcher");
                                }
                            }

                            // if deletion is not complete, don't wait for a bug amount of time - just come back to check again
                            interval = BrowserQueueCount == 0 ? DEFAULT_WAIT_INTERVAL : DisposeThreshold + 1;
                        }
                        else
                        {
                            // comeback after power mode changed time + POWERMODECHANGED threshold
                            Log.Debug($"too close to the last power mode changed event, will come back in {POWERMODECHANGED_THRESHOLD - elapsed + 1} seconds");
                            // Example: a power change 120 s ago gives a wait of 300 - 120 + 1 =
                            // 181 seconds.
                            interval = POWERMODECHANGED_THRESHOLD - elapsed + 1;
                        }

                    }
                    else
                    {
                        // An Enqueue still wakes the loop before this interval ends.
                        Log.Debug($"nothing to process at moment, will come back in {DEFAULT_WAIT_INTERVAL} seconds");

                        // nothing to process at the moment, just wait as much as possible.
                        interval = DEFAULT_WAIT_INTERVAL;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType._Exception, ex);
            }
            finally
            {
                _exitHandle.Set();
            }
        }

        /// <summary>
        /// Updates the dispose threshold.
        /// </summary>
        private void UpdateDisposeThreshold()
        {
            try
            {
                // Read once per monitor start. The value has to be a DWORD; any other type fails
                // the cast and is logged, and the current threshold is kept.
                using (var key = IWorkRegistry.CurrentUser().OpenSubKey(@"Software\weldaVo\Work\10.0\Client\", false))
                {
                    var threshold = key?.GetValue("BrowserDisposeThreshold", null);
                    if (threshold != null)
                    {
                        DisposeThreshold = (int)threshold;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType._Exception, ex);
            }
        }

        /// <summary>
        /// Gets the count of the queued browsers.
        /// </summary>
        protected int BrowserQueueCount
        {
            // Locked because Enqueue and the monitor thread use the dictionary at the same time.
            get { lock (_lock) { return BrowserQueue.Count; } }
        }

        /// <summary>
        /// Dequeues the first of the queued browser.
        /// </summary>
        /// <returns>The first of the queued browser.</returns>
        private IWDotNetBrowser Dequeue()
        {
            // Returns one entry at least DisposeThreshold seconds old, or null when there is none,
            // so callers loop until null.
            IWDotNetBrowser browser = null;

            lock (_lock)
            {
                try
                {
                    DateTime now = DateTime.Now;

                    foreach (var pair in BrowserQueue)
                    {
                        if ((now - pair.Value).TotalSeconds >= DisposeThreshold)
                        {
                            browser = pair.Key;
                            break;
                        }
                    }

                    if (browser != null)
                    {
                        BrowserQueue.Remove(browser);

                        Log.Debug($"dequeued the dot-net-browser control, remaining count: {BrowserQueue.Count}");
                    }
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType._Exception, ex, nameof(Dequeue));
                }
            }

            return browser;
        }

        protected virtual bool WaitForStop(int intervalInSeconds)
        {
            // WaitAny returns 0 only for the stop handle. A queued signal or a timeout returns
            // false, which keeps the loop running. Example: 1800 s becomes 1,800,000 ms, which
            // fits in an int.
            return WaitHandle.WaitAny(new WaitHandle[] { _stopHandle, _queuedHandle }, intervalInSeconds * 1000) == 0;
        }

        /// <summary>
        /// Disposes the <seealso cref="DotNetBrowser"/> control.
        /// </summary>
        private void OnDisposeBrowser(IWDotNetBrowser browser)
        {
            try
            {
                // Exceptions are swallowed so that one failing browser does not stop the queue
                // from draining.
                if (!browser.IsBrowserDisposed)
                {
                    Log.Debug($"dispose dot-net-browser control, name: '{browser.ControlName}'");

                    browser.DisposeBrowser();
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType._Exception, ex, nameof(OnDisposeBrowser));
            }
        }

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Stop has to run before the handles are disposed, because it sets _stopHandle
                    // and waits on _exitHandle.
                    if (Running) { Stop(); }

                    _queuedHandle.Dispose();
                    _stopHandle.Dispose();
                    _exitHandle.Dispose();

                    _threadingDispatcher = null;

                    Instance = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
