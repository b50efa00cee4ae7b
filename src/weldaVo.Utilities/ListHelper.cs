using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Conversions between the lists COM callers hand over (ArrayList, arrays) and the string
    /// lists the code works with.
    /// </summary>
    public static class ListHelper
    {
        /// <summary>
        /// The strings as an ArrayList; null for null.
        /// </summary>
        public static ArrayList ConvertStringListToArrayList(object list)
        {
            List<string> strings = ConvertArrayListToStringList(list);
            return strings == null ? null : new ArrayList(strings);
        }

        /// <summary>
        /// The items of a list (ArrayList, array, List) as strings, empty items left out; a single
        /// string is a comma-separated list. Null for null.
        /// </summary>
        public static List<string> ConvertArrayListToStringList(object list)
        {
            IEnumerable items;
            if (list == null)
                return null;
            if (list is string text)
                items = text.Split(',');
            else if (list is IEnumerable enumerable)
                items = enumerable;
            else
                items = new[] { list };
            return items.Cast<object>()
                .Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)?.Trim())
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList();
        }
    }
}
