using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface of IWOptionsFileWatcher.
    /// </summary>
    public interface IWOptionsFileWatcher
    {
        /// <summary>
        /// Occurs when options file has been changed.
        /// </summary>
        event EventHandler OnOptionsFileChanged;
    }
}
