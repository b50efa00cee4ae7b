using System;

namespace weldaVo.Common.Utilities
{
    /// <summary>
    /// URL helpers.
    /// </summary>
    public static class UrlUtil
    {
        /// <summary>
        /// True for an http or https URL; with absoluteOnly false, a relative URL passes too.
        /// </summary>
        public static bool IsValidURL(string url, bool absoluteOnly)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return !absoluteOnly && Uri.IsWellFormedUriString(url, UriKind.Relative);
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
