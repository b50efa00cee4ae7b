/*
 * Decides what happens when a page in the embedded browser opens a popup. A URL whose query has
 * imInternalWindow=true opens in a new WDotNetBrowserPopupContainer window, with that marker
 * removed from the URL. Other http or https URLs are opened outside the app through Process.Start,
 * and anything else is dropped. Returning null from HandlePopup means no container is provided for
 * the popup.
 */
using weldaVo.Utilities;
using System;
using System.Windows.Forms;
using DotNetBrowser;

namespace iwForms
{
    public class WDotNetBrowserPopupHandler : PopupHandler
    {
        private readonly Control control;

        public WDotNetBrowserPopupHandler(Control control)
        {
            this.control = control;
        }

        public PopupContainer HandlePopup(PopupParams popupParams)
        {
            if (!string.IsNullOrEmpty(popupParams.URL))
            {
                string newUrl;
                if (IsInternalUrl(popupParams.URL, out newUrl))
                {
                    return CreateChildWindow(newUrl);
                }
                // newUrl is the URL without the marker; it is empty when parsing failed, and
                // IsWebUrl then rejects it.
                if (IsWebUrl(newUrl))
                {
                    try
                    {
                        // Launch failures are logged rather than thrown back into the browser.
                        System.Diagnostics.Process.Start(newUrl);
                    }
                    catch (Exception ex)
                    {
                        Log.PublishException(ExceptionType.Error, ex, ex.Message);
                    }
                }
            }
            return null;
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                   (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Uses the control's containing form as parent when there is one, else the control itself.
        /// </summary>
        private PopupContainer CreateChildWindow(string url)
        {
            Form form = control.FindForm();
            if (form != null)
            {
                Log.Debug("Found form");
                return new WDotNetBrowserPopupContainer(form, url);
            }
            Log.Debug("Did not find form");
            return new WDotNetBrowserPopupContainer(control, url);
        }

        private bool IsInternalUrl(string url, out string newUrl)
        {
            bool ret = false;
            newUrl = string.Empty;
            try
            {
                var uri = new Uri(url);
                var queryString = System.Web.HttpUtility.ParseQueryString(uri.Query);
                var val = queryString.Get("imInternalWindow");
                ret = "true".Equals(val?.Trim(), StringComparison.InvariantCultureIgnoreCase);
                if (val != null)
                {
                    queryString.Remove("imInternalWindow");
                }

                newUrl = queryString.ToQueryString();
                var uriBuilder = new UriBuilder(uri);
                uriBuilder.Query = queryString.ToQueryString().TrimStart('?');
                newUrl = uriBuilder.ToString();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, ex.Message);
            }

            return ret;
        }
    }
}
