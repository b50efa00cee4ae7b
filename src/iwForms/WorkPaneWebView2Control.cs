/*
 * A work pane control whose caller ID is "emm." followed by a static counter that increases per
 * instance, with the first instance getting "emm.1". Unlike its base, it allows a data-folder
 * reset and reports its own caller ID for it.
 */
namespace iwForms
{
    public class WorkPaneWebView2Control : WorkPaneWebView2BrowserControl
    {
        private string BrowserCallerId { get; set; }

        private static int _instance = 0;
        protected static int NextInstance()
        {
            return ++_instance;
        }

        public WorkPaneWebView2Control()
        {
            // new browser caller ID
            BrowserCallerId = $"emm.{NextInstance()}";

            CreateInnerBrowser(BrowserCallerId);

            //Pane is created, restore zoom factor
            RestoreZoomFactor();
        }

        protected override bool OnAllowBrowserDataFolderReset(out string browserCallerId)
        {
            browserCallerId = BrowserCallerId;
            return true;
        }

        public new static void ResetBrowserDataFolder(string callerId)
        {
            WorkWebView2Control.ResetBrowserDataFolder(callerId);
        }
    }
}
