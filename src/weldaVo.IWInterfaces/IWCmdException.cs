using System;
using System.Net;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A command's handling of the exceptions that end its work: it records the failure, sets
    /// its status and tells the user when its UI is visible.
    /// </summary>
    public interface IWCmdException
    {
        /// <summary>
        /// Handles a failed call to the server.
        /// </summary>
        void CheckWebException(WebException exception);

        /// <summary>
        /// Handles any other failure; source names where it happened. The error box shows when
        /// the command's UI is visible, or always with showErrorBox.
        /// </summary>
        void CheckCommonException(Exception exception, string source = null, bool showErrorBox = false);
    }
}
