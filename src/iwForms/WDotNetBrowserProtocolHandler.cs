/*
 * Answers browser requests for custom URL schemes by handing allowed URLs to the operating system
 * through Process.Start and replying with a small JSON status. The allow list comes from
 * Preferences.WorkPane.AllowedCustomProtocols, and "iwl" is accepted whether the list is empty or
 * not.
 */
using weldaVo.Utilities;
using DotNetBrowser.Protocols;
using System;
using System.Net;
using System.Text;

namespace iwForms
{
    public class WDotNetBrowserProtocolHandler : IProtocolHandler
    {
        private const string OKjson = "{ \"message\":\"OK\" }";
        private const string failedJson = "{ \"message\":\"Failed\" }";

        /// <summary>
        /// An allowed URL gets 200 with the OK message even if the launch fails, since CallUrl only
        /// logs errors; a rejected URL gets 404.
        /// </summary>
        public IUrlResponse Handle(IUrlRequest request)
        {
            if (IsAllowedCustomProtocol(request.Url))
            {
                CallUrl(request.Url);
                return new UrlResponse(Encoding.UTF8.GetBytes(OKjson), HttpStatusCode.OK);
            }
            
            return new UrlResponse(Encoding.UTF8.GetBytes(failedJson), HttpStatusCode.NotFound);
        }

        private void CallUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, ex.Message);
            }
        }

        /// <summary>
        /// With an empty list only URLs beginning with "iwl:" pass. Otherwise the scheme is the
        /// text before the first colon, so "mailto:a@b" gives "mailto", which must equal "iwl" or
        /// appear in the list.
        /// </summary>
        private bool IsAllowedCustomProtocol(string url)
        {
            if (Preferences.WorkPane.AllowedCustomProtocols.Count == 0)
            {
                return url.StartsWith("iwl:");
            }
            
            var urlPrefix = GetUrlPrefix(url);
            return urlPrefix == "iwl" || Preferences.WorkPane.AllowedCustomProtocols.Contains(urlPrefix);
        }

        /// <summary>
        /// A URL without any colon is returned whole as its prefix.
        /// </summary>
        private string GetUrlPrefix(string url)
        {
            var idx = url.IndexOf(":", StringComparison.InvariantCulture);
            
            if (idx == -1)
            {
                return url;
            }

            return url.Substring(0, idx);
        }
    }
}
