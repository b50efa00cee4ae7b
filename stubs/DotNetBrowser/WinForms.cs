// A stand-in for the DotNetBrowser renderer, written for this project: the Windows Forms view (an
// empty control over a Browser), the default network delegate, and the namespaces iwForms imports.
using System.Windows.Forms;

namespace DotNetBrowser.WinForms
{
    public class WinFormsBrowserView : UserControl
    {
        private readonly BrowserInnerView _innerView;

        public WinFormsBrowserView(Browser browser)
        {
            Browser = browser;
            _innerView = new BrowserInnerView(this);
        }

        public Browser Browser { get; }

        public string URL => (Browser as OffscreenBrowser)?.Url;

        public double? ZoomLevel
        {
            get => (Browser as OffscreenBrowser)?.ZoomLevel;
            set { if (Browser is OffscreenBrowser b) b.ZoomLevel = value ?? 0.0; }
        }

        public BrowserInnerView GetInnerView() => _innerView;

        public void UpdateSize(int width, int height) => Size = new System.Drawing.Size(width, height);
    }

    /// <summary>The view's focus holder; setting Focused to true focuses the view.</summary>
    public class BrowserInnerView
    {
        private readonly Control _view;
        private bool _focused;

        internal BrowserInnerView(Control view) { _view = view; }

        public bool Focused
        {
            get => _focused;
            set
            {
                _focused = value;
                if (value && _view.CanFocus) _view.Focus();
            }
        }
    }

    public class WinFormsDefaultNetworkDelegate : NetworkDelegate
    {
        public WinFormsDefaultNetworkDelegate(Control control) { Control = control; }

        protected Control Control { get; }

        public virtual void OnBeforeURLRequest(BeforeURLRequestParams parameters) { }
    }
}

// Namespaces iwForms imports without using a type from them.
namespace DotNetBrowser.WinFormsNoXWalk { internal static class NamespaceMarker { } }
namespace DotNetBrowser.Controls { internal static class NamespaceMarker { } }
namespace DotNetBrowser.Logging { internal static class NamespaceMarker { } }
