namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The servers the client knows, as the commands ask for them.
    /// </summary>
    public interface IWServerMgr
    {
        /// <summary>
        /// The known server that holds the library, the one named serverName first; null when
        /// none does. isAlreadySignedIn tells whether it is logged in.
        /// </summary>
        IWWeldaVoServer GetBestMatchedServer(string database, string serverName, out bool isAlreadySignedIn);

        /// <summary>
        /// The server commands use when none is named.
        /// </summary>
        IWWeldaVoServer PreferredServer { get; }

        /// <summary>
        /// The known server the object came from, or null.
        /// </summary>
        IWWeldaVoServer GetServer(IWObject wObject);

        /// <summary>
        /// The document's server (the preferred one for none), logged in when it is not yet.
        /// </summary>
        IWWeldaVoServer Connect2DocServer(IWDocument wDoc, IWContextItems contextItems = null);

        /// <summary>
        /// Connects to the named server (the preferred one for none); 1 when connected.
        /// </summary>
        long SnapConnect(string serverName, ref IWWeldaVoServer server, IWContextItems contextItems);
    }
}
