/*
 * Contract for a browser control wrapped behind the program's own event argument types. Callers
 * navigate, load raw HTML, run script, read the document HTML asynchronously, expose host objects
 * to script, set cookies and the zoom factor, and reset the cache. Hook and Unhook manage
 * subscriptions, while DisposeBrowser and OnParentClosed handle teardown. Navigation, DOM load,
 * resource response, accelerator key, process failure, new window, zoom and console error
 * notifications arrive as Work-prefixed events.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace iwForms
{
  public interface IWorkWebView2
  {
    void DisposeBrowser();
    Uri Source { get; }
    Control AsControl();
    void Navigate(string url);
    bool SetCookie(string name, string value, string domain);
    void StopNavigation();
    void Hook();
    void Unhook();
    void LoadHtml(string htmlContent);
    void ExecuteJavaScript(string script);
    Task<string> GetDocumentHtmlAsync();
    void AddHostObjectToScript(string name, object scriptingObject);
    void ResetBrowserCache();
    void SetZoomFactor(double val);
    void OnParentClosed();
    // Custom events
    event EventHandler<WorkNavigationStartingEventArgs> WorkNavigationStarting;
    event EventHandler<WorkDomContentLoadedEventArgs> WorkDOMContentLoaded;
    event EventHandler<WorkNavigationCompletedEventArgs> WorkNavigationCompleted;
    event EventHandler<WorkWebResourceResponseReceivedEventArgs> WorkWebResourceResponseReceived;
    event EventHandler WorkScriptingReady;
    event EventHandler<WorkAcceleratorKeyPressedEventArgs> WorkAcceleratorKeyPressed;
    event EventHandler<WorkProcessFailedEventArgs> WorkProcessFailed;
    /// <summary>
    /// Frame-level navigation events reuse the same argument types as the top-level navigation
    /// events.
    /// </summary>
    event EventHandler<WorkNavigationCompletedEventArgs> WorkFrameNavigationCompleted;
    event EventHandler<WorkNavigationStartingEventArgs> WorkFrameNavigationStarting;
    event EventHandler<WorkNewWindowRequestedEventArgs> WorkNewWindowRequested;
    event EventHandler<double> WorkZoomFactorChanged;
    event EventHandler<string> WorkConsoleErrorReceived;
  }
}
