// A stand-in for the WebView2 package's Core namespace, written for this project: the event
// arguments and enums iwForms reads.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(Exception exception) { InitializationException = exception; }
        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(ulong navigationId, string uri, CoreWebView2HttpRequestHeaders headers)
        {
            NavigationId = navigationId; Uri = uri; RequestHeaders = headers;
        }

        public ulong NavigationId { get; }
        public string Uri { get; }
        /// <summary>
        /// Both flags are fixed at false here, whereas the real arguments tell whether the user
        /// started the navigation and whether it was a redirect.
        /// </summary>
        public bool IsUserInitiated => false;
        public bool IsRedirected => false;
        public CoreWebView2HttpRequestHeaders RequestHeaders { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(ulong navigationId, bool isSuccess, CoreWebView2WebErrorStatus status)
        {
            NavigationId = navigationId; IsSuccess = isSuccess; WebErrorStatus = status;
        }

        public ulong NavigationId { get; }
        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2ContentLoadingEventArgs : EventArgs
    {
        internal CoreWebView2ContentLoadingEventArgs(ulong navigationId) { NavigationId = navigationId; }
        public ulong NavigationId { get; }
        public bool IsErrorPage => false;
    }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs
    {
        internal CoreWebView2DOMContentLoadedEventArgs(ulong navigationId) { NavigationId = navigationId; }
        public ulong NavigationId { get; }
    }

    public class CoreWebView2AcceleratorKeyPressedEventArgs : EventArgs
    {
        internal CoreWebView2AcceleratorKeyPressedEventArgs(CoreWebView2KeyEventKind kind, uint virtualKey)
        {
            KeyEventKind = kind; VirtualKey = virtualKey;
        }

        public CoreWebView2KeyEventKind KeyEventKind { get; }
        public uint VirtualKey { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; }
        public bool IsUserInitiated { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2PermissionRequestedEventArgs : EventArgs
    {
        public string Uri { get; }
        public bool IsUserInitiated { get; }
        public CoreWebView2PermissionKind PermissionKind { get; }
        public CoreWebView2PermissionState State { get; set; }
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; }
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponseView Response { get; }
    }

    public class CoreWebView2DevToolsProtocolEventReceivedEventArgs : EventArgs
    {
        public string ParameterObjectAsJson { get; }
    }

    public enum CoreWebView2KeyEventKind { KeyDown, KeyUp }

    /// <summary>
    /// Only three of the real enum's statuses are declared here, so the numbers behind
    /// OperationCanceled and UnexpectedError differ from the real ones.
    /// </summary>
    public enum CoreWebView2WebErrorStatus { Unknown, OperationCanceled, UnexpectedError }

    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited }

    public enum CoreWebView2PermissionKind { UnknownPermission }

    public enum CoreWebView2PermissionState { Default }
}
