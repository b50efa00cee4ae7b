using System;

namespace weldaVo.Utilities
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

        /// <summary>
        /// The URL without its scheme and trailing slash ("host:port/path"); with hostOnly just
        /// the host and port, which is how a server is named (its display name). A text that is
        /// no absolute URL is returned trimmed, an empty one as an empty string.
        /// </summary>
        public static string GetRelativeUrl(string url, bool hostOnly)
        {
            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;
            url = url.Trim();
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Authority))
                return url.TrimEnd('/');
            return hostOnly ? uri.Authority : (uri.Authority + uri.AbsolutePath).TrimEnd('/');
        }

        /// <summary>
        /// The local path as a file: URI ("file:///home/ann/Memo.docx"); empty for no path.
        /// </summary>
        public static string GetUriFormattedPath(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri;
        }
    }
}
