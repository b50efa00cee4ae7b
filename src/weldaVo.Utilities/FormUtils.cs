using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Remembers the size and place the user gave a dialog, under
    /// HKCU\Software\weldaVo\Work\10.0\Client\Forms\{form name}.
    /// </summary>
    public static class FormUtils
    {
        private const string FormsKey = @"Software\weldaVo\Work\10.0\Client\Forms\";

        public static void StoreFormSizeAndLocation(string formName, Form form)
        {
            if (string.IsNullOrEmpty(formName) || form == null || form.WindowState != FormWindowState.Normal)
            {
                return;
            }
            using (var key = Registry.CurrentUser.CreateSubKey(FormsKey + formName))
            {
                key.SetValue("Left", form.Left, RegistryValueKind.DWord);
                key.SetValue("Top", form.Top, RegistryValueKind.DWord);
                key.SetValue("Width", form.Width, RegistryValueKind.DWord);
                key.SetValue("Height", form.Height, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// True with the size stored for the dialog when it fits the screen of the form; false
        /// when none is stored.
        /// </summary>
        public static bool GetPreferredFormSizeAndLocation(string formName, Form form, out Size size)
        {
            size = Size.Empty;
            using (var key = Registry.CurrentUser.OpenSubKey(FormsKey + formName))
            {
                if (!(key?.GetValue("Width") is int width) || !(key.GetValue("Height") is int height) || width <= 0 || height <= 0)
                {
                    return false;
                }
                Rectangle area = Screen.FromControl(form).WorkingArea;
                size = new Size(System.Math.Min(width, area.Width), System.Math.Min(height, area.Height));
                return true;
            }
        }
    }

    /// <summary>
    /// Settings of the system the browsers follow.
    /// </summary>
    public static class InternalUtil
    {
        /// <summary>
        /// The zoom of the system browser (Internet Explorer's ZoomFactor, in thousandths of a
        /// percent), as a percentage; 100 when it is not set.
        /// </summary>
        public static int GetBrowserZoomFactorInPercentage()
        {
            int zoom = RegistryHandler.GetDWORDValue(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\Zoom", "ZoomFactor", 100000);
            return zoom > 0 ? zoom / 1000 : 100;
        }

        /// <summary>
        /// The address of the document in the server's web application
        /// ({server}/work/link/d/{id}), where the web client opens it.
        /// </summary>
        public static string ConstructNgcFileUrl(weldaVo.IWInterfaces.IWDocument wDoc)
        {
            string server = wDoc?.Server?.Url;
            return string.IsNullOrEmpty(server) || string.IsNullOrEmpty(wDoc.ID) ? string.Empty
                : server.TrimEnd('/') + wDoc.Server.WebUrlPrefix + "/link/d/" + Uri.EscapeDataString(wDoc.ID);
        }
    }

    /// <summary>
    /// The language of the user's Windows interface.
    /// </summary>
    public static class Locale
    {
        /// <summary>
        /// The name of the user's interface language, such as "en-US".
        /// </summary>
        public static string GetUserDefaultUILanguageName()
        {
            string name = CultureInfo.CurrentUICulture.Name;
            return string.IsNullOrEmpty(name) ? "en-US" : name;
        }

        /// <summary>
        /// The culture of the UI language the forms use (iwForms.Options.Locale).
        /// </summary>
        public static CultureInfo CustomUICulture => CultureInfo.GetCultureInfo(iwForms.Options.Locale);
    }

    /// <summary>
    /// The colors of the client's own controls, taken from the system's theme.
    /// </summary>
    public static class ThemeManager
    {
        public static class StandardColors
        {
            public static Color WindowFrame => SystemColors.WindowFrame;
            public static Color ControlFace => SystemColors.Control;
            public static Color ControlText => SystemColors.ControlText;
            public static Color HighlightText => SystemColors.HighlightText;
            public static Color HotTrack => SystemColors.HotTrack;
            public static Color ButtonFace => SystemColors.ButtonFace;
            public static Color ButtonBorderInactive => SystemColors.ControlDark;
            public static Color ScrollBar => SystemColors.ScrollBar;
        }
    }
}
