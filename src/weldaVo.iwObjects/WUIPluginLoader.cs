using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using weldaVo.Utilities;
using weldaVo.Work.Tools;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Finds a replacement for one of the client's own forms among the "ui" plug-ins, registered
    /// like the other plug-ins under HKCU\Software\weldaVo\Work\PlugIns\ui (one assembly path a
    /// value).
    /// </summary>
    public static class WUIPluginLoader
    {
        /// <summary>
        /// Creates the first public class of the "ui" plug-ins that implements T and has a
        /// constructor for the arguments; null when there is none.
        /// </summary>
        public static T Load<T>(params object[] args) where T : class
        {
            using (var key = Registry.CurrentUser.OpenSubKey(WPlugInHost.PlugInsKey + @"\ui"))
            {
                foreach (var name in key?.GetValueNames() ?? new string[0])
                {
                    try
                    {
                        var type = Assembly.LoadFrom(key.GetValue(name).ToString()).GetExportedTypes()
                            .FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
                        if (type != null)
                            return (T)Activator.CreateInstance(type, args);
                    }
                    catch (Exception ex)
                    {
                        Log.PublishException(ExceptionType.ThirdParty, ex, $"cannot load ui plug-in {name}");
                    }
                }
            }
            return null;
        }
    }
}
