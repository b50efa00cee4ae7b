using System;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The environment facts the client reads, behind one place.
    /// </summary>
    public static class IWorkEnvironment
    {
        public static string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);
    }
}
