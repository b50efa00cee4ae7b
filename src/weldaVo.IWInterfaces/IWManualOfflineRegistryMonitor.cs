using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface of IWManualOfflineRegistryMonitor.
    /// </summary>
    public interface IWManualOfflineRegistryMonitor
    {
        /// <summary>
        /// Gets whether the monitor is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Gets whether the manual offline has been enabled.
        /// </summary>
        bool IsManualOfflineEnabled { get; }

        /// <summary>
        /// Starts monitoring.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        void Stop();

        /// <summary>
        /// Occurs when the manual offline state in registry changed.
        /// </summary>
        event EventHandler<bool> ManualOfflineChanged;
    }
}
