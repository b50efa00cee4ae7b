/*
 * A WebView2 browser control for work panes. It sorts incoming script messages into internal
 * dialog notifications and messages for subscribers, and it stores the pane's zoom factor in
 * Preferences.WorkPane and restores it from there. Navigations that its protocol handler takes are
 * cancelled before the base sees them. The data-folder reset query defaults to refusal with an
 * empty caller ID, and subclasses can override it to allow a reset.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace iwForms
{
    public class WorkPaneWebView2BrowserControl : WorkWebView2Control, IWorkPaneBrowserControl
    {
        private WorkWebView2ProtocolHandler ProtocolHandler { get; set; } = new WorkWebView2ProtocolHandler();

        protected WorkPaneWebView2BrowserControl()
        {
        }

        #region public properties..
        /// <summary>
        /// Indicate if the document[ready state] is completed.
        /// </summary>
        public new bool DocumentLoaded
        {
            get { return DomReader.DocumentCompleted; }
        }
        #endregion

        public event EventHandler<string> ReceivedMessage;
        public event EventHandler OnScriptingEnabled;

        /// <summary>
        /// Only messages that ProcessInternalMessage does not handle reach ReceivedMessage. A null
        /// event or message is forwarded as null.
        /// </summary>
        protected override void OnReceivedScriptingMessage(ScriptEventArgs e)
        {
            if (!ProcessInternalMessage(e?.Message))
            {
                ReceivedMessage?.Invoke(this, e?.Message);
            }
        }

        /// <summary>
        /// Returns true only for JSON that has a non-empty "type" and a "data" object, where the
        /// type matches a known value in any letter case. For example,
        /// {"type":"DIALOG_RESET_COMPLETE","data":{}} runs OnDialogResetComplete and returns true.
        /// The same message without "data", or any text that is not JSON, returns false and is
        /// forwarded instead.
        /// </summary>
        private bool ProcessInternalMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            JToken obj;
            try
            {
                obj = JToken.Parse(message);
            }
            catch (JsonReaderException)
            {
                return false;
            }
            if (obj == null)
            {
                return false;
            }

            var type = obj.SelectToken("type")?.Value<string>();

            if (string.IsNullOrEmpty(type))
            {
                return false;
            }

            var data = obj.SelectToken("data")?.Value<JObject>();

            if (data == null)
            {
                return false;
            }

            bool handled = false;

            switch (type.ToLowerInvariant())
            {
                case "dialog_loading_complete":
                    OnDialogLoadingComplete();
                    handled = true;
                    break;
                case "dialog_reset_complete":
                    OnDialogResetComplete();
                    handled = true;
                    break;
            }

            return handled;
        }

        #region IWorkPaneBrowserControl Members
        public void SetFocus()
        {
            SetFocus(true);
        }

        public void SetFocus(bool bFocus)
        {
        }

        /// <summary>
        /// OnScriptingEnabled is raised before the base handling runs.
        /// </summary>
        protected override void OnScriptingReady()
        {
            OnScriptingEnabled?.Invoke(this, EventArgs.Empty);
            base.OnScriptingReady();
        }

        public void SetPopupHandler(Control host)
        {
        }

        public List<string> GetAttachments()
        {
            return new List<string>();
        }
        #endregion

        /// <summary>
        /// When the browser process has exited, unhooking and stopping are skipped. Any exception
        /// is logged rather than thrown.
        /// </summary>
        public void UnInitialize()
        {
            try
            {
                if (!ErrorHandler.BrowserProcessExited)
                {
                    Unhook();
                    Stop();
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType._Exception, ex);
            }
        }

        /// <summary>
        /// A URI that the protocol handler accepts cancels the navigation and skips the base
        /// handling.
        /// </summary>
        protected override void OnBrowserNavigating(WorkNavigationStartingEventArgs e)
        {
            if (ProtocolHandler.Handle(e.Uri))
            {
                e.Cancel = true;
                return;
            }

            base.OnBrowserNavigating(e);
        }

        protected override void OnBrowserZoomFactorChanged(double e)
        {
            Preferences.WorkPane.SetZoomFactor(e);
        }

        /// <summary>
        /// Applies the zoom stored by OnBrowserZoomFactorChanged. Nothing happens when Browser is
        /// null, and failures are only logged.
        /// </summary>
        protected void RestoreZoomFactor()
        {
            try
            {
                Browser?.SetZoomFactor(Preferences.WorkPane.GetZoomFactor());
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType._Exception, ex, string.Empty);
            }
        }

        public bool AllowBrowserDataFolderReset(out string browserCallerId)
        {
            return OnAllowBrowserDataFolderReset(out browserCallerId);
        }

        protected virtual bool OnAllowBrowserDataFolderReset(out string browserCallerId)
        {
            browserCallerId = string.Empty;
            return false;
        }
    }
}
