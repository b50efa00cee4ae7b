/*
 * Puts process launching behind an interface, so callers depend on IProcessWrapper rather than the
 * static Process.Start.
 */
namespace iwZipHttpServer
{
    public interface IProcessWrapper
    {
        System.Diagnostics.Process Start(string cmdline);
    }
    public class ProcessWrapper : IProcessWrapper
    {
        public System.Diagnostics.Process Start(string cmdline)
        {
            // Process.Start(string) treats the whole string as one file name to run or open.
            return System.Diagnostics.Process.Start(cmdline);
        }
    }
}
