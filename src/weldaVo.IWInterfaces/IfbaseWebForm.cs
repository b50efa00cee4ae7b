using System.Drawing;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A dialog that shows a page of the server's web application: the page's route and query
    /// parameters, and the dialog's caption, size and place.
    /// </summary>
    public interface IfbaseWebForm
    {
        string FormText { get; set; }

        /// <summary>
        /// The page's path under the server's address, such as "/work/dialogs/versions/".
        /// </summary>
        string Route { get; set; }

        /// <summary>
        /// Adds a query parameter to the page's address; an empty value is left out.
        /// </summary>
        void AddURLParameter(string name, string value);

        Size FormClientSize { get; set; }

        Size FormSize { get; set; }

        Point FormLocation { get; set; }

        /// <summary>
        /// False to prepare the dialog without showing it or loading the page.
        /// </summary>
        bool UIMode { get; set; }

        /// <summary>
        /// True to show the dialog while its page is still loading.
        /// </summary>
        bool ShowFormWhilePageLoading { get; set; }
    }
}
