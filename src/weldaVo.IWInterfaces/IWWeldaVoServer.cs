using System.Collections;
using weldaVo.iwRestServices;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A document server the client connects to.
    /// </summary>
    public interface IWWeldaVoServer
    {
        /// <summary>
        /// The address the user knows the server by.
        /// </summary>
        string Url { get; set; }

        string Display_name { get; }

        /// <summary>
        /// The host name of the server's address.
        /// </summary>
        string Domain { get; }

        /// <summary>
        /// The libraries the logged-in user can work in; empty while not logged in.
        /// </summary>
        string[] Databases { get; }

        /// <summary>
        /// True when the logged-in user can work in the library (the name ignores case).
        /// </summary>
        bool DatabaseExists(string database);

        /// <summary>
        /// The root URL of the server's REST API.
        /// </summary>
        string RestHostUrl { get; }

        /// <summary>
        /// The authentication token of the logged-in session, or null.
        /// </summary>
        object Token { get; }

        bool TokenExists { get; }

        bool IsTokenExpired { get; }

        /// <summary>
        /// The customer whose libraries the REST calls address.
        /// </summary>
        string CustomerID { get; }

        string LoginUserID { get; }

        IWEnumLoginType LoginType { get; }

        IWEnumConnectionMode IsConnected { get; }

        bool IsReachable { get; }

        /// <summary>
        /// How the last reachability check ended: 1 reachable, 0 not, -1 not checked yet.
        /// </summary>
        int LastReachableStatus { get; }

        /// <summary>
        /// True when the user closed the login form without logging in.
        /// </summary>
        bool LoginCanceled { get; }

        /// <summary>
        /// The root of the server's REST API.
        /// </summary>
        string RestUrl { get; }

        WRestService RestService { get; }

        /// <summary>
        /// True while the server is connected (IsConnected is online).
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// The logged-in user, or null.
        /// </summary>
        IWUser LoginUser { get; }

        /// <summary>
        /// The REST calls on the server's objects.
        /// </summary>
        IWRestAgency RestAgency { get; }

        /// <summary>
        /// The server's document types by file extension.
        /// </summary>
        IWAppTypes TypesMapping { get; }

        /// <summary>
        /// The capabilities of the server's web application.
        /// </summary>
        IWCompatibilityChecker CompatibilityChecker { get; }

        /// <summary>
        /// The path of the web application under RestHostUrl, such as "/work".
        /// </summary>
        string WebUrlPrefix { get; }

        /// <summary>
        /// Logs in; 0 on success. status is 0 when the user cancelled, below 200 for an
        /// authentication failure, else the HTTP status.
        /// </summary>
        int AutoLogin(out int status, out string statusText);

        void RefreshTokenIfExpired();

        void Logout();
    }

    /// <summary>
    /// The servers the client knows.
    /// </summary>
    public interface IWWeldaVoServers : IEnumerable
    {
        int Count { get; }
    }

    /// <summary>
    /// A command that works on a server it is given.
    /// </summary>
    public interface IWRequestServer
    {
        IWWeldaVoServer weldaVoServer { get; set; }
    }
}
