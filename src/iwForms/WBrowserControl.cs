/*
 * Abstract base for an embedded browser wrapper. Most public operations forward to a protected
 * abstract or virtual On* hook that a concrete browser implements, logging entry and exit and
 * catching any exception so the caller does not see it. Url, DocumentHtml, InputParameters and
 * OutputParameters forward to abstract getters and setters. Concrete classes raise the public
 * events through the protected Invoke* helpers, which likewise log and swallow subscriber
 * exceptions. AddToControls and RemoveFromControls place the inner browser in a control
 * collection, and Dispose releases it once.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Windows.Forms;

namespace iwForms
{
    public abstract class WBrowserControl : IWBrowserControl, IDisposable
    {
        public bool PatchKeyboardFocus { get; set; }

        /// <summary>
        /// Concrete browsers supply the document HTML and the input and output parameter strings.
        /// The public properties below only forward to these methods.
        /// </summary>
        protected abstract String GetDocumentHtml();
        protected abstract void SetDocumentHtml(String html);

        protected abstract void SetOutputParameters(String value);
        protected abstract String GetOutputParameters();

        protected abstract Uri GetInnerBrowserUrl();

        protected abstract void SetInputParameters(String value);
        protected abstract String GetInputParameters();

        /// <summary>
        /// May return null. Visible handles that case, but the default OnAddToControls and
        /// OnRemoveFromControls then throw, and their wrappers log the exception.
        /// </summary>
        protected abstract Control GetInnerBrowser();

        /// <summary>
        /// The public wrappers of the same name without the On prefix call these hooks. Any
        /// exception the hooks throw is logged, not propagated.
        /// </summary>
        protected abstract void OnHook();
        protected abstract void OnUnhook();
        protected abstract void OnInvokeScript(String scriptName);
        protected abstract void OnInvokeScript(String scriptName, String param);
        protected abstract void OnStop();
        protected abstract void OnNavigate(String url);
        protected abstract void OnResetScripting();
        /// <summary>
        /// The bool result becomes the return value of SetAuthToken.
        /// </summary>
        protected abstract bool OnSetAuthToken(String url, object token);
        protected abstract void OnSetCookie(string url, string name, string value);
        protected abstract void OnSetInputParameters(String id, String value);
        protected abstract void OnCleanupWebPage();
        protected abstract void OnRemoveContainingControlReference();
        protected abstract void OnAllowBrowserDebugging();
        protected abstract void OnRefresh(String url);
        protected abstract void OnClearBrowserCache();
        /// <summary>
        /// Called from Dispose(bool) only on the disposing path.
        /// </summary>
        protected abstract void DisposeInnerBrowser();

        public int ZoomFactor { get; set; } = 100;

        public Uri Url
        {
            // Each read queries the concrete browser, and no value is cached here.
            get { return GetInnerBrowserUrl(); }
        }

        public String OutputParameters
        {
            get { return GetOutputParameters(); }
            set { SetOutputParameters(value); }
        }

        public String DocumentHtml
        {
            get { return GetDocumentHtml(); }
            set { SetDocumentHtml(value); }
        }

        public String InputParameters
        {
            get { return GetInputParameters(); }
            set { SetInputParameters(value); }
        }

        public Boolean Visible
        {
            // Reads false when there is no inner browser, and setting the property then has no
            // effect.
            get { var c = GetInnerBrowser(); return (c == null ? false : c.Visible); }
            set { var c = GetInnerBrowser(); if (c != null) c.Visible = value; }
        }

        public event EventHandler CloseRequestHandler;
        public event EventHandler OnUnauthorized;
        public event EventHandler OnSwitchServer;
        public event EventHandler OnRequestRefresh;
        public event EventHandler<String> OnInternalError;
        public event EventHandler OnFalseAlarm;
        public event WebBrowserNavigatingEventHandler Navigating;
        public event WebBrowserNavigatedEventHandler Navigated;
        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
        public event PreviewKeyDownEventHandler PreviewKeyDown;

        /// <summary>
        /// A throwing subscriber is logged at DEBUG level and not rethrown, so the browser code
        /// that raised the event carries on. Handlers later in the invocation list are skipped for
        /// that raise.
        /// </summary>
        protected void InvokeNavigating(WebBrowserNavigatingEventArgs e)
        {
            try
            {
                Navigating?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeNavigating");
            }
        }
        protected void InvokeNavigated(WebBrowserNavigatedEventArgs e)
        {
            try
            {
                Navigated?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeNavigated");
            }
        }
        protected void InvokeDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                DocumentCompleted?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeDocumentCompleted");
            }
        }
        protected void InvokePreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            try
            {
                PreviewKeyDown?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokePreviewKeyDown");
            }
        }

        protected void InvokeCloseRequested(System.EventArgs e)
        {
            try
            {
                CloseRequestHandler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeCloseRequested");
            }
        }

        protected void InvokeUnauthorized(System.EventArgs e)
        {
            try
            {
                OnUnauthorized?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeUnauthorized");
            }
        }

        protected void InvokeServerSwitched(System.EventArgs e)
        {
            try
            {
                OnSwitchServer?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeServerSwitched");
            }
        }

        protected void InvokeRequestRefresh(System.EventArgs e)
        {
            try
            {
                OnRequestRefresh?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeRequestRefresh");
            }
        }

        /// <summary>
        /// The error text itself is passed as the event argument in place of an EventArgs object.
        /// </summary>
        protected void InvokeInternalError(String error)
        {
            try
            {
                OnInternalError?.Invoke(this, error);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeInternalError");
            }
        }

        protected void InvokeFalseAlarm(System.EventArgs e)
        {
            try
            {
                OnFalseAlarm?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeFalseAlarm");
            }
        }

        /// <summary>
        /// Exceptions from the override are logged rather than thrown, so the control may end up
        /// not added without the caller knowing.
        /// </summary>
        public void AddToControls(Control.ControlCollection controls)
        {
            Log.TraceEnter();
            try
            {
                OnAddToControls(controls);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "AddToControls");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The default adds the inner browser and then makes it visible, so GetInnerBrowser must
        /// return a control here.
        /// </summary>
        protected virtual void OnAddToControls(Control.ControlCollection controls)
        {
            var b = GetInnerBrowser();
            controls.Add(b);
            b.Visible = true;
        }

        public void RemoveFromControls(Control.ControlCollection controls)
        {
            Log.TraceEnter();
            try
            {
                OnRemoveFromControls(controls);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "RemoveFromControls");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The inner browser is hidden first, then removed from the collection. Then the concrete
        /// class drops its reference to the containing control through
        /// RemoveContainingControlReference, which has its own logging and catch.
        /// </summary>
        protected virtual void OnRemoveFromControls(Control.ControlCollection controls)
        {
            var b = GetInnerBrowser();
            b.Visible = false;
            //Ensure the browser has chance to clean-up after removed from controls
            controls.Remove(b);
            RemoveContainingControlReference();
        }

        /// <summary>
        /// Hook and Unhook pass straight to the concrete class. No state here pairs them, so
        /// calling Unhook without a prior Hook is left to the override.
        /// </summary>
        public void Hook()
        {
            Log.TraceEnter();
            try
            {
                OnHook();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "Hook");
            }

            Log.TraceExit();
        }

        public void Unhook()
        {
            Log.TraceEnter();
            try
            {
                OnUnhook();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "Unhook");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Exceptions from OnInvokeScript do not reach the caller. Both overloads log under the
        /// same name, "InvokeScript".
        /// </summary>
        public void InvokeScript(String scriptName)
        {
            Log.TraceEnter();
            try
            {
                OnInvokeScript(scriptName);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeScript");
            }

            Log.TraceExit();
        }
        public void InvokeScript(String scriptName, String param)
        {
            Log.TraceEnter();
            try
            {
                OnInvokeScript(scriptName, param);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "InvokeScript");
            }

            Log.TraceExit();
        }

        public void Stop()
        {
            Log.TraceEnter();
            try
            {
                OnStop();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "Stop");
            }

            Log.TraceExit();
        }

        public void Navigate(String url)
        {
            Log.TraceEnter();
            try
            {
                OnNavigate(url);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "Navigate");
            }

            Log.TraceExit();
        }

        public void ResetScripting()
        {
            Log.TraceEnter();
            try
            {
                OnResetScripting();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "ResetScripting");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns false when the hook throws, and otherwise whatever the concrete class reports.
        /// </summary>
        public bool SetAuthToken(String baseUrl, object token)
        {
            Log.TraceEnter();
            bool result = false;
            try
            {
                result = OnSetAuthToken(baseUrl, token);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "SetAuthToken");
            }

            Log.TraceExit();
            return result;
        }

        public void SetCookie(String baseUrl, string name, string value)
        {
            Log.TraceEnter();
            try
            {
                OnSetCookie(baseUrl, name, value);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "SetCookie");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Virtual, unlike the other wrappers, so a subclass can replace the whole wrapper and not
        /// just OnSetInputParameters.
        /// </summary>
        public virtual void SetInputParameters(String id, String value)
        {
            Log.TraceEnter();
            try
            {
                OnSetInputParameters(id, value);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "SetInputParameters");
            }

            Log.TraceExit();
        }

        public void CleanupWebPage()
        {
            Log.TraceEnter();
            try
            {
                OnCleanupWebPage();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "CleanupWebPage");
            }

            Log.TraceExit();
        }

        public void RemoveContainingControlReference()
        {
            Log.TraceEnter();
            try
            {
                OnRemoveContainingControlReference();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "RemoveContainingControlReference");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sets a named instance field of o to null by reflection. Type.GetField does not return
        /// private fields declared on base types, so the loop walks up BaseType until a match is
        /// found or the hierarchy ends. A null object or an unknown name does nothing, and any
        /// reflection error is swallowed.
        /// </summary>
        protected void ClearField(object o, String name)
        {
            try
            {
                //Try to clear the field. This is recommended by DotNetBrowser which would remove
                //the browser when the wpf hosting control is closed. 
                var type = o?.GetType();
                System.Reflection.FieldInfo fi = null;
                while ((fi == null) && (type != null))
                {
                    fi = type.GetField(name, System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public);
                    type = type.BaseType;
                }

                fi?.SetValue(o, null);
            }
            catch { }
        }

        /// <summary>
        /// Public entry point that re-sends the current input parameters to the page through
        /// OnReloadInputParameters.
        /// </summary>
        public void ReloadInputParameters()
        {
            Log.TraceEnter();
            try
            {
                OnReloadInputParameters();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "ReloadInputParameters");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sends the current InputParameters to the page script wsResetBrowseDialog through the
        /// logged InvokeScript wrapper. The getter is called twice, once to test and once to pass.
        /// Empty parameters only log a warning.
        /// </summary>
        protected virtual void OnReloadInputParameters()
        {
            if (!string.IsNullOrEmpty(InputParameters))
            {
                InvokeScript("wsResetBrowseDialog", InputParameters);
            }
            else
            {
                Log.Warn("ignore page reloading request - empty input parameters");
            }
        }

        public void AllowBrowserDebugging()
        {
            Log.TraceEnter();
            try
            {
                OnAllowBrowserDebugging();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "AllowBrowserDebugging");
            }

            Log.TraceExit();
        }

        public void Refresh(String url)
        {
            Log.TraceEnter();
            try
            {
                OnRefresh(url);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "Refresh");
            }

            Log.TraceExit();
        }

        public void ClearBrowserCache()
        {
            Log.TraceEnter();
            try
            {
                OnClearBrowserCache();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "ClearBrowserCache");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The default does nothing.
        /// </summary>
        public virtual void OnParentClosed()
        {
        }

        public void EanbleHealthChecking(EBrowserHealthCheckingLevel level)
        {
            // The requested level is written into the trace entry. The default
            // OnEnableHealthChecking does nothing, so only a subclass that overrides it acts on
            // the level.
            Log.TraceEnter(String.Format("{0}", level));
            try
            {
                OnEnableHealthChecking(level);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.DEBUG, ex, "EanbleHealthChecking");
            }

            Log.TraceExit();
        }

        #region IDisposable Support

        protected virtual void OnEnableHealthChecking(EBrowserHealthCheckingLevel level)
        {
        }

        /// <summary>
        /// Guards against running cleanup more than once.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// The inner browser is released only on the disposing path. A failure is swallowed and the
        /// object is still marked disposed, so a failed release is not retried.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        DisposeInnerBrowser();
                    }
                    catch { }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // This class declares no finalizer, so SuppressFinalize matters only for a subclass
            // that adds one.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
