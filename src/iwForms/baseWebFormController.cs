using System;
using System.Windows.Forms;
using DotNetBrowser;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Microsoft.Win32;
using iwZipHttpServer;
using iwForms.Wrappers;
using Microsoft.Web.WebView2.WinForms;

namespace iwForms
{
    /// <summary>
    /// Shared key and close handling for the web-hosted dialogs; one instance tracks whether a
    /// close has already been requested for its form.
    /// </summary>
    public class baseWebFormController
    {
        /// <summary>
        /// Set once a close is queued so repeated Escape presses queue only one Close; cleared by
        /// Reset.
        /// </summary>
        public bool RequestedClosing { get; private set; }

        /// <summary>
        /// handle key down event on IWControl,
        /// handle these key combo in this method instead of in OnPreviewKeyDown or OnKeyDown of the form,
        /// because we need: 
        /// 1) control key combos be passed to browser control;
        /// 2) AND not trigger system sound.
        /// set context be IsInputKey to let IWControl control pass key to browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void KeyDownHandler(object sender, IPreviewKeyDownEventArgsWrapper e, bool closeOnEsc, IWBrowserControl browser1, string startUrl, Form form)
        {
            Log.TraceEnter();
            // Setting IsInputKey hands the key to the browser control instead of letting the form
            // treat it as a dialog key.
            switch (e.KeyCode)
            {
                case Keys.F12:
                    Log.Debug("F12 keypress detected");
                    browser1.AllowBrowserDebugging();
                    e.IsInputKey = true;
                    break;

                case Keys.F5:
                    Log.Debug("F5 keypress detected");
                    // F5 reloads the start URL rather than the current page, so navigation inside
                    // the page is lost.
                    browser1.Refresh(startUrl);
                    e.IsInputKey = true;
                    break;

                case Keys.A:
                case Keys.P:
                case Keys.L:
                case Keys.O:
                case Keys.N:
                    // Only Ctrl combinations are passed through; plain letters fall through
                    // untouched so typing is unaffected.
                    if (e.Control)
                    {
                        e.IsInputKey = true;
                    }
                    break;

                case Keys.Delete:
                    // Ctrl+Shift+Delete clears the browser cache; Delete alone or with one
                    // modifier is left to normal handling.
                    if (e.Control && e.Shift)
                    {
                        browser1.ClearBrowserCache();
                        e.IsInputKey = true;
                    }
                    break;

                case Keys.Escape:
                    // Escape is not marked as an input key, so it closes the form only when the
                    // caller allows it.
                    if (closeOnEsc)
                    {
                        StartFormClose(form);
                    }
                    break;
            }
            Log.TraceExit();
        }

        public void StartFormClose(Form form)
        {
            Log.TraceEnter();
            if (!RequestedClosing)
            {
                try
                {
                    Log.Debug("request to close the form.");
                    // Set before BeginInvoke so a second call made before the close runs is
                    // ignored.
                    RequestedClosing = true;
                    // BeginInvoke defers Close until the key event has returned, so the form is
                    // not closed from inside its own key handler.
                    form.BeginInvoke(new MethodInvoker(form.Close));
                }
                catch (Exception exc)
                {
                    Log.Error("Form.Close error", exc);
                }
            }
            Log.TraceExit();
        }

        public void Reset()
        {
            // Must be called before the same controller drives another close, otherwise
            // StartFormClose does nothing.
            RequestedClosing = false;
        }
    }
}
