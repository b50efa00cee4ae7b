using weldaVo.Utilities;
using System;
using System.Diagnostics;

namespace iwForms
{
    /// <summary>
    /// Decides whether a URL from the web view should be launched by the operating system, and
    /// launches it when allowed.
    /// </summary>
    public class WorkWebView2ProtocolHandler
    {
        /// <summary>
        /// Returns true when the URL's protocol is allowed, even if launching it fails, which is
        /// only logged; otherwise false.
        /// </summary>
        public bool Handle(string url)
        {
            bool urlhandled = false;

            // try to launch the URL with a custom application
            if (IsAllowedCustomProtocol(url))
            {
                CallUrl(url);
                return true;
            }

            return urlhandled;
        }


        private void CallUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.eCatchAll, ex, ex.Message);
            }
        }

        private bool IsAllowedCustomProtocol(string url)
        {
            if (Preferences.WorkPane.AllowedCustomProtocols.Count == 0)
            {
                // With no configured list, only URLs beginning with the exact, case-sensitive
                // "iwl:" are allowed.
                return url.StartsWith("iwl:");
            }

            string prefix = GetUrlPrefix(url);
            // "iwl" stays allowed alongside the configured list; the comparison is exact and
            // case-sensitive.
            return prefix == "iwl" || Preferences.WorkPane.AllowedCustomProtocols.Contains(prefix);
        }

        private string GetUrlPrefix(string url)
        {
            int index = url.IndexOf(":", StringComparison.InvariantCulture);
            if (index == -1)
            {
                // A URL with no colon is used whole, e.g. "iwl:open" gives "iwl" but "open" gives
                // "open".
                return url;
            }
            return url.Substring(0, index);
        }
    }
}
