using System.Runtime.InteropServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The Windows calls the client makes, behind one place.
    /// </summary>
    public static class IWorkNativeMethods
    {
        /// <summary>
        /// Lets the process (any process for uint.MaxValue) take the foreground.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AllowSetForegroundWindow(uint dwProcessId);

        /// <summary>
        /// Writes the key's value into the section of the .ini file (created when missing).
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
    }
}
