/*
 * Limits how often a WebView2 auto-refresh may be requested for each caller id. Once three
 * requests are logged in a window that begins at its first request, further requests are refused
 * until more than 60 seconds have passed since that start. Callers ask CanRequestAutoRefresh and
 * then call LogAutoRefreshRequest when they go ahead; only logging changes the counts. An id that
 * begins with a registered base name followed by a dot is counted under that base name, so
 * dynamically indexed callers share one budget.
 */
using System;
using System.Collections.Generic;

namespace iwForms
{
    public static class WorkWebView2AutoRefreshTracker
    {
        private const int AUTO_REFRESH_REQUEST_INTERVAL_THRESHOLD = 60; // in seconds
        private const int AUTO_REFRESH_REQUEST_COUNT_THRESHOLD = 3;

        /// <summary>
        /// Key   : caller Id
        /// Value : first request date/time, request count
        /// </summary>
        private static Dictionary<string, Tuple<DateTime, int>> _cacheAutoRefreshRequests = new Dictionary<string, Tuple<DateTime, int>>();

        /// <summary>
        /// Lower-cased base names added by RegisterIndexedCallerId. PreprocessCallerId tries them
        /// in the order they were added.
        /// </summary>
        private static List<string> _cacheBaseNames = new List<string>();

        #region test support methods

        internal static void Reset()
        {
            _cacheAutoRefreshRequests.Clear();
            _cacheBaseNames.Clear();
        }

        #endregion

        /// <summary>
        /// Used when a caller generates its callerId dynamically and
        /// wants use the feature of per-callerId auto-refresh
        /// WARNING: Do not call it repeatedly over the same callerId
        /// </summary>
        /// <param name="baseName">The base part of callerId, before the '.' appended to it by IWorkWebView2.</param>
        public static void RegisterIndexedCallerId(string baseName)
        {
            if (string.IsNullOrEmpty(baseName))
            {
                throw new ArgumentNullException(nameof(baseName));
            }

            baseName = baseName.ToLowerInvariant();

            if (!_cacheAutoRefreshRequests.ContainsKey(baseName))
            {
                _cacheBaseNames.Add(baseName.ToLowerInvariant());
            }
        }

        public static bool CanRequestAutoRefresh(string callerId)
        {
            if (string.IsNullOrEmpty(callerId))
            {
                throw new ArgumentNullException(nameof(callerId));
            }

            callerId = PreprocessCallerId(callerId);

            // A request is allowed if the id was never logged, if more than 60 seconds have passed
            // since its window began, or if fewer than 3 requests were logged in that window.
            // Example: the window starts at t=0 and the count is 3. A request at t=30s is refused,
            // and one at t=61s is allowed.
            var b = !_cacheAutoRefreshRequests.ContainsKey(callerId);

            if (!b)
            {
                var t = _cacheAutoRefreshRequests[callerId];

                if ((DateTime.Now - t.Item1).TotalSeconds > AUTO_REFRESH_REQUEST_INTERVAL_THRESHOLD || t.Item2 < AUTO_REFRESH_REQUEST_COUNT_THRESHOLD)
                {
                    b = true;
                }
            }

            return b;
        }

        public static void LogAutoRefreshRequest(string callerId)
        {
            if (string.IsNullOrEmpty(callerId))
            {
                throw new ArgumentNullException(nameof(callerId));
            }

            callerId = PreprocessCallerId(callerId);

            if (_cacheAutoRefreshRequests.ContainsKey(callerId))
            {
                var t = _cacheAutoRefreshRequests[callerId];
                // A request after the window has expired starts a new window with a count of 1.
                // Otherwise the count rises while the start time stays fixed, so the window never
                // slides forward.
                if ((DateTime.Now - t.Item1).TotalSeconds > AUTO_REFRESH_REQUEST_INTERVAL_THRESHOLD)
                {
                    _cacheAutoRefreshRequests[callerId] = new Tuple<DateTime, int>(DateTime.Now, 1);
                }
                else
                {
                    _cacheAutoRefreshRequests[callerId] = new Tuple<DateTime, int>(t.Item1, t.Item2 + 1);
                }
            }
            else
            {
                _cacheAutoRefreshRequests.Add(callerId, new Tuple<DateTime, int>(DateTime.Now, 1));
            }
        }

        /// <summary>
        /// Returns the first registered base name whose value plus "." begins the id. For example,
        /// a registered "chat" maps "chat.2" to "chat". An id that matches no base name is used as
        /// its own key.
        /// </summary>
        private static string PreprocessCallerId(string callerId)
        {
            foreach (var baseName in _cacheBaseNames)
            {
                var s = baseName + ".";
                if (callerId.StartsWith(s))
                {
                    return baseName;
                }
            }

            return callerId;
        }
    }
}
