using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// How closely a browser control watches its page: None does not watch; the others raise an
    /// internal error when the page does not start or finish loading in time, and All (Full,
    /// AdvancedChecking, WorkPaneAppHealth) also waits for the page's own loading and reset
    /// notifications.
    /// </summary>
    public enum EBrowserHealthCheckingLevel
    {
        None = 0,
        NoChecking = 0,
        BasicChecking = 1,
        WorkPaneAppHealthBasicOnly = 1,
        All = 2,
        Full = 2,
        AdvancedChecking = 2,
        WorkPaneAppHealth = 2,
        /// <summary>
        /// Load signals only, for a pane that refreshes itself as often as it needs.
        /// </summary>
        EUnlimitedRetry = 3,
    }

    /// <summary>
    /// A browser inside a dialog or a pane, whatever engine draws it: it shows the server's pages
    /// with the session token, passes input parameters to the page and output parameters back, and
    /// raises the page's requests (close, unauthorized, switch server, refresh).
    /// </summary>
    public interface IWBrowserControl : IDisposable
    {
        int ZoomFactor { get; set; }

        Uri Url { get; }

        string InputParameters { get; set; }

        string OutputParameters { get; set; }

        string DocumentHtml { get; set; }

        event EventHandler CloseRequestHandler;
        event EventHandler OnUnauthorized;
        event EventHandler OnSwitchServer;
        event EventHandler OnRequestRefresh;
        event EventHandler<string> OnInternalError;
        event EventHandler OnFalseAlarm;
        event WebBrowserNavigatingEventHandler Navigating;
        event WebBrowserNavigatedEventHandler Navigated;
        event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
        event PreviewKeyDownEventHandler PreviewKeyDown;

        void AddToControls(Control.ControlCollection controls);

        void RemoveFromControls(Control.ControlCollection controls);

        void Hook();

        void Unhook();

        void InvokeScript(string scriptName);

        void InvokeScript(string scriptName, string param);

        void Stop();

        void Navigate(string url);

        void Refresh(string url);

        void ResetScripting();

        bool SetAuthToken(string baseUrl, object token);

        void SetCookie(string baseUrl, string name, string value);

        void ReloadInputParameters();

        void CleanupWebPage();

        void RemoveContainingControlReference();

        void AllowBrowserDebugging();

        void ClearBrowserCache();

        void EanbleHealthChecking(EBrowserHealthCheckingLevel level);
    }

    /// <summary>
    /// A browser control on the WinForms WebBrowser (Internet Explorer) engine.
    /// </summary>
    public interface IWWebBrowserControl : IWBrowserControl
    {
    }

    /// <summary>
    /// The browser of an Office task pane or work pane: the page's messages, its attachments, and
    /// the pane's focus.
    /// </summary>
    public interface IWorkPaneBrowserControl
    {
        event EventHandler<string> ReceivedMessage;

        event EventHandler OnScriptingEnabled;

        bool DocumentLoaded { get; }

        void SetFocus(bool bFocus);

        void SetPopupHandler(Control host);

        List<string> GetAttachments();

        void UnInitialize();

        /// <summary>
        /// True when the browser keeps a data folder of its own, which may then be reset under the
        /// id given.
        /// </summary>
        bool AllowBrowserDataFolderReset(out string browserCallerId);
    }

    /// <summary>
    /// What a task pane page asks its host to do with a document.
    /// </summary>
    public interface IWTaskPanelActionHandler
    {
        void TaskPanelOpen(string documentID);

        void TaskPanelCompare(string documentID, string profile);

        void TaskPanelEditProfile(string profile, string checkout_info, string workspace_info);

        void TaskPanelReplaceClauses(string clauses);

        void TaskPanelNavigate(string start_object);
    }

    /// <summary>
    /// The banner a dialog or pane shows over its browser when the page fails, with refresh, close
    /// and copy-details buttons.
    /// </summary>
    public interface IWFilePickerErrorBannerControl : IDisposable
    {
        string Reason { get; set; }

        string FilePickerUrl { get; set; }

        string FilePickerClassName { get; set; }

        event EventHandler RequestRefresh;

        event EventHandler RequestClose;

        void AddToControls(Control.ControlCollection controls);

        void RemoveFromControls(Control.ControlCollection controls);
    }

    /// <summary>
    /// Watches a WebView2 page's load signals and reports when one does not come in time.
    /// </summary>
    public interface IWorkWebView2HealthChecker : IDisposable
    {
        EBrowserHealthCheckingLevel Level { get; set; }

        /// <summary>
        /// True unless Level is None.
        /// </summary>
        bool Activated { get; }

        event EventHandler<string> Unhealthy;

        event EventHandler FalseAlarm;

        void OnNavigate();

        void OnNavigating();

        void OnNavigated();

        void OnDialogLoadingComplete();

        void OnDialogResetComplete();

        void OnReloadInputParameters();

        void Stop();
    }
}
