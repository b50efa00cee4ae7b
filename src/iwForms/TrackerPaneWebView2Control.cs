/*
 * A work pane browser control that creates its inner browser under the fixed caller ID "tracker",
 * then restores the saved pane zoom.
 */
namespace iwForms
{
    public class TrackerPaneWebView2Control : WorkPaneWebView2BrowserControl
    {
        private const string BROWSER_CALLER_ID = "tracker";

        public TrackerPaneWebView2Control()
        {
            CreateInnerBrowser(BROWSER_CALLER_ID);

            //Pane is created, restore zoom factor
            RestoreZoomFactor();
        }
    }
}
