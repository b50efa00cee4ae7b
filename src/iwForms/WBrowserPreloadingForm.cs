using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using WLog = weldaVo.Utilities.Log;

namespace iwForms
{
    /// <summary>
    /// This class will create an invisible window and try to preload an embedded web browser control 
    /// with a url and perform document complete actions.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WBrowserPreloadingForm : Form
    {
        private Timer _timer;

        // Construction

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public WBrowserPreloadingForm()
        {
            // Zero opacity keeps the form invisible even though it is shown, so the browser can
            // load with a real window handle and message loop.
            Opacity = 0;
            // Gives the hidden browser a normal desktop size to lay the page out against.
            Size = new Size(800, 600);

            Load += LoadingForm_Load;
            FormClosing += LoadingForm_FormClosing;
        }

        /// <summary>
        /// Replaceable factory; the preloader creates every hidden form through this delegate.
        /// </summary>
        public static Func<WBrowserPreloadingForm> CreateInstance = () => new WBrowserPreloadingForm();

        #endregion

        // Properties

        #region Properties

        /// <summary>
        /// Get the wrapped web browser control instance
        /// </summary>
        private IWPreloadedBrowser Browser { get; set; }

        #endregion

        // Internal Events

        #region Event Handlers

        /// <summary>
        /// Handles the form closing event
        /// </summary>
        private void LoadingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                WLog.Debug("closing browser preloader hidden form - " + Browser.Url);

                // Subscribers are told about completion before the browser is detached; Url is
                // read while Browser is still set.
                OnPreloadingComplete(Browser.Url);

                Browser.DocumentCompleted -= Browser_DocumentCompleted;
                Browser.LoadingStopped -= Browser_LoadingStopped;

                // Lets the page run its own hide logic before the control is taken out of this
                // form, so it can be reused elsewhere.
                Browser.BrowserControl.InvokeScript("wsOnHideBrowseDialog");

                // Only removes the control from this form; the browser object stays alive in the
                // preloader cache.
                Browser.BrowserControl.RemoveFromControls(Controls);

                Browser = null;

                _timer.Tick -= _timer_Tick;
                _timer.Dispose();
                _timer = null;
            }
            catch (Exception ex)
            {
                WLog.PublishException(ExceptionType.Error, ex, "");
            }
        }

        public event EventHandler<string> PreloadingComplete;
        protected void OnPreloadingComplete(string url)
        {
            PreloadingComplete?.Invoke(this, url);
        }

        /// <summary>
        /// Handles the form loaded event
        /// </summary>
        private void LoadingForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Load may run before LoadAsync has assigned a browser; in that case nothing is
                // attached.
                if (Browser != null)
                {
                    Browser.BrowserControl.AddToControls(Controls);

                    Browser.StartLoading();
                }
            }
            catch (Exception ex)
            {
                WLog.PublishException(ExceptionType.Error, ex, "LoadingForm_Load");
            }
        }

        /// <summary>
        /// Starts the loading and make the form visible.
        /// </summary>
        public virtual void LoadAsync(IWPreloadedBrowser browser)
        {
            WLog.TraceEnter();

            // The browser must be wired up on the UI thread, so calls from other threads are
            // marshalled there synchronously.
            if (InvokeRequired)
            {
                Invoke(new Action(() => LoadAsync(browser)));

                WLog.TraceExit();

                return;
            }

            // After each DocumentCompleted the timer restarts, so loading is stopped 3 seconds
            // after the last completed document. Example: documents completing at 1 s and 2.5 s
            // lead to a stop at 5.5 s.
            _timer = new Timer
            {
                Interval = 3000
            };
            _timer.Tick += _timer_Tick;

            // Browser must be set before Show, because Show raises Load, which attaches and starts
            // this browser.
            Browser = browser;

            Browser.DocumentCompleted += Browser_DocumentCompleted;
            Browser.LoadingStopped += Browser_LoadingStopped;

            // attach for processing messages
            Show();

            WLog.TraceExit();
        }

        private void Browser_LoadingStopped(object sender, EventArgs e)
        {
            OnLoadingStopped();
        }

        /// <summary>
        /// Handles the client navigation ending successfully.
        /// </summary>
        private void OnLoadingStopped()
        {
            if (InvokeRequired)
            {
                // Close has to run on the form's thread.
                Invoke(new Action(OnLoadingStopped));

                return;
            }

            // detach for event loop exit
            Close();
        }

        /// <summary>
        /// Handles the client navigation ending successfully.
        /// </summary>
        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            OnDocumentCompleted(e);
        }

        /// <summary>
        /// Handles the client navigation ending successfully.
        /// </summary>
        private void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => OnDocumentCompleted(e)));

                return;
            }

            try
            {
                WLog.Debug($"received WPreloadedWebBrowser.DocumentCompleted event - {e.Url}");

                // Stop followed by Start restarts the full 3-second interval instead of keeping
                // the earlier countdown.
                _timer.Stop();
                _timer.Start();
            }
            catch (Exception ex)
            {
                WLog.PublishException(ExceptionType.Error, ex, "");
            }
        }

        /// <summary>
        /// Handles the timer tick event of the checker timer
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer so StopLoading is requested only once per quiet period.
                _timer.Stop();

                // Stopping the browser raises LoadingStopped, which then closes this form.
                Browser.StopLoading();
            }
            catch (Exception ex)
            {
                WLog.PublishException(ExceptionType.Error, ex, "");
            }
        } 

        #endregion
    }
}
