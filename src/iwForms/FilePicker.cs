/*
 * Turns a picker URL into a form-properties object and then opens the matching save, open or
 * browse form against the preferred server. ParseUrl creates the properties object from the parsed
 * mode, so its concrete type always matches what ShowForm casts it to. Fields shared by all modes
 * are copied first, then the mode-specific ones. An unrecognised mode gives null properties from
 * ParseUrl and null from ShowForm.
 */
namespace iwForms
{
    using weldaVo.IWInterfaces;
    using weldaVo.iwObjects;

    public static class FilePicker
    {
        public static IWFormReturnResults ShowForm(string sUrl, nint hWnd)
        {
            var properties = ParseUrl(sUrl, out var sMode);

            switch (sMode)
            {
                case "save":
                {
                    return WSaveFormBuilder.ShowForm(WServerMgr.Instance.PreferredServer, properties as IWSaveFormProperties, hWnd);
                }
                case "open":
                {
                    return WOpenFormBuilder.ShowForm(WServerMgr.Instance.PreferredServer, properties as IWOpenFormProperties, hWnd);
                }
                case "browse":
                {
                    return WBrowseFormBuilder.ShowForm(WServerMgr.Instance.PreferredServer, properties, hWnd);
                }
            }

            // Reached for any mode other than save, open or browse, including a null mode, since a
            // null string matches no case.
            return null;
        }

        public static IWBaseFormProperties ParseUrl(string sUrl, out string sMode)
        {
            var data = FilePickerUrlParser.ParseUrl(sUrl);
            // A null result means the mode is unknown; sMode is still set before returning so the
            // caller can see which mode was rejected.
            var properties = GetFormPropertiesObject(data.Mode);
            if (properties == null)
            {
                sMode = data.Mode;
                return null;
            }

            properties.Actions = data.Actions;
            properties.Caption = data.Caption;
            properties.SelectableWObjectType = data.SelectableWObjectType;
            properties.SelectionType = data.SelectionType;
            // These two values are fixed and do not come from the URL: the server list stays
            // hidden and UIMode is always on.
            properties.ShowServerList = false;
            properties.StartingLocation = data.Start;
            properties.StartObject = data.StartObject;
            properties.UIMode = true;

            // Browse mode needs nothing beyond the shared fields, so it has no case here.
            switch (data.Mode)
            {
                case "save":
                {
                    (properties as IWSaveFormProperties).SaveFileName = data.Filename;
                    (properties as IWSaveFormProperties).SaveTypeFilters = data.TypeFilters;
                    (properties as IWSaveFormProperties).TypeFilterIndex = data.TypeFilterIndex;
                    (properties as IWSaveFormProperties).NewButton = data.Buttons;
                    (properties as IWSaveFormProperties).FolderType = data.FolderType;
                    break;
                }
                case "open":
                {
                    (properties as IWOpenFormProperties).DocumentTypeFilters = data.TypeFilters;
                    (properties as IWOpenFormProperties).SelectedFilterIndex = data.TypeFilterIndex;
                    break;
                }
            }

            sMode = data.Mode;
            return properties;
        }

        private static IWBaseFormProperties GetFormPropertiesObject(string sMode)
        {
            switch (sMode)
            {
                case "save": return new WSaveFormProperties();
                case "open": return new WOpenFormProperties();
	            // Browse uses the plain base properties, which is why ShowForm passes them through
	            // without a cast.
	            case "browse": return new WBaseFormProperties();
            }

            return null;
        }
    }
}
