using System;
using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The browsers that are loaded ahead of time; flags, so several kinds can be named at once.
    /// </summary>
    [Flags]
    public enum EBrowserPreloaderTypes
    {
        FilePicker = 1,
        WBROWSER_PRELOADER_TYPE_PICKER = 1,
        WorkPane = 2,
        WorkPaneHost = 2,
        NewVersion = 4,
    }

    /// <summary>
    /// A browser that loads a page in the background, signed in with a token, so a dialog or pane
    /// can show it at once.
    /// </summary>
    public interface IWPreloadedBrowser : IDisposable
    {
        IWBrowserControl BrowserControl { get; }

        string Url { get; set; }

        object Token { get; set; }

        bool IsLoading { get; }

        event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        event EventHandler LoadingStopped;

        void StartLoading();

        void StopLoading();

        /// <summary>
        /// Waits up to timeout ms for the loading to stop; false when it had to be stopped.
        /// </summary>
        bool WaitForStop(int timeout = 30 * 1000);

        /// <summary>
        /// True when url is on the same server (scheme and host) as the preloaded page.
        /// </summary>
        bool IsMatched(string url);
    }

    /// <summary>
    /// A preloaded browser lent to a dialog, with the page and token it was loaded with (empty
    /// when the page had not finished loading).
    /// </summary>
    public interface IWPreloadedBrowserCheckout
    {
        IWBrowserControl BrowserControl { get; }

        string PreloadedUrl { get; }

        object PreloadedToken { get; }
    }

    /// <summary>
    /// Keeps preloaded browsers of one kind and lends them out.
    /// </summary>
    public interface IWBrowserPreloader : IDisposable
    {
        /// <summary>
        /// Starts preloading the page of this kind on the server.
        /// </summary>
        void Load(IWWeldaVoServer server);

        /// <summary>
        /// Lends the browser for the server of url; null when the token is empty or the browser is
        /// lent already.
        /// </summary>
        IWPreloadedBrowserCheckout CheckoutBrowser(string url, object token);

        /// <summary>
        /// Takes a lent browser back with the page it shows now.
        /// </summary>
        bool ReturnBrowser(IWPreloadedBrowserCheckout browserCheckout, string navigatedUrl, object updatedToken);

        void DisposeCheckedoutBrowser(IWPreloadedBrowserCheckout browserCheckout);

        /// <summary>
        /// Disposes every browser kept.
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// The preloaders of the process, by kind.
    /// </summary>
    public interface IWBrowserPreloaders : IDisposable
    {
        IWBrowserPreloader GetPreloader(EBrowserPreloaderTypes t);

        void EnablePreloading(EBrowserPreloaderTypes t);

        void DisablePreloading(EBrowserPreloaderTypes t);

        void Load(IWWeldaVoServer server, EBrowserPreloaderTypes t);
    }
}
