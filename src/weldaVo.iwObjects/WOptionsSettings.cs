using Microsoft.Win32;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The client's options (HKCU, else HKLM, Software\weldaVo\Work\10.0\Common\Options).
    /// </summary>
    public static class WOptionsSettings
    {
        private const string OptionsKey = @"Software\weldaVo\Work\10.0\Common\Options\";

        public static class WebView2
        {
            /// <summary>
            /// The folder of a fixed WebView2 runtime ("WebView2ExecutableFolder"); null to use the
            /// runtime installed on the system.
            /// </summary>
            public static string WebView2ExecutableFolder => ReadString("WebView2ExecutableFolder");

            /// <summary>
            /// True ("ResetCacheFolderOnStartup" = 1) to start each session with an empty browser
            /// data folder.
            /// </summary>
            public static bool ResetCacheFolderOnStartup => ReadFlag("ResetCacheFolderOnStartup");
        }

        /// <summary>
        /// True ("UseNativeFilePicker" = 1) to pick files in the native picker instead of the web one.
        /// </summary>
        public static bool UseNativeFilePicker => ReadFlag("UseNativeFilePicker");

        /// <summary>
        /// True ("OpenInWebClient" = 1) to open documents in the server's web client.
        /// </summary>
        public static bool OpenInWebClient => ReadFlag("OpenInWebClient");

        /// <summary>
        /// True ("M365ForDesktopDisabled" = 1) when the desktop apps of Microsoft 365 are off.
        /// </summary>
        public static bool M365ForDesktopDisabled => ReadFlag("M365ForDesktopDisabled");

        public static class OleLinking
        {
            /// <summary>
            /// True ("OleLinkingOnDrive" = 1) when embedded and linked documents take the drive's
            /// file as their source.
            /// </summary>
            public static bool FeatureEnabledOnDrive => ReadFlag("OleLinkingOnDrive");
        }

        /// <summary>
        /// True when the DWORD value is 1 under HKCU, else HKLM.
        /// </summary>
        private static bool ReadFlag(string name) =>
            RegistryHandler.GetDWORDValue(Registry.CurrentUser, OptionsKey, name,
                RegistryHandler.GetDWORDValue(Registry.LocalMachine, OptionsKey, name, 0)) == 1;

        private static string ReadString(string name)
        {
            string value = RegistryHandler.GetStringValue(Registry.CurrentUser, OptionsKey, name, null)
                ?? RegistryHandler.GetStringValue(Registry.LocalMachine, OptionsKey, name, null);
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
    }

    /// <summary>
    /// Facts about the client the product log reports with its entries.
    /// </summary>
    public static class CloudLog
    {
        /// <summary>
        /// The version of the WebView2 runtime the browsers use, once known.
        /// </summary>
        public static string WebView2RuntimeVersion { get; set; }
    }
}
