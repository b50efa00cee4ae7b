// A stand-in for the WebView2 package's WinForms namespace, written for this project: the WebView2
// control, an empty control over a CoreWebView2 that nothing renders.
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>Properties a WebView2 control is created with.</summary>
    public class CoreWebView2CreationProperties
    {
    }

    /// <summary>The browser control: an empty white area; its core exists once initialised.</summary>
    public class WebView2 : Control
    {
        // Read by name by iwForms (WorkWebView2.Hook) to reach the controller's accelerator keys.
        private CoreWebView2Controller _coreWebView2Controller;
        private double _zoomFactor = 1.0;

        public WebView2()
        {
            BackColor = Color.White;
            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
        }

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        /// <summary>Null until EnsureCoreWebView2Async has completed.</summary>
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source => new Uri(CoreWebView2?.Source ?? "about:blank");

        public double ZoomFactor
        {
            get => _coreWebView2Controller?.ZoomFactor ?? _zoomFactor;
            set
            {
                if (_coreWebView2Controller != null) _coreWebView2Controller.ZoomFactor = value;
                else if (value != _zoomFactor) { _zoomFactor = value; ZoomFactorChanged?.Invoke(this, EventArgs.Empty); }
            }
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler ZoomFactorChanged;

        /// <summary>
        /// Creates the core in the given environment (or a default one). It completes on the caller's
        /// UI thread, posted like a real asynchronous start, when there is a Windows Forms context.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 != null) return Task.FromResult(0);
            var done = new TaskCompletionSource<int>();
            void Complete()
            {
                if (IsDisposed) { done.TrySetException(new ObjectDisposedException(nameof(WebView2))); return; }
                if (CoreWebView2 == null) CreateCore(environment ?? CoreWebView2Environment.CreateAsync().Result);
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
                done.TrySetResult(0);
            }
            var ui = SynchronizationContext.Current;
            if (ui != null && ui.GetType() != typeof(SynchronizationContext))
                ui.Post(_ => Complete(), null);
            else
                Complete();
            return done.Task;
        }

        public void NavigateToString(string htmlContent) => EnsureCore().NavigateToString(htmlContent);

        public Task<string> ExecuteScriptAsync(string script) => EnsureCore().ExecuteScriptAsync(script);

        public void Stop() => CoreWebView2?.Stop();

        // A key pressed in the view goes to the controller as an accelerator key, as the page
        // would hand it on; a handled key goes no further.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_coreWebView2Controller != null && _coreWebView2Controller.RaiseAcceleratorKey(CoreWebView2KeyEventKind.KeyDown, (uint)e.KeyCode))
                e.Handled = true;
            base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CoreWebView2 != null) CoreWebView2.IsClosed = true;
            base.Dispose(disposing);
        }

        private CoreWebView2 EnsureCore()
            => CoreWebView2 ?? throw new InvalidOperationException("CoreWebView2 is not initialised yet; call EnsureCoreWebView2Async first.");

        private void CreateCore(CoreWebView2Environment environment)
        {
            CoreWebView2 = new CoreWebView2(environment);
            _coreWebView2Controller = CoreWebView2.Controller;
            _coreWebView2Controller.ZoomFactor = _zoomFactor;
            _coreWebView2Controller.ZoomFactorChanged += (s, e) => ZoomFactorChanged?.Invoke(this, EventArgs.Empty);
            CoreWebView2.NavigationStarting += (s, e) => NavigationStarting?.Invoke(this, e);
            CoreWebView2.NavigationCompleted += (s, e) => NavigationCompleted?.Invoke(this, e);
        }
    }
}
