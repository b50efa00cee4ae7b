/*
 * Contract for an error banner control. It exposes two button captions and a message, and raises
 * refresh, close and copy-to-clipboard requests to its host.
 */
using System;
using System.Windows.Forms;

namespace iwForms
{
  public interface IUserControlErrorBanner
  {
    Control AsControl();
    string RefreshButtonCaption
    {
      get;
      set;
    }
    string CopyClipboardButtonCaption
    {
      get;
      set;
    }
    string ErrorBannerMessage
    {
      get;
      set;
    }

    event EventHandler RequestRefresh;
    event EventHandler RequestClose;
    event EventHandler RequestCopyToClipboard;
  }
}
