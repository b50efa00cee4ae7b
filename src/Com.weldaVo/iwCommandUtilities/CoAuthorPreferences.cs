using weldaVo.iwObjects;
using System;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Nothing is cached here; each property read goes back to the server options, so a changed
    /// setting takes effect on the next read.
    /// </summary>
    public static class CoAuthorPreferences
    {
        private const int USER_LOOKUP_MAX_RESULTS_DEFAULT_VALUE = 25;

        /// <summary>
        /// Gets the user lookup max results value.
        /// </summary>
        public static int UserLookupMaxResults => GetUserLookupMaxResults();

        /// <summary>
        /// Gets the user look up allow log on value.
        /// </summary>
        public static bool UserLookUpAllowLogOn => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "coauthoring", "UserLookupActiveUsers", true);

        /// <summary>
        /// Gets the user lookup max results value
        /// </summary>
        /// <returns>An <see cref="Int32"/> depicting the value for the option set in options.</returns>
        private static int GetUserLookupMaxResults()
        {
            // Passing -1 as the fallback folds "unset" into the same path as an invalid entry, so
            // the check below handles both. Zero or any negative stored value also becomes 25.
            int userLookupMaxResults = WOptionsManager.GetOptionValueAsInt(WServerMgr.Instance.Options, "coauthoring", "UserLookupMaxResults", -1);
            // If no value or not a valid value is set, set it as user look up default value.
            if(userLookupMaxResults <= 0)
            { 
                return USER_LOOKUP_MAX_RESULTS_DEFAULT_VALUE;
            } 

            return userLookupMaxResults;
        }
    }
}
