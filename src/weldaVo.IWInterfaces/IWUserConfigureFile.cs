using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface of IWUserConfigureFile.
    /// </summary>
    public interface IWUserConfigureFile
    {
        /// <summary>
        /// Load and parse the user configuration file.
        /// </summary>
        IWWeldaVoServers Load(ref IWWeldaVoServer preferredServer);

        /// <summary>
        /// Save the server information to the user configuration file.
        /// </summary>
        /// <param name="server">The server information.</param>
        void Save(IWWeldaVoServer server);

        /// <summary>
        /// Provide the data to update the server tag.
        /// </summary>
        event EventHandler<RefreshServerInstanceEventArgs> RefreshServerInstance;
    }
}
