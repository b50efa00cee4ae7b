using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A document server the client connects to.
    /// </summary>
    public interface IWWeldaVoServer
    {
        /// <summary>
        /// The root URL of the server's REST API.
        /// </summary>
        string RestHostUrl { get; }

        /// <summary>
        /// The authentication token of the logged-in session, or null.
        /// </summary>
        object Token { get; }

        /// <summary>
        /// The customer whose libraries the REST calls address.
        /// </summary>
        string CustomerID { get; }
    }

    /// <summary>
    /// The servers the client knows.
    /// </summary>
    public interface IWWeldaVoServers : IEnumerable
    {
    }
}
