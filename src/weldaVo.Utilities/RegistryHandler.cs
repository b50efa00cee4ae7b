using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Reads registry values with a default for a missing key or value.
    /// </summary>
    public static class RegistryHandler
    {
        /// <summary>
        /// A DWORD value under HKEY_CURRENT_USER.
        /// </summary>
        public static int GetDWORDValue(string registryPath, string name, int defaultValue) =>
            GetDWORDValue(Registry.CurrentUser, registryPath, name, defaultValue);

        /// <summary>
        /// A string value under HKEY_CURRENT_USER; defaultValue when the key or value is missing.
        /// </summary>
        public static string GetStringValue(string registryPath, string name, string defaultValue) =>
            GetStringValue(Registry.CurrentUser, registryPath, name, defaultValue);

        /// <summary>
        /// A string value under the root key; defaultValue when the key or value is missing.
        /// </summary>
        public static string GetStringValue(RegistryKey rootKey, string registryPath, string name, string defaultValue)
        {
            try
            {
                using (var key = rootKey.OpenSubKey(registryPath))
                {
                    return key?.GetValue(name) is string value ? value : defaultValue;
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, registryPath + "\\" + name);
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes a string value under HKEY_CURRENT_USER, creating the key when needed.
        /// </summary>
        public static void SetStringValue(string registryPath, string name, string value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, registryPath + "\\" + name);
            }
        }

        /// <summary>
        /// The names of the values of a key; empty when the key is missing.
        /// </summary>
        public static List<string> GetValueNames(RegistryHive hive, string registryPath)
        {
            try
            {
                using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (var key = root.OpenSubKey(registryPath))
                {
                    return new List<string>(key?.GetValueNames() ?? new string[0]);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, registryPath);
                return new List<string>();
            }
        }

        public static int GetDWORDValue(RegistryKey rootKey, string registryPath, string name, int defaultValue)
        {
            try
            {
                using (var key = rootKey.OpenSubKey(registryPath))
                {
                    var value = key?.GetValue(name);
                    return value is int i ? i : defaultValue;
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, registryPath + "\\" + name);
                return defaultValue;
            }
        }
    }

    /// <summary>
    /// A registry key, as IWorkRegistry hands it out.
    /// </summary>
    public interface IfIWorkRegistryKey : IDisposable
    {
        IfIWorkRegistryKey OpenSubKey(string name, bool writable);

        IfIWorkRegistryKey CreateSubKey(string name);

        object GetValue(string name);

        object GetValue(string name, object defaultValue);

        void SetValue(string name, object value);
    }

    /// <summary>
    /// Opens registry keys behind IfIWorkRegistryKey.
    /// </summary>
    public static class IWorkRegistry
    {
        /// <summary>
        /// Opens HKEY_CURRENT_USER; callers call it as CurrentUser() or CurrentUser.Invoke().
        /// </summary>
        public static Func<IfIWorkRegistryKey> CurrentUser { get; set; } = () => new WorkRegistryKey(Registry.CurrentUser);

        private class WorkRegistryKey : IfIWorkRegistryKey
        {
            private readonly RegistryKey _key;

            public WorkRegistryKey(RegistryKey key)
            {
                _key = key;
            }

            public IfIWorkRegistryKey OpenSubKey(string name, bool writable)
            {
                var key = _key.OpenSubKey(name, writable);
                return key == null ? null : new WorkRegistryKey(key);
            }

            public IfIWorkRegistryKey CreateSubKey(string name) => new WorkRegistryKey(_key.CreateSubKey(name));

            public object GetValue(string name) => _key.GetValue(name);

            public object GetValue(string name, object defaultValue) => _key.GetValue(name, defaultValue);

            public void SetValue(string name, object value) => _key.SetValue(name, value);

            public void Dispose() => _key.Dispose();
        }
    }
}
