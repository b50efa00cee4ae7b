using System.Threading.Tasks;
using weldaVo.IWInterfaces;

namespace iwForms
{
    /// <summary>
    /// A browser control on WebView2, which can read the HTML of its page once the page settled.
    /// </summary>
    public interface IWorkWebView2Control : IWBrowserControl
    {
        Task<string> GetDocumentHtmlAsync();
    }
}
