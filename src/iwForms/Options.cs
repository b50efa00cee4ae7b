using System.Globalization;

namespace iwForms
{
    /// <summary>
    /// The forms' options.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// The UI locale: the current UI culture, en-US when it has none.
        /// </summary>
        public static string Locale
        {
            get
            {
                var name = CultureInfo.CurrentUICulture.Name;
                return string.IsNullOrEmpty(name) ? "en-US" : name;
            }
        }
    }
}
