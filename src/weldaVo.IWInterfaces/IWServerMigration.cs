using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface of IWServerMigration.
    /// </summary>
    public interface IWServerMigration
    {
        /// <summary>
        /// Gets the migrated server.
        /// </summary>
        /// <returns>Return null if found no migrated server or failed to get server information from API.</returns>
        IWMigratedServerInfo GetMigratedServer();

        /// <summary>
        /// Occurs when GetMigratedServer is being called and server migration has been detected.
        /// </summary>
        event EventHandler<IWMigratedServerInfo> ServerMigrated;
    }
}
