/*
 * Wraps a WinForms WebBrowser as the inner browser of the base WBrowserControl by overriding its
 * hooks for creation, disposal, navigation, script calls, cookies, page HTML and cache clearing. A
 * derived class must call CreateInnerBrowser first, because the stop, navigate, HTML, zoom and
 * debug-script paths dereference _browser without a null check. Only the URL lookup and script
 * invocation tolerate a missing browser or document. Cookies are written through the native
 * InternetSetCookieEx call with the HttpOnly flag. Several hooks have empty bodies and do nothing
 * here.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using mshtml;
using System.Runtime.InteropServices;
using System.Drawing;
using weldaVo.Utilities;
using weldaVo.Utilities.Browser;

namespace iwForms
{
    public abstract class WWebBrowserControl : WBrowserControl, weldaVo.IWInterfaces.IWWebBrowserControl
    {
        /// <summary>
        /// Shared by every override; it is null until CreateInnerBrowser runs and again after
        /// DisposeInnerBrowser.
        /// </summary>
        protected WebBrowser _browser = null;

        protected void CreateInnerBrowser(string name)
        {
            _browser = new WebBrowser();

            _browser.Location = new Point(0, 0);
            _browser.MinimumSize = new System.Drawing.Size(20, 20);
            // Falls back to "webBrowser1" when the name is null, empty or only whitespace.
            _browser.Name = (string.IsNullOrWhiteSpace(name) ? "webBrowser1" : name);
            _browser.Size = new System.Drawing.Size(780, 444);
            _browser.TabIndex = 0;
        }

        protected override Control GetInnerBrowser()
        {
            return _browser;
        }

        protected override void DisposeInnerBrowser()
        {
            if (_browser != null)
            {
                if (!_browser.IsDisposed)
                {
                    _browser.Dispose();
                }
                // Clearing the field makes a second call do nothing and lets the null-tolerant
                // hooks see that no browser exists.
                _browser = null;
            }
        }

        protected override Uri GetInnerBrowserUrl()
        {
            return (_browser == null ? null : _browser.Url);
        }

        protected override void OnInvokeScript(string scriptName)
        {
            // Does nothing when there is no browser or document, and the script's return value is
            // discarded.
            _browser?.Document?.InvokeScript(scriptName);
        }

        protected override void OnInvokeScript(string scriptName, string param)
        {
            // The single parameter is passed as a one-element argument array.
            _browser?.Document?.InvokeScript(scriptName, new object[] { param });
        }

        protected override void OnStop()
        {
            _browser.Stop();
        }

        protected override void OnNavigate(string url)
        {
            _browser.Navigate(url);
        }
                
        public void AddFireBugLite()
        {
            Log.TraceEnter();
            try
            {
                HtmlDocument doc = _browser.Document;
                // Indexing [0] throws when the page has no HTML element, and that exception is
                // caught and published below instead of propagating.
                doc.GetElementsByTagName("HTML")[0].SetAttribute("Debug", "True");
                HtmlElement firebugDebug = _browser.Document.CreateElement("script");
                firebugDebug.SetAttribute("type", "text/javascript");
                firebugDebug.SetAttribute("src", "https://getfirebug.com/firebug-lite.js#enableTrace");
                doc.Body.AppendChild(firebugDebug);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.ExceptionTypeAll, e);
            }
            Log.TraceExit();
        }
        
        protected override bool OnSetAuthToken(string url, object token)
        {
            // A zero result means failure, so the Win32 error code is logged and false returned;
            // the name argument is null, so the name travels in the data, e.g. token "abc" gives
            // "X-Auth-Token=abc".
            if (NativeMethods.InternetSetCookieEx(url, null, "X-Auth-Token=" + token, 8192/*INTERNET_COOKIE_HTTPONLY*/, 0) == 0)
            { // Failed
                uint error = NativeMethods.GetLastError();
                Log.Debug(string.Format("Unable to set cookie: error code: {0}", error));
                return false;
            }

            return true;
        }

        protected override void OnSetCookie(string url, string name, string value)
        {
            // The native return value is ignored here, so unlike OnSetAuthToken a failed write
            // goes unreported.
            NativeMethods.InternetSetCookieEx(url, name, value, 8192/*INTERNET_COOKIE_HTTPONLY*/, 0);
        }

        protected override string GetDocumentHtml()
        {
            // Yields null when there is no document or body yet.
            return _browser.Document?.Body?.InnerHtml;
        }

        protected override void SetDocumentHtml(string html)
        {
            _browser.DocumentText = html;
        }

        protected void SuppressScriptError()
        {
            // Attaches only when a document window exists, so calling this before a page is loaded
            // has no effect.
            if(_browser.Document?.Window != null)
            {
                _browser.Document.Window.Error += delegate (object o, HtmlElementErrorEventArgs args)
                {
                    //When setting innerHtml with javascript in an interactive page we seems to get some linting errors where the element is supposedly null.
                    //Just supress this...
                    args.Handled = true;
                };
            }
        }
        protected void AdjustZoomFactor()
        {
            try
            {
                // Zoom is applied only above 100, and the value sent is the factor squared over
                // 100, e.g. 150 gives 150 * 150 / 100 = 225.
                if (ZoomFactor > 100)
                {
                    // The ActiveX object is called through late binding, so a missing method or a
                    // failed call surfaces as an exception that is logged.
                    dynamic obj = _browser.ActiveXInstance;
                    obj.ExecWB(63, 2, (ZoomFactor * ZoomFactor / 100), (IntPtr.Zero));
                }
            }
            catch (Exception e)
            {
                Log.Error("zoomFactor Error", e);
            }
        }
        
        protected override void OnResetScripting()
        {
        }


        protected override void OnSetInputParameters(string id, string value)
        {
        }

        protected override void OnCleanupWebPage()
        {
            // Calls a page script named wsCleanup, so the page must define it for anything to
            // happen.
            InvokeScript("wsCleanup");
        }

        protected override void OnRemoveContainingControlReference()
        {
            // Clears both references the browser holds to its parent control.
            ClearField(_browser, "containingControl");
            ClearField(_browser, "reflectParent");
        }

        protected override void OnAllowBrowserDebugging()
        {
        }

        protected override void OnRefresh(string url)
        {
        }

        protected void DeleteUrlFromCache(string url)
        {
            Log.TraceEnter();
            try
            {
                // Initial DeleteUrlEntry is necessary to ensure that the local cache is updated when
                // the user initiates a login in the browser.
                IntPtr ptr = Marshal.StringToHGlobalUni(url);
                NativeMethods.DeleteUrlCacheEntry(ptr);
                Marshal.FreeHGlobal(ptr);
            }
            catch (Exception e)
            {
                Log.Error("Attempt to delete url from cache failed: " + url, e);
            }
            Log.TraceExit();
        }
        protected override void OnClearBrowserCache()
        {
            // Cache clearing is handed entirely to IEWebBrowserCache.
            IEWebBrowserCache.Clear();
        }
    }
}
