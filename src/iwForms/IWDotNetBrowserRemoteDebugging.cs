/*
 * Turns remote debugging on or off and debugs a given Browser.
 */
using DotNetBrowser;

namespace iwForms
{
  public interface IWDotNetBrowserRemoteDebugging
  {
    void Activate();
    void Deactivate();
    void Debug(Browser browser);
  }
}
