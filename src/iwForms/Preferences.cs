/*
 * Keeps work pane browser settings in the registry. The allowed custom protocol names are read
 * once from the local machine hive and then cached. The zoom level and zoom factor are each stored
 * as a string rounded to four decimals in the current thread's culture and parsed back the same
 * way. Getters fall back to a built-in default when a value is absent, and to 1 when the stored
 * text will not parse.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using weldaVo.Utilities;

namespace iwForms
{
    public static class Preferences
    {
        public static class WorkPane
        {
            private const string ALLOWED_PROTOCOLS_REG_PATH = @"SOFTWARE\weldaVo\Work\10.0\EMM\WorkPane\AllowedCustomProtocols";
            /// <summary>
            /// Stays null until AllowedCustomProtocols is first read; after that the cached list is
            /// returned, so later registry changes in this process are not seen.
            /// </summary>
            private static List<string> _customProtocols;
            private const string HKEY_BROWSER_ROOT = @"Software\weldaVo\Work\10.0\EMM\WorkPane\";

            private const string ZOOM_LEVEL = "ZoomLevel";
            private const double DEFAULT_ZOOM_LEVEL = -1.2239;

            private const string ZOOM_FACTOR = "ZoomFactor";
            private const double DEFAULT_ZOOM_FACTOR = 0.8;

            public static List<string> AllowedCustomProtocols
            {
                get
                {
                    if (_customProtocols == null)
                    {
                        _customProtocols = RegistryHandler.GetValueNames(RegistryHive.LocalMachine, ALLOWED_PROTOCOLS_REG_PATH);
                    }
                    return _customProtocols;
                }
            }

            /// <summary>
            /// A null argument writes nothing. For example, 1.23456 is stored as "1.2346" under
            /// en-US and as "1,2346" under de-DE.
            /// </summary>
            public static void SetZoomLevel(double? zoomlevel)
            {
                if (zoomlevel.HasValue)
                {
                    RegistryHandler.SetStringValue(HKEY_BROWSER_ROOT, ZOOM_LEVEL, Math.Round(Convert.ToDouble(zoomlevel), 4).ToString(Thread.CurrentThread.CurrentCulture));
                }
            }

            public static double GetZoomLevel()
            {
                // The default is passed in as text formatted in the same culture, so it goes
                // through the same parse path as a stored value.
                return ConvertToDouble(RegistryHandler.GetStringValue(HKEY_BROWSER_ROOT, ZOOM_LEVEL, DEFAULT_ZOOM_LEVEL.ToString(Thread.CurrentThread.CurrentCulture)));
            }

            /// <summary>
            /// double.TryParse uses the current culture, matching the writers; unparsable text such
            /// as "abc" yields 1.
            /// </summary>
            private static double ConvertToDouble(string value)
            {
                double val;
                if (!double.TryParse(value, out val))
                {
                    val = 1;
                }
                return val;
            }

            public static void SetZoomFactor(double? zoom)
            {
                if (zoom.HasValue)
                {
                    RegistryHandler.SetStringValue(HKEY_BROWSER_ROOT, ZOOM_FACTOR, Math.Round(Convert.ToDouble(zoom), 4).ToString(Thread.CurrentThread.CurrentCulture));
                }
            }

            public static double GetZoomFactor()
            {
                return ConvertToDouble(RegistryHandler.GetStringValue(HKEY_BROWSER_ROOT, ZOOM_FACTOR, DEFAULT_ZOOM_FACTOR.ToString(Thread.CurrentThread.CurrentCulture)));
            }

        }
    }
}
