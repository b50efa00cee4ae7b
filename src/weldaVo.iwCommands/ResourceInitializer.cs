namespace weldaVo.iwCommands
{
    /// <summary>
    /// It used to initialize the locale culture info
    /// </summary>
    public static class ResourceInitializer
    {
        /// <summary>
        /// Only replaces the culture when a custom UI culture is set; otherwise both resource
        /// classes keep their current culture, which is typically the thread's UI culture.
        /// </summary>
        public static void InitializeLocale()
        {
            // update culture 
            if (weldaVo.Utilities.Locale.CustomUICulture != null)
            {
                weldaVo.Common.Properties.LocalizableResources.Culture = weldaVo.Utilities.Locale.CustomUICulture;
                weldaVo.iwCommands.Properties.Resources.Culture = weldaVo.Utilities.Locale.CustomUICulture;
            }
        }
    }
}
