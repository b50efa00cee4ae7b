/*
 * Reads the installed Internet Explorer major version from the machine-wide registry and uses it
 * to set or clear two per-user feature values, FEATURE_BROWSER_EMULATION and
 * FEATURE_SCRIPTURL_MITIGATION, which control how an embedded browser in this process renders.
 * Both values are named after the running executable's file name, taken from the first
 * command-line argument, and are always written or deleted as a pair. The parameterless
 * SetBrowserEmulationVersion maps the detected version to an emulation level and delegates to the
 * typed overload. GetBrowserEmulationVersion and IsBrowserEmulationSet read the pair back.
 * Registry security and access errors are logged and produce the default result instead of an
 * exception.
 */
namespace iwForms
{
    using weldaVo.Utilities;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Security;

    public static class BrowserControlConfigurator
    {
        /// <summary>
        /// The version is read from this key under HKEY_LOCAL_MACHINE, while the two feature keys
        /// built from it are opened under HKEY_CURRENT_USER, so they affect the current user only.
        /// </summary>
        private const string InternetExplorerRootKey = @"Software\Microsoft\Internet Explorer";

        private const string BrowserEmulationKey = InternetExplorerRootKey + @"\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        private const string ScripturlMitigationKey = InternetExplorerRootKey + @"\Main\FeatureControl\FEATURE_SCRIPTURL_MITIGATION";

        public static int GetInternetExplorerMajorVersion()
        {
            Log.TraceEnter();

            int result = 0;

            try
            {
                RegistryKey ieKey = Registry.LocalMachine.OpenSubKey(InternetExplorerRootKey);
                if (ieKey != null)
                {
                    // svcVersion is preferred, and Version is used only when svcVersion is absent;
                    // whichever is found must contain a dot, because only the text before the
                    // first dot is parsed.
                    object value = ieKey.GetValue("svcVersion", null) ?? ieKey.GetValue("Version", null);
                    if (value != null)
                    {
                        string version = value.ToString();
                        int separator = version.IndexOf('.');
                        if (separator != -1)
                        {
                            // Example: "11.0.1" gives separator 2 and parses "11" to 11. Text
                            // without a dot, or a non-numeric prefix, leaves 0, because TryParse
                            // writes 0 on failure.
                            int.TryParse(version.Substring(0, separator), out result);
                        }
                    }
                }
                TryKeyDispose(ieKey);
            }
            catch (SecurityException e)
            {
                Log.Error("iwForms.BrowserControlConfigurator.GetInternetExplorerMajorVersion SecurityException:", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error("iwForms.BrowserControlConfigurator.GetInternetExplorerMajorVersion UnauthorizedAccessException:", e);
            }

            Log.TraceExit();
            // 0 means the version could not be determined; the parameterless
            // SetBrowserEmulationVersion treats it like any version below 8.
            return result;
        }

        public static BrowserEmulationVersion GetBrowserEmulationVersion()
        {
            Log.TraceEnter();

            BrowserEmulationVersion result = BrowserEmulationVersion.Default;

            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(BrowserEmulationKey, true);
                RegistryKey mitigation = Registry.CurrentUser.OpenSubKey(ScripturlMitigationKey, true);

                if (key != null && mitigation != null)
                {
                    // The value name is the bare file name of the executable, so a path ending in
                    // app.exe yields "app.exe", the same name SetBrowserEmulationVersion writes
                    // under.
                    string applicationName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);

                    object value = key.GetValue(applicationName, null);
                    object mitigationEnabled = mitigation.GetValue(applicationName, null);

                    // Default is returned unless both feature values exist for this executable;
                    // the emulation value alone is not enough.
                    if (value != null && mitigationEnabled != null)
                    {
                        // Convert.ToInt32 reads the stored DWORD and the number is cast straight
                        // to the enum. Exceptions other than the two caught below propagate to the
                        // caller.
                        result = (BrowserEmulationVersion)Convert.ToInt32(value);
                    }
                }
                TryKeyDispose(key);
                TryKeyDispose(mitigation);
            }
            catch (SecurityException e)
            {
                Log.Error("iwForms.BrowserControlConfigurator.GetBrowserEmulationVersion SecurityException:", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error("iwForms.BrowserControlConfigurator.GetBrowserEmulationVersion UnauthorizedAccessException:", e);
            }

            Log.TraceExit();
            return result;
        }

