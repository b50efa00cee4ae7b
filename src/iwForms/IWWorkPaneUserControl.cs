/*
 * Contract for a disposable work pane control that hosts a browser. Callers place it in a parent's
 * Controls, show a page or raw HTML with a token, call script functions, and read attachments and
 * load state. Teardown goes through UnInitialize or DisposeAndClearBrowserCache, and
 * WWorkPaneUserControl implements the contract.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace iwForms
{
  public interface IWWorkPaneUserControl : IDisposable
  {
    event EventHandler OnRepairControl;
    event EventHandler<string> ReceivedMessage;

    List<string> Attachments { get; }
    bool DocumentLoaded { get; }
    int Height { get; set; }
    int Width { get; set; }

    void AddToControls(Control.ControlCollection controls);
    void CallJavascriptFunction(string object_name, string method);
    void CallJavascriptFunction(string object_name, string method, string param);
    void DisposeAndClearBrowserCache();
    string GetURL();
    void OnRefreshToken(string url, string token);
    void RemoveFromControls(Control.ControlCollection controls);
    void SetFocus();
    void SetFocus(bool bFocussed);
    void ShowHtml(string sHTML);
    void ShowPage(string sURL, string strToken);
    void UnInitialize();
  }
}
