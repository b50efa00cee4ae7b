using System;
using System.Linq;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Conversions the profile code shares.
    /// </summary>
    public static class MiscUtility
    {
        /// <summary>
        /// The enum member whose name matches, ignoring case and underscores ("imProfileinuseby"
        /// gives imProfileIn_Use_By); the default value, with a warning, when none matches.
        /// </summary>
        public static T ToEnum<T>(string name) where T : struct
        {
            string wanted = Normalize(name);
            string match = Enum.GetNames(typeof(T)).FirstOrDefault(n => Normalize(n) == wanted);
            if (match == null)
            {
                Log.Warn($"{name} is not a {typeof(T).Name}");
                return default(T);
            }
            return (T)Enum.Parse(typeof(T), match);
        }

        /// <summary>
        /// Restores a string the code keeps hidden under a key. The hidden strings are not part
        /// of this client, so none can be restored: it throws NotSupportedException, which the
        /// callers handle as a failed step.
        /// </summary>
        public static string RestoreString(string key)
        {
            throw new NotSupportedException($"the hidden string {key} is not available");
        }

        private static string Normalize(string name) => (name ?? string.Empty).Replace("_", "").ToLowerInvariant();

        /// <summary>
        /// 0 when the two times are less than two seconds apart (file systems keep times at
        /// different precisions), else 1 when the first is later and -1 when it is earlier. Times
        /// of unspecified kind are taken as local.
        /// </summary>
        public static int IsSameTime(DateTime first, DateTime second)
        {
            TimeSpan difference = first.ToUniversalTime() - second.ToUniversalTime();
            if (Math.Abs(difference.TotalSeconds) < 2)
                return 0;
            return difference > TimeSpan.Zero ? 1 : -1;
        }
    }
}