        public static bool SetBrowserEmulationVersion(BrowserEmulationVersion browserEmulationVersion)
        {
            Log.TraceEnter();

            bool result = false;

            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(BrowserEmulationKey, true);
                RegistryKey mitigation = Registry.CurrentUser.OpenSubKey(ScripturlMitigationKey, true);
                // Missing keys are created with read/write access, so a first run can still
                // register the values.
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(BrowserEmulationKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                if (mitigation == null)
                {
                    mitigation = Registry.CurrentUser.CreateSubKey(ScripturlMitigationKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                
                if (key != null && mitigation != null)
                {
                    string applicationName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
                    // Default means no override: both values are deleted rather than written, and
                    // DeleteValue with false does not throw when a value is already absent.
                    if (browserEmulationVersion != BrowserEmulationVersion.Default)
                    {
                        // The emulation level is stored as a DWORD equal to the enum's number, and
                        // the script-URL mitigation is switched on with 1 alongside it.
                        key.SetValue(applicationName, (int)browserEmulationVersion, RegistryValueKind.DWord);
                        mitigation.SetValue(applicationName, 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        key.DeleteValue(applicationName, false);
                        mitigation.DeleteValue(applicationName, false);
                    }

                    // True only when both keys could be opened or created and the values were then
                    // written or removed.
                    result = true;
                }
                TryKeyDispose(key);
                TryKeyDispose(mitigation);
            }
            catch (SecurityException e)
            {
                Log.Error("iwForms.BrowserControlConfigurator.SetBrowserEmulationVersion SecurityException:", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error("iwForms.BrowserControlConfigurator.SetBrowserEmulationVersion UnauthorizedAccessException:", e);
            }

            Log.TraceExit();
            return result;
        }

        public static bool SetBrowserEmulationVersion()
        {
            Log.TraceEnter();

            // Example: a detected version 9 gives Version9 and 12 gives Version11; 7, 6 or a
            // failed lookup (0) all fall to Version7 through the default case.
            int ieVersion = GetInternetExplorerMajorVersion();

            BrowserEmulationVersion emulationVersion;

            if (ieVersion >= 11)
            {
                emulationVersion = BrowserEmulationVersion.Version11;
            }
            else
            {
                switch (ieVersion)
                {
                    case 10:
                        emulationVersion = BrowserEmulationVersion.Version10;
                        break;

                    case 9:
                        emulationVersion = BrowserEmulationVersion.Version9;
                        break;

                    case 8:
                        emulationVersion = BrowserEmulationVersion.Version8;
                        break;

                    default:
                        emulationVersion = BrowserEmulationVersion.Version7;
                        break;
                }
            }

            // The trace exit is logged before the delegated call, so the typed overload's trace
            // entries appear after it.
            Log.TraceExit();
            return BrowserControlConfigurator.SetBrowserEmulationVersion(emulationVersion);
        }

        public static bool IsBrowserEmulationSet()
        {
            // True after any non-Default level has been set; calling
            // SetBrowserEmulationVersion(Default) removes both values and makes this false.
            return GetBrowserEmulationVersion() != BrowserEmulationVersion.Default;
        }

        /// <summary>
        /// Disposal errors are logged and swallowed, so the caller's registry work and return value
        /// are not affected by them.
        /// </summary>
        private static void TryKeyDispose(RegistryKey key)
        {
            if (key != null)
            {
                try
                {
                    key.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error("TryKeyDispose Error: ", ex);
                }
            }
        }
    }
}
