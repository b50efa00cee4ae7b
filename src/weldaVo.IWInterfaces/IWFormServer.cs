namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A server as a picker form knows it: its address and the session it uses.
    /// </summary>
    public interface IWFormServer
    {
        string Url { get; set; }

        object Token { get; set; }

        string LoginUserId { get; set; }

        string CustomerId { get; set; }
    }

    /// <summary>
    /// A form server that also knows where the server keeps its web application.
    /// </summary>
    public interface IWFormServerEx : IWFormServer
    {
        /// <summary>
        /// The path of the web application under the server's address, such as "/work".
        /// </summary>
        string WebUrlPrefix { get; set; }
    }

    /// <summary>
    /// The servers a picker form may switch between, by display name, and the one it shows.
    /// </summary>
    public interface IWFormServerList
    {
        /// <summary>
        /// The display names of the servers.
        /// </summary>
        string[] servers { get; }

        /// <summary>
        /// The display name of the server the form shows.
        /// </summary>
        string current_server { get; set; }

        /// <summary>
        /// True with the server of that display name (or, failing that, of that address); false
        /// with defaultServer when none matches.
        /// </summary>
        bool TryGetServerByName(string name, IWFormServer defaultServer, out IWFormServer server);
    }
}
