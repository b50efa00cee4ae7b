/*
 * Contract for a DotNetBrowser-based control. It exposes the underlying Browser, its URL, disposal
 * and load state, Control-key state and an optional zoom level. Callers attach or detach handlers
 * with Hook and Unhook, set focus, clear the network delegate and install a popup handler.
 * Loading, scripting-context, console and drag-and-drop notifications use DotNetBrowser's own
 * handler delegates, and the crash notification uses the program's BrowserCrashedEventHandler.
 */
using DotNetBrowser;
using System.Windows.Forms;

namespace iwForms
{
  public interface IWDotNetBrowser
  {
    Browser BrowserView
    {
      get;
    }
    bool IsBrowserDisposed
    {
      get;
    }
    string BrowserURL
    {
      get;
    }
    bool IsControlKeyDown
    {
      get;
    }

    Control AsControl();
    void DisposeBrowser();
    void Hook();
    void Unhook();
    string ControlName
    {
      get;
    }
    void SetFocus(bool bFocus);
    void ClearNetworkDelegate();
    bool DocumentLoaded
    {
      get;
    }
    double? ZoomLevel
    {
      get;
      set;
    }

    void SetPopupHandler(DotNetBrowser.PopupHandler oHandler);

    event DotNetBrowser.Events.StartLoadingFrameHandler Navigating;
    event DotNetBrowser.Events.ProvisionalLoadingFrameHandler Navigated;
    event DotNetBrowser.Events.FinishLoadingFrameHandler DocumentCompleted;
    event DotNetBrowser.Events.FailLoadingFrameHandler NavigateError;
    event DotNetBrowser.Events.ScriptContextCreatedHandler ScriptingEnabled;
    event DotNetBrowser.Events.ScriptContextDestroyedHandler ScriptingDisabled;
    event DotNetBrowser.Events.ConsoleMessageHandler ConsoleMessageLog;
    event DotNetBrowser.Events.DragDropHandler BrowserDragEnter;
    event DotNetBrowser.Events.DragDropHandler BrowserDropEvent;
    event Events.WDotNetBrowser.BrowserCrashedEventHandler OnBrowserCrash;
  }
}
