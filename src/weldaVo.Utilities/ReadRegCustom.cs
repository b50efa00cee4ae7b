using System;
using System.IO;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The client's custom settings (HKCU, else HKLM, Software\weldaVo\Work\10.0\EMM).
    /// </summary>
    public class ReadRegCustom
    {
        private const string EmmKey = @"Software\weldaVo\Work\10.0\EMM";

        /// <summary>
        /// The folder of the Chromium engine of the work pane ("ChromiumDirectory"); the folder
        /// "Chromium" beside the program when it is not set.
        /// </summary>
        public string EMMChromiumDirectory
        {
            get
            {
                string folder = RegistryHandler.GetStringValue(Registry.CurrentUser, EmmKey, "ChromiumDirectory", null)
                    ?? RegistryHandler.GetStringValue(Registry.LocalMachine, EmmKey, "ChromiumDirectory", null);
                return string.IsNullOrWhiteSpace(folder)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Chromium")
                    : Environment.ExpandEnvironmentVariables(folder);
            }
        }
    }
}
