using System.Runtime.InteropServices;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Filing types.
    /// </summary>
    [ComVisible(true)]
    public enum WSFilingTypes
    {
        /// <summary>
        /// (Internal) - For unknown type.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Mapped folder.
        /// </summary>
        MappedFolder = 0,
        /// <summary>
        /// Inbox.
        /// </summary>
        Inbox = 1,
        /// <summary>
        /// Send & File.
        /// </summary>
        SendAndFile = 2,
        /// <summary>
        /// (Internal) - Used when filing should be interactive.
        /// </summary>
        Interactive = 3,
        /// <summary>
        /// Send & File to local or other mapped folder.
        /// </summary>
        Local = 4
    }
}
