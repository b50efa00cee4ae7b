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
    }
}
