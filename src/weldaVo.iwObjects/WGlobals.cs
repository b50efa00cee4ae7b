using System;
using System.Diagnostics;
using System.Reflection;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The objects the whole client shares.
    /// </summary>
    public static class WGlobals
    {
        public static WServerMgr ServerManager => WServerMgr.Instance;

        public static WClientEnvironment ClientEnvironment { get; } = new WClientEnvironment();

        public static WDriveDocumentFactory DriveDocumentFactory => WDriveDocumentFactory.Instance;
    }

    /// <summary>
    /// Where the client runs: the Windows user and machine, the host application and the client's
    /// own version.
    /// </summary>
    public class WClientEnvironment
    {
        public string WindowsUserDomainName => Environment.UserDomainName;

        public string WindowsMachineName => Environment.MachineName;

        public string ApplicationName => Process.GetCurrentProcess().ProcessName;

        public string ApplicationVersion
        {
            get
            {
                string file = Process.GetCurrentProcess().MainModule?.FileName;
                return string.IsNullOrEmpty(file) ? string.Empty : FileVersionInfo.GetVersionInfo(file).FileVersion;
            }
        }

        public string ClientVersion => typeof(WClientEnvironment).Assembly.GetName().Version.ToString();
    }
}
