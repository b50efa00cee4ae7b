/*
 * Hosts a browser control inside a docked work pane and forwards calls and events between the
 * pane's users and that browser. Construction first tries to check out a preloaded browser and
 * otherwise creates a fresh one, then hooks browser events and adds the browser to this control's
 * Controls. ShowPage converts URL query pairs into JSON input parameters, switches on health
 * checking, and either reloads a matching preloaded page or navigates. Browser errors raise a
 * lazily created error banner, and refresh requests close it and raise OnRepairControl on the UI
 * thread. UnInitialize unhooks, uninitializes and disposes the browser and clears the reference.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace iwForms
{
  public class WWorkPaneUserControl : UserControl,
    IWWorkPaneUserControl
  {
    #region Private Members

    /// <summary>
    /// Set to true once Browser_ScriptingEnabled has registered this control as the popup handler,
    /// so registration happens at most once.
    /// </summary>
    protected bool PopupHandlerSet
    {
      get; set;
    }

    /// <summary>
    /// The hosted browser. It is null when the created control is not an IWorkPaneBrowserControl
    /// and after UnInitialize, so most members check it or use null-conditional calls.
    /// </summary>
    protected IWorkPaneBrowserControl BrowserControl
    {
      get; set;
    }

    /// <summary>
    /// URL of the page the checked-out preloaded browser already holds. The first ShowPage consumes
    /// it and clears it.
    /// </summary>
    protected string PreloadedUrl
    {
      get; set;
    }

    /// <summary>
    /// Created on demand by ShowErrorBanner and disposed and set to null by CloseErrorBanner, so
    /// null means no banner is shown.
    /// </summary>
    protected IWFilePickerErrorBannerControl ErrorBanner
    {
      get;
      set;
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Re-raised from the browser control's ReceivedMessage, keeping the original sender.
    /// </summary>
    public event EventHandler<string> ReceivedMessage;
    /// <summary>
    /// Raised on the UI thread after any error banner is closed, whenever the browser or the banner
    /// requests a refresh.
    /// </summary>
    public event EventHandler OnRepairControl;

    #endregion

    #region Constructors

    public WWorkPaneUserControl(IWWeldaVoServer server, int nWidth,
      int nHeight, IntPtr hExplorerHandle, bool checkPreloader) :
      base()
    {
      OnConstruct(server, nWidth, nHeight, hExplorerHandle, checkPreloader);
    }

    /// <summary>
    /// A preloader checkout is tried only when checkPreloader is true. Any exception there is
    /// logged and treated as no checkout, so a fresh browser is created instead.
    /// </summary>
    private void OnConstruct(IWWeldaVoServer server, int nWidth,
      int nHeight, IntPtr hExplorerHandle, bool checkPreloader)
    {
      IWBrowserControl oControl = null;
      // NOTE: workpane does not integrate based on the server version
      //   also to reduce upgrade issues, we want to always use the same browser

      if (checkPreloader)
      {
        try
        {
          // Each null-conditional step returns null when an instance, preloader or checkout is
          // missing, and that also leads to the fresh-browser path below.
          var checkout =
            WBrowserPreloaders.Instance?.GetPreloader(
              EBrowserPreloaderTypes.WorkPaneHost)?.CheckoutBrowser(
                server?.RestHostUrl, server?.Token);
          if (checkout is not null)
          {
            oControl = checkout.BrowserControl;
            if (oControl is not null)
            {
              // remember the preloaded url for deciding
              //   if it can be reused on show page
              PreloadedUrl = checkout.PreloadedUrl;
            }
          }
        }
        catch (Exception ex)
        {
          Log.PublishException(
            ExceptionType.WExtensionExceptionType, ex,
            "re-use preloaded browser control");
        }
      }

      if (oControl is null)
      {
        if (server is not null)
        {
          // to save resource, only bother to check capability
          //  when not reusing preloaded browser control
          server.CompatibilityChecker.IsCapabilityAvailable(weldaVo.IWInterfaces.EnumCapability.WorkPaneViolationReporting);
        }

        // create a new browser control any way
        oControl = WBrowserControlFactory.CreateWorkPaneBrowser();
      }

      // If the control does not implement IWorkPaneBrowserControl, BrowserControl becomes null and
      // Hook wires only VisibleChanged.
      BrowserControl = oControl as IWorkPaneBrowserControl;

      Initialize(nWidth, nHeight);
    }

    /// <summary>
    /// Convenience overload that always tries the preloader first.
    /// </summary>
    public static IWWorkPaneUserControl CreateWorkPaneUserControl(
      IWWeldaVoServer server, int nWidth, int nHeight,
      IntPtr hExplorerHandle)
    {
      return CreateWorkPaneUserControl(server, nWidth, nHeight,
        hExplorerHandle, true);
    }

    public static IWWorkPaneUserControl CreateWorkPaneUserControl(
      IWWeldaVoServer server, int nWidth, int nHeight,
      IntPtr hExplorerHandle, bool checkPreloader)
    {
      return new WWorkPaneUserControl(server, nWidth, nHeight, hExplorerHandle,
        checkPreloader);
    }
    /// <summary>
    /// Leaves BrowserControl null and does not call Initialize, so nothing is hooked until a
    /// derived class does so.
    /// </summary>
    protected WWorkPaneUserControl() : base()
    {
    }

    #endregion

    #region Implementation
    /// <summary>
    /// Must run after BrowserControl is assigned, because Hook only wires the browser that is
    /// present at that moment.
    /// </summary>
    protected void Initialize(int nWidth, int nHeight)
    {
      Hook();

      Dock = DockStyle.Fill;
      AccessibleName = weldaVo.Common.Properties.LocalizableResources.labelFilingTaskPane;
    }

    /// <summary>
    /// Failures to add this control to the parent collection are logged and not rethrown.
    /// </summary>
    public void AddToControls(Control.ControlCollection controls)
    {
      try
      {
        controls.Add(this);
      }
      catch (Exception e)
      {
        Log.PublishException(ExceptionType.WExtensionExceptionType, e, "AddToControls");
      }
    }

    public void RemoveFromControls(Control.ControlCollection controls)
    {
      try
      {
        controls.Remove(this);
      }
      catch (Exception e)
      {
        Log.PublishException(ExceptionType.WExtensionExceptionType, e, "RemoveFromControls");
      }
    }

    /// <summary>
    /// Runs the method through InvokeScript, and does nothing when there is no IWBrowserControl.
    /// </summary>
    public virtual void CallJavascriptFunction(
      string object_name, string method)
    {
      (BrowserControl as IWBrowserControl)?.InvokeScript(method);
    }

    public virtual void CallJavascriptFunction(
      string object_name, string method, string param)
    {
      (BrowserControl as IWBrowserControl)?.InvokeScript(method, param);
    }

    /// <summary>
    /// Returns null when there is no browser or it has no Url.
    /// </summary>
    public virtual string GetURL()
    {
      return (BrowserControl as IWBrowserControl)?.Url?.ToString();
    }

    private void Hook()
    {
      VisibleChanged += WWorkPaneUserControl_VisibleChanged;
      if (BrowserControl is not null)
      {
        BrowserControl.OnScriptingEnabled += Browser_ScriptingEnabled;
        BrowserControl.ReceivedMessage += OnReceivedMessage;

        // This exception is not caught, so a browser lacking IWBrowserControl makes construction
        // fail.
        if (BrowserControl is not IWBrowserControl oIWBrowser)
          throw new InvalidCastException("casting to IWBrowserControl");
        oIWBrowser.OnRequestRefresh += Browser_OnRequestRefresh;
        oIWBrowser.OnInternalError += Browser_OnInternalError;
        oIWBrowser.OnFalseAlarm += Browser_OnFalseAlarm;

        // The browser is placed in this control's Controls before its own Hook runs.
        oIWBrowser.AddToControls(Controls);
        oIWBrowser.Hook();
      }
    }

    /// <summary>
    /// Hiding the pane closes any error banner; failures are only logged.
    /// </summary>
    private void WWorkPaneUserControl_VisibleChanged(object sender, EventArgs e)
    {
      try
      {
        if (!Visible)
          CloseErrorBanner();
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.WExtensionExceptionType, ex);
      }
    }

    /// <summary>
    /// The browser reports that an earlier error was not real, so any shown banner is removed.
    /// </summary>
    private void Browser_OnFalseAlarm(object sender, EventArgs e)
    {
      Log.Info($"detected false alarm, close error banner if visible");
      CloseErrorBanner();
    }

    private void Browser_OnInternalError(object sender, string e)
    {
      ShowErrorBanner(e);
    }

    private void Browser_OnRequestRefresh(object sender, EventArgs e)
    {
      InvokeRepairControl();
    }

    /// <summary>
    /// Mirrors Hook in reverse order: the browser is removed from Controls before its events are
    /// detached. VisibleChanged stays subscribed.
    /// </summary>
    private void UnHook()
    {
      if (BrowserControl is not null)
      {
        BrowserControl.OnScriptingEnabled -= Browser_ScriptingEnabled;
        BrowserControl.ReceivedMessage -= OnReceivedMessage;

        if (BrowserControl is not IWBrowserControl oIWBrowser)
          throw new InvalidCastException("casting to IWBrowserControl");
        oIWBrowser.RemoveFromControls(Controls);
        oIWBrowser.OnRequestRefresh -= Browser_OnRequestRefresh;
        oIWBrowser.OnInternalError -= Browser_OnInternalError;
        oIWBrowser.OnFalseAlarm -= Browser_OnFalseAlarm;
      }
    }

    /// <summary>
    /// After this runs, BrowserControl is null, so later calls mostly become no-ops. Exceptions are
    /// logged, not rethrown.
    /// </summary>
    public void UnInitialize()
    {
      try
      {
        Log.Debug("unhook and dispose browser control");
        UnHook();

        if (BrowserControl is not null)
        {
          BrowserControl.UnInitialize();
          (BrowserControl as IWBrowserControl).Dispose();
          BrowserControl = null;
        }
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.WExtensionExceptionType, ex, "UnInitialize");
      }
    }

    /// <summary>
    /// False when there is no browser.
    /// </summary>
    public virtual bool DocumentLoaded
    {
      get
      {
        return BrowserControl?.DocumentLoaded == true;
      }
    }

    public void ShowHtml(string sHTML)
    {
      if (BrowserControl is not null)
        (BrowserControl as IWBrowserControl).DocumentHtml = sHTML;
    }

    /// <summary>
    /// Does nothing without an IWBrowserControl. The decision between reloading and navigating
    /// depends on both the query and the preloaded URL.
    /// </summary>
    public virtual void ShowPage(string sURL, string strToken)
    {
      IWBrowserControl oControl = BrowserControl as IWBrowserControl;
      if (oControl is null)
        return;

      bool bReload = false;

      // Throws for a null, relative or malformed URL, before any state changes.
      var uri = new Uri(sURL);
      if (!string.IsNullOrEmpty(uri.Query))
      {
        var list = new NameValueCollection();
        // For "?a=1&b=2&flag&x=y=z", only a=1 and b=2 are kept; entries without exactly one '='
        // are dropped, and values are not decoded here.
        var pairs = uri.Query.TrimStart(new char[] { '?' }).Split(new char[] { '&' });
        foreach (var pair in pairs)
        {
          var item = pair.Split(new char[] { '=' });
          if (item is not null && item.Length == 2)
            list.Add(item[0], item[1]);
        }

        // Derived classes can replace the parameter object; the default wraps the pairs in
        // WorkPaneInputParameters.
        var parameters = CreateInputParameters(list);
        var json = string.Empty;

        json = JsonConvert.SerializeObject(parameters);

        // bReload is true only when the URL had a query and serialization produced text.
        if (!string.IsNullOrEmpty(json))
        {
          bReload = true;
          oControl.InputParameters = json;
        }
      }

      bool reuse = false;
      if (!string.IsNullOrEmpty(PreloadedUrl))
      {
        var preloaded = new Uri(PreloadedUrl);
        if (preloaded.Scheme.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase) &&
          preloaded.Host.Equals(uri.Host, StringComparison.InvariantCultureIgnoreCase) &&
          preloaded.GetLeftPart(UriPartial.Path).Equals(uri.GetLeftPart(UriPartial.Path), StringComparison.InvariantCultureIgnoreCase))
        {
          reuse = true;
        }
        // Cleared whether or not it matched, so only the first ShowPage after construction can
        // reuse the preloaded content.
        PreloadedUrl = string.Empty;
      }

      // Runs before any navigation and closes any current error banner.
      EnableHealthChecking(oControl, sURL);

      // Both conditions must hold. A matching URL without a query still navigates, because there
      // are no new input parameters to reload.
      if (reuse && bReload)
      {
        // we can reload the preloaded content, but we need to set the auth token first
        oControl.SetAuthToken(sURL, strToken);
        oControl.ReloadInputParameters();
        return;

      }
      // if this is a differnt URL, navigate
      oControl.SetAuthToken(sURL, strToken);
      oControl.Navigate(sURL);
    }

    /// <summary>
    /// Uses full app health checking when the server found for the URL has the violation reporting
    /// capability, and the basic level when it lacks it or no server matches.
    /// </summary>
    private void EnableHealthChecking(IWBrowserControl oControl, string url)
    {
      CloseErrorBanner();

      var server = WGlobals.ServerManager.GetServerByUrl(url);
      EnableHealthChecking(oControl,
        server?.CompatibilityChecker.IsCapabilityAvailable(EnumCapability.WorkPaneViolationReporting) == true ?
          EBrowserHealthCheckingLevel.WorkPaneAppHealth :
          EBrowserHealthCheckingLevel.WorkPaneAppHealthBasicOnly);
    }

    /// <summary>
    /// Virtual so derived panes can change how the chosen level is applied.
    /// </summary>
    protected virtual void EnableHealthChecking(IWBrowserControl oControl,
      EBrowserHealthCheckingLevel level)
    {
      oControl.EanbleHealthChecking(level);
    }

    protected virtual object CreateInputParameters(NameValueCollection nvList)
    {
      return new WorkPaneInputParameters(nvList);
    }

    public void SetFocus()
    {
      SetFocus(true);
    }

    /// <summary>
    /// Does nothing when there is no browser.
    /// </summary>
    public void SetFocus(bool bFocussed)
    {
      BrowserControl?.SetFocus(bFocussed);
    }



    /// <summary>
    /// Returns a new empty list on each call when there is no browser.
    /// </summary>
    public List<string> Attachments
    {
      get
      {
        if (BrowserControl is not null)
          return BrowserControl.GetAttachments();
        else
          return [];
      }
    }

    private void OnReceivedMessage(object sender, string message)
    {
      ReceivedMessage?.Invoke(sender, message);
    }

    /// <summary>
    /// Passes this control to SetPopupHandler the first time script becomes available, then
    /// unsubscribes, so this runs at most once per hook.
    /// </summary>
    private void Browser_ScriptingEnabled(object sender, EventArgs e)
    {
      if (!PopupHandlerSet)
      {
        if (BrowserControl is not null)
          BrowserControl.SetPopupHandler(this);
        PopupHandlerSet = true;
      }

      if (BrowserControl is not null)
        BrowserControl.OnScriptingEnabled -= Browser_ScriptingEnabled;
    }

    /// <summary>
    /// Invoke is synchronous, so when called off the UI thread this waits until the banner is
    /// closed and handlers have run.
    /// </summary>
    private void InvokeRepairControl()
    {
      if (InvokeRequired)
      {
        Invoke(new Action(() => { InvokeRepairControl(); }));
        return;
      }
      CloseErrorBanner();

      OnRepairControl?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Like ShowPage it parses query pairs into input parameters, but it always refreshes in place
    /// instead of navigating or reusing preloaded content.
    /// </summary>
    public void OnRefreshToken(string url, string token)
    {
      Log.TraceEnter();

      var oControl = BrowserControl as IWBrowserControl;
      if (oControl is null)
      {
        Log.TraceExit("object does not support IWBrowserControl");
        return;
      }

      var uri = new Uri(url);
      // Without a query there are no parameters to send, so nothing is refreshed.
      if (string.IsNullOrEmpty(uri.Query))
      {
        Log.TraceExit("empty query in url - " + url);
        return;
      }

      var list = new System.Collections.Specialized.NameValueCollection();
      var pairs = uri.Query.TrimStart(new char[] { '?' }).Split(new char[] { '&' });
      foreach (var pair in pairs)
      {
        var item = pair.Split(new char[] { '=' });
        if (item is not null && item.Length == 2)
          list.Add(item[0], item[1]);
      }

      // If the query already had a restored key, NameValueCollection appends to it; for example,
      // restored=true becomes "true,false".
      list.Add("restored", "false");

      var parameters = CreateInputParameters(list);
      var json = string.Empty;

      json = JsonConvert.SerializeObject(parameters);

      if (!string.IsNullOrEmpty(json))
      {
        oControl.InputParameters = json;
        oControl.SetAuthToken(url, token);
        // The token is set before Refresh so the refreshed request carries it.
        oControl.Refresh(url);
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Marshals to the UI thread. Reason and URL are recorded only when the banner is created, so a
    /// later error while it exists keeps the first reason.
    /// </summary>
    protected virtual void ShowErrorBanner(string error)
    {
      if (InvokeRequired)
      {
        Invoke(new Action(() => { ShowErrorBanner(error); }));
        return;
      }

      if (ErrorBanner is null)
      {
        ErrorBanner = WBrowserControlFactory.CreatePaneErrorBanner();
        ErrorBanner.Reason = error;
        ErrorBanner.FilePickerUrl = GetURL();
        ErrorBanner.FilePickerClassName = GetType().Name;
        ErrorBanner.RequestRefresh += ErrorBanner_RequestRefresh;
        ErrorBanner.RequestClose += ErrorBanner_RequestClose;
      }

      Log.Info($"show work pane error banner");
      // Runs on every call, including when the banner already exists.
      ErrorBanner.AddToControls(Controls);
    }

    /// <summary>
    /// Hands the repair off to IWorkTask.Run_Async instead of running it inside the banner's event;
    /// InvokeRepairControl marshals back to the UI thread itself.
    /// </summary>
    private void ErrorBanner_RequestRefresh(object sender, EventArgs e)
    {
      IWorkTask.Run_Async(new Action(() => { InvokeRepairControl(); }));
    }

    private void ErrorBanner_RequestClose(object sender, EventArgs e)
    {
      IWorkTask.Run_Async(new Action(() => { CloseErrorBanner(); }));

    }

    /// <summary>
    /// Safe to call repeatedly: when no banner exists it only marshals to the UI thread and
    /// returns.
    /// </summary>
    protected virtual void CloseErrorBanner()
    {
      if (InvokeRequired)
      {
        Invoke(new Action(() => { CloseErrorBanner(); }));
        return;
      }

      if (ErrorBanner is not null)
      {
        try
        {
          SuspendLayout();
          // Events are detached before disposal so a disposed banner cannot call back into this
          // control.
          ErrorBanner.RequestRefresh -= ErrorBanner_RequestRefresh;
          ErrorBanner.RequestClose -= ErrorBanner_RequestClose;
          ErrorBanner.RemoveFromControls(Controls);
          ErrorBanner.Dispose();
          ErrorBanner = null;
          ResumeLayout();
        }
        catch (Exception ex)
        {
          Log.PublishException(ExceptionType.WExtensionExceptionType, ex);
        }
      }
    }

    /// <summary>
    /// Tears down the browser, optionally resets its data folder, and disposes this control. Any
    /// exception is logged and stops the remaining steps.
    /// </summary>
    public void DisposeAndClearBrowserCache()
    {
      try
      {
        // Queried before UnInitialize, because UnInitialize sets BrowserControl to null. If it is
        // already null, this throws and the catch logs it.
        var allow = BrowserControl.AllowBrowserDataFolderReset(out string id);
        UnInitialize();
        if (allow)
        {
          Log.Debug("reset work pane browser data folder, id: " + id);
          WBrowserControlFactory.ResetWorkPaneBrowserDataFolder(id);
        }

        base.Dispose();
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.WExtensionExceptionType, ex);
      }
    }

    #endregion

    /// <summary>
    /// The explicit interface members forward to the inherited Control sizes.
    /// </summary>
    int IWWorkPaneUserControl.Height
    {
      get => Height;

      set => Height = value;
    }

    int IWWorkPaneUserControl.Width
    {
      get => Width;

      set => Width = value;
    }
  }
}
