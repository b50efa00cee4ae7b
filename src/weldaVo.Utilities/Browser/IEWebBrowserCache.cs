using System;
using System.Diagnostics;
using System.IO;

namespace weldaVo.Utilities.Browser
{
    /// <summary>
    /// The cache of the system browser (Internet Explorer) the WebBrowser control shares.
    /// </summary>
    public static class IEWebBrowserCache
    {
        /// <summary>
        /// Deletes the temporary internet files, as the Internet Options dialog does; a failure
        /// is logged.
        /// </summary>
        public static void Clear()
        {
            try
            {
                string rundll = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "rundll32.exe");
                using (var process = Process.Start(rundll, "InetCpl.cpl,ClearMyTracksByProcess 8"))
                {
                    process?.WaitForExit(30 * 1000);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, "clear the browser cache");
            }
        }
    }
}
