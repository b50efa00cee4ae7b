/*
 * Routes the WebView2 runtime version lookup through a settable static delegate, so callers can
 * swap the default query of CoreWebView2Environment for another function.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Web.WebView2.Core;
using System;

namespace iwForms
{
    #region work support of WebView2 types

    [ExcludeFromCodeCoverage]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class IWorkWebView2Core
    {
        public static Func<string, string> GetAvailableBrowserVersionString { get; set; } =
            browserExecutableFolder => CoreWebView2Environment.GetAvailableBrowserVersionString(browserExecutableFolder);
    }

    #endregion
}
