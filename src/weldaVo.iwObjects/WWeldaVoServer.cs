using System;
using System.Linq;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.iwRestServices;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document server: its address, its REST session and its connection state.
    /// </summary>
    public class WWeldaVoServer : IWWeldaVoServer, IWConnector, IiClient
    {
        private string _url;
        private bool _tokenExpired;
        private IWRestAgency _restAgency;

        public static WWeldaVoServer Create(string extensionId) => new WWeldaVoServer { ExtensionID = extensionId };

        /// <summary>
        /// The extension the server was created for, if any.
        /// </summary>
        public string ExtensionID { get; private set; }

        /// <summary>
        /// The server address; setting it starts a new REST session for that address.
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                _url = value?.Trim().TrimEnd('/');
                var user = RestService?.LoginUser;
                var password = RestService?.Password;
                RestService = string.IsNullOrEmpty(_url) ? null
                    : new WRestService(RestHostUrl) { LoginUser = user, Password = password };
            }
        }

        public string Display_name => Uri.TryCreate(Url, UriKind.Absolute, out var uri) ? uri.Authority : Url;

        public string Domain => Uri.TryCreate(Url, UriKind.Absolute, out var uri) ? uri.Host : Url;

        /// <summary>
        /// The libraries the server lists for the logged-in user; empty while not logged in or
        /// when the server does not answer.
        /// </summary>
        public string[] Databases
        {
            get
            {
                if (!TokenExists)
                    return new string[0];
                try
                {
                    return new WRestLibraries { Server = this }.Get()?.Items?.Select(l => l.Id).ToArray() ?? new string[0];
                }
                catch (System.Net.WebException ex)
                {
                    Log.Warn($"libraries of {Display_name}: {ex.Message}");
                    return new string[0];
                }
            }
        }

        public bool DatabaseExists(string database) => Databases.Contains(database, StringComparer.OrdinalIgnoreCase);

        public string RestHostUrl => string.IsNullOrEmpty(Url) ? null : Url + "/api";

        public object Token => RestService?.Token;

        public bool TokenExists => RestService?.Token != null;

        public bool IsTokenExpired => _tokenExpired;

        public string CustomerID => RestService?.CustomerID;

        public string LoginUserID => RestService?.UserID;

        public IWEnumLoginType LoginType => IWEnumLoginType.none;

        public IWEnumConnectionMode IsConnected =>
            TokenExists && !_tokenExpired ? IWEnumConnectionMode.iwConnectionModeActive : IWEnumConnectionMode.IW_MODE_NULL;

        public bool IsReachable
        {
            get
            {
                bool reachable = RestService != null && RestService.Ping();
                LastReachableStatus = reachable ? 1 : 0;
                return reachable;
            }
        }

        /// <summary>
        /// How the last reachability check ended: 1 reachable, 0 not, -1 not checked yet.
        /// </summary>
        public int LastReachableStatus { get; private set; } = -1;

        /// <summary>
        /// True when the user closed the login form without logging in.
        /// </summary>
        public bool LoginCanceled { get; private set; }

        /// <summary>
        /// The root of the server's REST API.
        /// </summary>
        public string RestUrl => RestHostUrl;

        public WRestService RestService { get; private set; }

        public bool Connected => IsConnected == IWEnumConnectionMode.ONLINE;

        /// <summary>
        /// The logged-in user as the login answered, or null before a login.
        /// </summary>
        public IWUser LoginUser => TokenExists ? new WUser(RestService.UserID, RestService.FullName, RestService.Email) : null;

        /// <summary>
        /// The REST calls on the server's objects.
        /// </summary>
        public IWRestAgency RestAgency => _restAgency ?? (_restAgency = new WRestAgency(this));

        /// <summary>
        /// The server's document types; empty until they are added.
        /// </summary>
        public IWAppTypes TypesMapping { get; } = new WAppTypes();

        /// <summary>
        /// The capabilities the server's web application reports.
        /// </summary>
        public IWCompatibilityChecker CompatibilityChecker => _compatibilityChecker ?? (_compatibilityChecker = new WCompatibilityChecker(this));
        private IWCompatibilityChecker _compatibilityChecker;

        /// <summary>
        /// The server keeps its web application (dialogs, panes) under "/work".
        /// </summary>
        public string WebUrlPrefix => "/work";

        public WWeldaVoServer Clone()
        {
            var clone = Create(ExtensionID);
            clone.Url = Url;
            clone.RestService.LoginUser = RestService?.LoginUser;
            clone.RestService.Password = RestService?.Password;
            return clone;
        }

        /// <summary>
        /// Logs in with the user and password the session holds. Without a password the login
        /// form asks for the server address first; closing it cancels.
        /// </summary>
        public int AutoLogin(out int status, out string statusText)
        {
            Log.TraceEnter(Url);
            LoginCanceled = false;
            if (string.IsNullOrEmpty(RestService?.Password) && !AskServerAddress())
            {
                LoginCanceled = true;
                status = 0;
                statusText = "cancelled";
                Log.TraceExit(statusText);
                return 1;
            }
            int rc = RestService.Login();
            _tokenExpired = false;
            // 401 is an authentication failure, reported below 200 as the callers expect.
            status = rc == 0 ? 0 : rc == 401 ? 1 : rc;
            statusText = RestService.LastError;
            Log.TraceExit($"{rc} {statusText}");
            return rc == 0 ? 0 : 1;
        }

        /// <summary>
        /// Shows the login form until it gives the address of a server that answers; false when
        /// the user closes it.
        /// </summary>
        private bool AskServerAddress()
        {
            var form = iwLoginForm.CreateInstance();
            form.BaseWebAddress = Url;
            form.Serverlist = WServerMgr.Instance.AllServers.Cast<IWWeldaVoServer>().Select(s => s.Url).ToList();
            try
            {
                while (form.ShowForm() == DialogResult.OK)
                {
                    var address = form.BaseWebAddress?.Trim().TrimEnd('/');
                    if (!string.IsNullOrEmpty(address))
                    {
                        if (address != Url)
                            Url = address;
                        if (IsReachable)
                            return true;
                    }
                    form.SetLoginErrorInfo = LocalizableResources.IDS_ACTIVITY_ERROR_SERVEROFFLINE;
                }
                return false;
            }
            finally
            {
                form.DisposeForm();
            }
        }

        /// <summary>
        /// Marks the token expired when the server no longer accepts it, and logs in again when
        /// the password is known.
        /// </summary>
        public void RefreshTokenIfExpired()
        {
            if (!TokenExists || RestService.IsSessionValid())
                return;
            _tokenExpired = true;
            if (!string.IsNullOrEmpty(RestService.Password))
                _tokenExpired = RestService.Login() != 0;
        }

        public void Logout()
        {
            RestService?.Logout();
        }

        /// <summary>
        /// Downloads the document version to the file, checks it out there when checkOut, and
        /// records the history entry of the given type; throws when the server does not give the
        /// file.
        /// </summary>
        public void GetDocumentFile(IWDocument document, string filePath, bool checkOut, IWDocumentHistoryType historyType)
        {
            IWDocumentAgent agent = RestAgency.DocumentAgent;
            if (!agent.DownloadDocument(document, filePath, IWEnumAttemptFileOperation.mimViewLatestVer)
                || checkOut && agent.LockDocument(document, filePath) == null)
                throw new InvalidOperationException($"{document.ID}: {(agent as IWRestAgentStatus)?.LastRequestError}");
            agent.UpdateDocumentHistory(document, new WDocumentHistory
            {
                activity_code = historyType,
                application = WGlobals.ClientEnvironment.ApplicationName,
                location = Environment.MachineName,
            });
        }

        public override string ToString() => Url;
    }
}
