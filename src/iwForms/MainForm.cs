/*
 * Wraps WebView2 event arguments, request headers, requests and responses in small classes whose
 * virtual members forward each read to the object held in TargetObject, along with each write of
 * Cancel or Handled. Callers create a wrapper, assign TargetObject, then read through it. Because
 * the members are virtual, a subclass can override them to return chosen values without a live
 * WebView2 control. Nested wrappers for headers, requests and responses are built on first access
 * and reused afterwards, and no wrapper keeps any other state.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using System.Web;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace iwForms
{
    /// <summary>
    /// Coverage tools skip this class. Every property below dereferences TargetObject, so reading
    /// any of them before it is assigned throws a NullReferenceException.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WorkNavigationStartingEventArgs : EventArgs
    {
        public CoreWebView2NavigationStartingEventArgs TargetObject { get; set; }
        public virtual string Uri { get { return TargetObject.Uri; } }
        public virtual bool IsUserInitiated { get { return TargetObject.IsUserInitiated; } }
        public virtual bool IsRedirected { get { return TargetObject.IsRedirected; } }
        public virtual CoreWebView2HttpRequestHeaders RequestHeaders { get { return TargetObject.RequestHeaders; } }
        /// <summary>
        /// Setting Cancel writes straight through to the WebView2 arguments, so a handler that sets
        /// it to true stops the navigation this event announced.
        /// </summary>
        public virtual bool Cancel { get { return TargetObject.Cancel; } set { TargetObject.Cancel = value; } }
        public virtual ulong NavigationId { get { return TargetObject.NavigationId; } }
    }

    [ExcludeFromCodeCoverage]
    public class WorkNavigationCompletedEventArgs : EventArgs
    {
        public CoreWebView2NavigationCompletedEventArgs TargetObject { get; set; }
        public virtual bool IsSuccess { get { return TargetObject.IsSuccess; } }
        public virtual CoreWebView2WebErrorStatus WebErrorStatus { get { return TargetObject.WebErrorStatus; } }
        public virtual ulong NavigationId { get { return TargetObject.NavigationId; } }
    }

    [ExcludeFromCodeCoverage]
    public class WorkDomContentLoadedEventArgs : EventArgs
    {
        public CoreWebView2DOMContentLoadedEventArgs TargetObject { get; set; }
        public virtual ulong NavigationId { get { return TargetObject.NavigationId; } }
    }

    [ExcludeFromCodeCoverage]
    public class WorkHttpRequestHeaders
    {
        public CoreWebView2HttpRequestHeaders TargetObject { get; set; }
        public virtual bool Contains(string name) { return TargetObject.Contains(name); }
        public virtual string GetHeader(string name) { return TargetObject.GetHeader(name); }
    }

    [ExcludeFromCodeCoverage]
    public class WorkWebResourceRequest
    {
        /// <summary>
        /// Cache for Headers; stays null until Headers is first read.
        /// </summary>
        private WorkHttpRequestHeaders InternalHeaders { get; set; }

        public CoreWebView2WebResourceRequest TargetObject { get; set; }
        public virtual string Uri { get { return TargetObject.Uri; } }
        public virtual string Method { get { return TargetObject.Method; } }
        public virtual Stream Content { get { return TargetObject.Content; } }

        public virtual WorkHttpRequestHeaders Headers
        {
            // Builds the wrapper only once and captures TargetObject.Headers at that moment, so
            // reassigning TargetObject later does not refresh the cached headers. Assign
            // TargetObject before Headers is first read.
            get { return InternalHeaders ?? (InternalHeaders = new WorkHttpRequestHeaders() { TargetObject = TargetObject.Headers }); }
        }
    }

    [ExcludeFromCodeCoverage]
    public class WorkWebResourceResponseView
    {
        public CoreWebView2WebResourceResponseView TargetObject { get; set; }
        public virtual int StatusCode { get { return TargetObject.StatusCode; } }
    }

    [ExcludeFromCodeCoverage]
    public class WorkWebResourceResponseReceivedEventArgs : EventArgs
    {
        private WorkWebResourceRequest InternalRequest { get; set; }
        private WorkWebResourceResponseView InternalResponse { get; set; }

        public CoreWebView2WebResourceResponseReceivedEventArgs TargetObject { get; set; }

        public virtual WorkWebResourceRequest Request
        {
            // Same lazy pattern as Headers: the first read wraps TargetObject.Request, and every
            // later read returns that same wrapper, even if TargetObject has since changed.
            get { return InternalRequest ?? (InternalRequest = new WorkWebResourceRequest() { TargetObject = TargetObject.Request }); }
        }

        public virtual WorkWebResourceResponseView Response
        {
            // Wraps TargetObject.Response on first read and returns the cached wrapper afterwards.
            get { return InternalResponse ?? (InternalResponse = new WorkWebResourceResponseView() { TargetObject = TargetObject.Response }); }
        }
    }

    [ExcludeFromCodeCoverage]
    public class WorkAcceleratorKeyPressedEventArgs : EventArgs
    {
        public CoreWebView2AcceleratorKeyPressedEventArgs TargetObject { get; set; }
        public virtual uint VirtualKey { get { return TargetObject.VirtualKey; } }
        public virtual CoreWebView2KeyEventKind KeyEventKind { get { return TargetObject.KeyEventKind; } }
        /// <summary>
        /// Writes through to WebView2; setting it to true marks the key press as dealt with by the
        /// host.
        /// </summary>
        public virtual bool Handled { get { return TargetObject.Handled; } set { TargetObject.Handled = value; } }
    }

    [ExcludeFromCodeCoverage]
    public class WorkProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedEventArgs TargetObject { get; set; }
        public virtual CoreWebView2ProcessFailedKind ProcessFailedKind { get { return TargetObject.ProcessFailedKind; } }
    }

    [ExcludeFromCodeCoverage]
    public class WorkNewWindowRequestedEventArgs : EventArgs
    {
        public CoreWebView2NewWindowRequestedEventArgs TargetObject { get; set; }
        public virtual string Uri { get { return TargetObject.Uri; } }
        /// <summary>
        /// Writes through to the underlying arguments, which WebView2 reads after the handler
        /// returns to decide whether to open its own window.
        /// </summary>
        public virtual bool Handled { get { return TargetObject.Handled; } set { TargetObject.Handled = value; } }
    }
}
