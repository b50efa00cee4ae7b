using System;
using System.Globalization;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Conversions of the values the client reads from context items and the registry.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// True with the value as a bool: a bool, a number (not 0 is true) or a text of either;
        /// false with result false otherwise.
        /// </summary>
        public static bool ToBoolean(this object value, out bool result)
        {
            result = false;
            if (value is bool b)
            {
                result = b;
                return true;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
            if (bool.TryParse(text, out result))
            {
                return true;
            }
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
            {
                result = number != 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The format filled with the arguments, numbers and dates written as the invariant culture writes them.
        /// </summary>
        public static string FormatByInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// The pairs as a query string ("?a=1&amp;b=2", values URL-encoded); empty when there are none.
        /// </summary>
        public static string ToQueryString(this System.Collections.Specialized.NameValueCollection values)
        {
            if (values == null || values.Count == 0)
            {
                return string.Empty;
            }
            var pairs = new System.Collections.Generic.List<string>();
            foreach (string name in values.AllKeys)
            {
                foreach (string value in values.GetValues(name) ?? new string[] { null })
                {
                    pairs.Add(name == null ? Uri.EscapeDataString(value ?? string.Empty)
                        : Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty));
                }
            }
            return "?" + string.Join("&", pairs);
        }

        /// <summary>
        /// True with the value as an int (a number or its text); false with result 0 otherwise.
        /// </summary>
        public static bool ToInteger(this object value, out int result)
        {
            result = 0;
            if (value is int i)
            {
                result = i;
                return true;
            }
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }
    }
}
