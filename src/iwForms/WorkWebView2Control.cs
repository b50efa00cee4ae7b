/*
 * Builds the helper objects that the other parts of this control use: scripting object, HTML
 * reader, reload context, error handler and health checker.
 */
namespace iwForms
{
    using System.Web;
    using System.Windows.Forms;

    using weldaVo.Utilities;
    using weldaVo.IWInterfaces;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.WinForms;
    
    public partial class WorkWebView2Control : WBrowserControl, IWorkWebView2Control
    {
        #region Public Methods

        public WorkWebView2Control() : base()
        {
            // The logger and capabilities must exist before OnHook, which subscribes to the
            // logger's events only when Logger is non-null.
            JsHandler = new ScriptingObject()
            {
                Logger = new ScriptingLogger(),
                imCapabilities = new Capabilities(),
            };
            DomReader = new DocumentHtmlReader();
            ReloadContext = new PageReloadContext();
            ErrorHandler = new NavErrorHandler();
            HealthChecker = WorkWebView2HealthChecker.CreateInstance();
        }
        
        #endregion
    }
}
