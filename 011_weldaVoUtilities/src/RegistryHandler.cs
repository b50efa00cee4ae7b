using System;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Reads registry values with a default for a missing key or value.
    /// </summary>
    public static class RegistryHandler
    {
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

        object GetValue(string name);

        void SetValue(string name, object value);
    }

    /// <summary>
    /// Opens registry keys behind IfIWorkRegistryKey.
    /// </summary>
    public static class IWorkRegistry
    {
        public static IfIWorkRegistryKey CurrentUser() => new WorkRegistryKey(Registry.CurrentUser);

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

            public object GetValue(string name) => _key.GetValue(name);

            public void SetValue(string name, object value) => _key.SetValue(name, value);

            public void Dispose() => _key.Dispose();
        }
    }
}
