/*
 * Picks a server and logs into it, then publishes the shared server manager as the returned
 * context item. Execute first calls GetServer2Login, which takes the server from the weldaVoServer
 * property, context items or the manager's preferred server. It then calls SnapConnect, which can
 * fall back to a server name matched against an autodiscovered list, and Attempt2Login, which
 * refreshes the token or auto-logs in, registers the server with the manager and saves the user
 * configuration file. The autodiscovered list comes from numbered CNAME lookups under the
 * machine's domain. _server carries the chosen server through all of these steps.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;
using weldaVo.Common.Properties;
using System.Web;
using ARSoft.Tools.Net.Dns;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// COM registration; COM clients create this command through the ProgId and Guid.
    /// </summary>
    [Guid("19045BFC-DBAE-4076-900F-9870B5811C7E"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("weldaVo.iwCommands.WSnapConnectCmd"),
    ComVisible(true)]
    [DefaultMemberAttribute("Name")]
    public class WSnapConnectCmd : WBaseCommand, IWRequestServer
    {
        #region Protected Data Members

        /// <summary>
        /// Names of the context items a caller may supply; InitContextItemsHelper fills this list.
        /// </summary>
        protected System.Collections.ArrayList _acceptedContextItems;
        protected System.Collections.ArrayList _returnedContextItems;
        /// <summary>
        /// Server the command works on; it stays set between calls, so a later Execute keeps it
        /// while it still has a URL.
        /// </summary>
        protected IWWeldaVoServer _server;
        /// <summary>
        /// Process-wide manager singleton; after a successful login it receives the server and is
        /// added to ContextItems.
        /// </summary>
        protected WServerMgr g_serverMgr = WServerMgr.Instance;
        protected Utilities _oUtil;
        protected const string DEFAULT_HOST_NAME = "cloudweldavo.com";
        protected const string DEFAULT_URL_FORMAT = "https://{0}";
        /// <summary>
        /// Stays null until autodiscovery runs; because GetServer2Login tests only for null, an
        /// empty list is never rebuilt, and GetDisplayServer may append entries to it.
        /// </summary>
        protected List<string> _defaultServerList;
        private const string HKCU_AUTODISCOVER = @"SOFTWARE\weldaVo\Work\10.0\Client\Autodiscover";
        private const string DNS_TIMEOUT = "DnsTimeout";
        /// <summary>
        /// Seconds; used when no configured timeout lies between 1 and 10.
        /// </summary>
        private const int DEFAULT_DNS_TIMEOUT = 2;
        /// <summary>
        /// {0} is the probe step starting at 1 and {1} the machine's domain, so step 2 in domain
        /// example.org gives autodiscoverws2.example.org.
        /// </summary>
        private const string AUTODISCOVERY_URL_FORMAT = "autodiscoverws{0}.{1}";

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the command's identity and menu text from resources and prepares the context item
        /// lists.
        /// </summary>
        public WSnapConnectCmd()
        {
            // Command name. This is a unique identifier for the command.
            Name = "weldaVo.iwCommands.WSnapConnectCmd";

            // Command type
            CommandType = IWCommandType.iwCommandMacro;

            // Menu text, the text that will be visible in application menu
            Description = LocalizableResources.S_WSNAPCONNECTCMD_DESCRIPTION;
            MenuText = LocalizableResources.S_WSNAPCONNECTCMD_MENUTEXT;
            Label = LocalizableResources.S_WSNAPCONNECTCMD_LABEL;
            Screentip = LocalizableResources.S_WSNAPCONNECTCMD_SCREENTIP;
            Supertip = LocalizableResources.S_WSNAPCONNECTCMD_SUPERTIP;
            // weldaVo Image resource, this is the index of the icon
            // stored inside the weldaVo Image resource associated with weldaVo extension
            iMageSize = IWEnumImageSize.iwImageSmall;

            // context list is a collection of objects that is used to pass context
            // between the calling application and a command.
            ContextItems = null;
            // With the UI hidden, GetServer2Login skips autodiscovery unless a caller sets
            // IsUIVisible to true before Execute.
            IsUIVisible = false;

            _defaultServerList = null;
            _oUtil = new Utilities();
            // Must run here, otherwise AcceptedContextItems and ReturnedContextItems return null.
            InitContextItemsHelper();
        }

        protected void InitContextItemsHelper()
        {
            _acceptedContextItems = new System.Collections.ArrayList();
            _returnedContextItems = new System.Collections.ArrayList();

            _acceptedContextItems.Add("weldaVo.UnitTest");
            _acceptedContextItems.Add("weldaVo.Selected.PreferredServer");
            _returnedContextItems.Add("weldaVo.ServerMgr");
        }

        /// <summary>
        /// Returns the live list and not a copy, so a caller that adds to it changes what this
        /// instance reports.
        /// </summary>
        public override System.Collections.ArrayList AcceptedContextItems
        {
            get
            {
                return _acceptedContextItems;
            }
        }

        public override System.Collections.ArrayList ReturnedContextItems
        {
            get
            {
                return _returnedContextItems;
            }
        }

        /// <summary>
        /// Lets a caller preset the server before Execute; GetServer2Login keeps a preset server as
        /// long as it has a URL.
        /// </summary>
        public virtual IWWeldaVoServer weldaVoServer
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Return codes: 0 when the login completes and also when it is aborted, -1 when the server
        /// is unreachable (Fail), and 1 on cancel or a suspended connection. Callers must read
        /// CommandExecuteStatus to tell completed from aborted.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            // Passing false selects the manager's preferred server object itself, not a clone, so
            // login changes apply to the shared instance.
            GetServer2Login(false);
            base.Execute();
            if (this.SnapConnect())
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCompleted;
            }
            else
            {
                // This is tested before the cancel case, so an unreachable server reports Fail
                // even if the status was already Cancel.
                if (_server != null && !_server.IsReachable)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteFail;
                    Log.TraceExit();
                    return -1L;
                }

                // The status may already be Cancel, set by Attempt2Login for an expired token with
                // no recorded error or for a failed auto-login with status 0.
                if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandExecuteCancel ||
                    (_server != null && _server.IsConnected == IWEnumConnectionMode.iwConnectionModeSuspended))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCancel;
                    Log.TraceExit();
                    return 1L;
                }

                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteAborted;
            }

            Log.TraceExit();
            return 0L;
        }

        /// <summary>
        /// Search order: a preset _server with a URL; the PreferredServer context item; a
        /// ServerName context item resolved by the manager; the Server context item; the manager's
        /// PreferredServer. The method only logs when nothing is found and leaves _server null or
        /// without a URL.
        /// </summary>
        protected void GetServer2Login(bool clone)
        {
            Log.TraceEnter();

            // The list is built only once per instance, and only while the UI is visible.
            if (_defaultServerList == null)
            {
                if (IsUIVisible)
                {
                    GenerateDefaultServerURL(out _defaultServerList);
                }
            }

            if (!IsValidServer())
            {
                bool bLooking = true;
                if (_server == null)
                {
                    // A preset _server that has no URL is kept as it is, because each of the
                    // lookups below runs only while _server is null.
                    _server = ContextItems.ObjectByName("weldaVo.Selected.PreferredServer") as WWeldaVoServer;
                }

                if (_server == null)
                {
                    string serName = ContextItems.ObjectByName("weldaVo.Selected.ServerName") as string;
                    if (!string.IsNullOrEmpty(serName))
                    {
                        // Once a name is given, the preferred-server fallback is skipped even if
                        // the manager does not know the name; SnapConnect can then try that name
                        // against the autodiscovered list.
                        bLooking = false;
                        _server = g_serverMgr.GetServerByServerName(serName);
                    }
                    else
                    {
                        _server = ContextItems.ObjectByName("weldaVo.Selected.Server") as
                                          WWeldaVoServer;
                    }
                }

                if (bLooking && _server == null)
                {
                    if (g_serverMgr.PreferredServer != null)
                    {
                        if (clone)
                        {
                            _server = (g_serverMgr.PreferredServer as WWeldaVoServer).Clone();
                        }
                        else
                        {
                            _server = g_serverMgr.PreferredServer;
                        }
                    }
                }
            }

            // Failure is not reported to the caller; Execute continues, and SnapConnect deals with
            // a null server.
            if (!IsValidServer())
            {
                Log.TraceExit("Can't find the weldaVo Server in history.");
                return;
            }

            Log.TraceExit();
            return;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A reachable server goes straight to login. A known but unreachable server only logs a
        /// warning and returns false, with no fallback. When there is no server, it tries the
        /// Server context item, then the ServerName item through the manager, and finally the
        /// autodiscovered list, where it creates a new server for a matching URL.
        /// </summary>
        private bool SnapConnect()
        {
            Log.TraceEnter();

            if (_server != null && _server.IsReachable)
            {
                bool bLogin = this.Attempt2Login();
                Log.TraceExit(bLogin.ToString());
                return bLogin;
            }

            if (_server != null)
            {
                WProdCloudLog.Warn("The server " + _server.Url + " is not reachable (SnapConnect)");
            }
            else
            {
                _server = ContextItems.ObjectByName("weldaVo.Selected.Server") as IWWeldaVoServer;
                if (_server == null)
                {
                    string serName = ContextItems.ObjectByName("weldaVo.Selected.ServerName") as string;
                    if (!string.IsNullOrEmpty(serName))
                    {
                        _server = WServerMgr.Instance.GetServerByServerName(serName);
                        if (_server == null && (_defaultServerList != null && _defaultServerList.Count > 0))
                        {
                            // When nothing matches, GetDisplayServer appends the name to
                            // _defaultServerList and leaves found false, so no server is created
                            // here.
                            string serverUrl = GetDisplayServer(ref _defaultServerList, serName, out bool found);
                            if(found)
                            {
                                // The new server gets its extension ID from context and its URL
                                // from the list entry; its reachability is checked below.
                                _server = WWeldaVoServer.Create(ContextItems.ObjectByName("weldaVo.ExtensionID") as string);
                                _server.Url = serverUrl;
                            }                           
                        }
                    }
                }

                if (_server != null && _server.IsReachable)
                {
                    bool bLogin = this.Attempt2Login();
                    Log.TraceExit(bLogin.ToString());
                    return bLogin;
                }
            }

            Log.TraceExit();
            return false;
        }

        //this is common for most of the commands
        protected bool Attempt2Login(bool bypassIsReachable = false)
        {
            // If the unit-test marker is present, it returns false at once. An unreachable server
            // aborts the login unless bypassIsReachable is set. A server that is not active tries
            // its token first and runs AutoLogin only when there is no valid token. Success
            // registers the server, saves the config when a token exists, publishes the manager
            // and marks the command completed.
            Log.TraceEnter();
            if (ContextItems.ObjectByName("weldaVo.UnitTest") != null)
            {
                Log.TraceExit("Will not call AutoLogin");
                return false;
            }

            //If bypassIsReachable then we don't check if the server is reachable before we skip the login
            if (_server != null && bypassIsReachable == false && !_server.IsReachable)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteAborted;
                WProdCloudLog.Warn("The server " + _server.Url + " is not reachable (Attempt2Login)");
                Log.TraceExit();
                return false;
            }

            if (_server == null ||
                _server.IsConnected != IWEnumConnectionMode.iwConnectionModeActive)
            {
                bool tokenValid = false;

                //Check if token needs to be refreshed
                if (_server != null && _server.TokenExists)
                {
                    // The refresh comes first, so a token that can be renewed counts as valid and
                    // AutoLogin is skipped.
                    _server.RefreshTokenIfExpired();
                    
                    if (_server.IsTokenExpired)
                    {
                        // After a refresh that left no error message and error code 0, an expired
                        // token ends as Cancel; if an error was recorded, control falls through to
                        // AutoLogin.
                        if(_server.RestService != null && string.IsNullOrEmpty(_server.RestService.LastError) &&
                            _server.RestService.LastErrorCode==0)
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCancel;
                            Log.TraceExit();
                            return false;
                        }                        
                    }
                    else
                    {
                        tokenValid = true;
                    }
                }

                if (!tokenValid)
                {
                    // The login type is read before AutoLogin and is used in the failure message
                    // below.
                    var loginType = _server.LoginType;
                    int iStatus = 0;
                    string strStatus = string.Empty;
                    if (ContextItems.ObjectByName("weldaVo.UnitTest") == null) //not unit test
                    {
                        // A nonzero return means failure, and iStatus and strStatus then describe
                        // it.
                        if (_server.AutoLogin(out iStatus, out strStatus) != 0) //autologin & check login result
                        {
                            WProdCloudLog.Error("The server auto-login has failed (Attempt2Login), " +
                                String.Format("error code: {0}, description: {1}", iStatus, strStatus));
                          
                            if (iStatus != 0)
                            {
                                // Example: iStatus 401 is at least 200, so the message carries 401
                                // and the HTTP description Unauthorized; iStatus 150 with a
                                // non-Windows type throws E_LOGIN_FAILED2 formatted with that
                                // type.
                                if (iStatus < 200)
                                {
                                    // 000 to 199 are authentication related error codes                      
                                    if (loginType != IWEnumLoginType.iwEnumLoginWindows)
                                    {
                                        throw new WebException(string.Format(LocalizableResources.E_LOGIN_FAILED2, loginType));
                                    }
                                }
                                else
                                {
                                    //if 200 and above are not related to authentication                        
                                    throw new WebException(string.Format(LocalizableResources.IDS_ERROR_CODE, iStatus, HttpWorkerRequest.GetStatusDescription(iStatus)));
                                }
                                // Reached for nonzero codes below 200 (negatives included) when
                                // the login type is Windows.
                                throw new WebException(LocalizableResources.E_LOGIN_FAILED);

                            }
                            else
                            {
                                // A failed AutoLogin with status 0 ends as a cancel, without any
                                // exception.
                                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCancel;
                                Log.TraceExit();
                                return false;
                            }
                        }

                        // when "Collect Authentication Credentials" is set to "No" in Policy, 
                        // AutoLogin can return 0 (no error), however _server.TokenExists (Password Login) is false 
                        // (or even _server.IsConnected != IWEnumConnectionMode.iwConnectionModeActive)
                        if (!_server.TokenExists)
                        {
                            WProdCloudLog.Error("The security token does not exist");
                            throw new Exception(LocalizableResources.IDS_MISSING_TOKEN);
                        }

                    }
                }

            }

            // The first successful login becomes the preferred server; after that the server is
            // added or updated, and becomes preferred only when the caller supplied the
            // PreferredServer context item.
            if (g_serverMgr.PreferredServer == null)
            {
                g_serverMgr.PreferredServer = _server;
            }
            else
            {
                g_serverMgr.AddUpdateServer(_server);
                if (ContextItems.ObjectByName("weldaVo.Selected.PreferredServer") != null)
                {
                    g_serverMgr.PreferredServer = _server;
                }
            }

            // The configuration file is written only when the server holds a token.
            if (_server != null && _server.Token != null)
            {
                SaveConfigFile();
            }

            // Publishes the manager under the returned context item name so the caller can read it
            // after Execute.
            ContextItems.Add("weldaVo.ServerMgr", g_serverMgr);

            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCompleted;
            Log.TraceExit("return 0, reason : statusType: IWEnumCallbackStatusType.iwSucceeded");
            return true;

        }

        /// <summary>
        /// Opens the user configuration file whose location the manager holds and saves the server
        /// to it; the null-conditional skips the save when CreateInstance returns null.
        /// </summary>
        protected void SaveConfigFile()
        {
            Log.TraceEnter();
            if (_server != null)
            {
                IWUserConfigureFile userFile = WUserConfigureFile.CreateInstance(g_serverMgr.UserConfigureFile);
                userFile?.Save(_server);
            }
            Log.TraceExit();

        }

        /// <summary>
        /// Valid means non-null with a non-empty URL; reachability is not checked here.
        /// </summary>
        private bool IsValidServer()
        {
            if (_server == null || string.IsNullOrEmpty(_server.Url))
                return false;
            return true;
        }

        /// <summary>
        /// Gets configured dns timeout value that should be used during the autodiscovery
        /// from the configuration options (if set) or the HKCU registry.
        /// </summary>
        /// <returns>DNS timeout in seconds. Returns the configured value if it lies between 1 and 10,
        ///     otherwise returns DEFAULT_DNS_TIMEOUT.
        /// </returns>
        protected int GetConfiguredDnsTimeout()
        {
            string policyValueString = GetDnsTimeoutFromConfigFile();
            // Examples: an option of "7" gives 7; an option of "0" parses to 0 and yields 2
            // without reading the registry; "abc" fails to parse, so a registry value of 15 is
            // read and replaced by 2 because it lies outside 1 to 10.
            int timeoutValue =
                !string.IsNullOrEmpty(policyValueString) && int.TryParse(policyValueString, out int policyValue)
                    ? policyValue
                    // No valid configuration file values found, check registry instead
                    : GetDnsTimeoutFromRegistry();

            // Negative values are invalid or if dns timeout is infinity, use a reasonable
            // default instead to prevent long DNS timeouts scenarios                                
            if (timeoutValue <= 0 || timeoutValue >= 11)
            {
                return DEFAULT_DNS_TIMEOUT;
            }
            return timeoutValue;

        }

        /// <summary>
        /// Reads DnsTimeout from the manager's Autodiscover options; the empty default sends the
        /// caller to the registry.
        /// </summary>
        private string GetDnsTimeoutFromConfigFile()
        {
            return WOptionsManager.GetOptionValue(
             WServerMgr.Instance.Options,
             "Autodiscover",
             DNS_TIMEOUT,
             "");
        }

        /// <summary>
        /// Reads a DWORD under HKCU and uses 2 when the value is absent.
        /// </summary>
        private int GetDnsTimeoutFromRegistry()
        {
            return RegistryHandler.GetDWORDValue(
                rootKey: Registry.CurrentUser,
                registryPath: HKCU_AUTODISCOVER,
                name: DNS_TIMEOUT,
                defaultValue: DEFAULT_DNS_TIMEOUT);
        }

        /// <summary>
        /// Calls the Win32 InternetGetConnectedState; the connection flags are discarded and only
        /// the boolean result is used.
        /// </summary>
        private static bool IsNetworkConnectivityAvailable()
        {
            bool success = NativeMethods.InternetGetConnectedState(
                out int _,
                0);
            return success;
        }

        /// <summary>
        /// A new list is assigned first, so the out value is never null. It stays empty when there
        /// is no connectivity or domain, or when the first lookup has no answers.
        /// </summary>
        protected void GenerateDefaultServerURL(out List<string> serverList)
        {

            serverList = new List<string>();

            try
            {
                if (!IsNetworkConnectivityAvailable())
                {
                    return;
                }

                // The machine's DNS domain; an empty value ends discovery.
                string hostName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                if (string.IsNullOrEmpty(hostName))
                {
                    /**
                     * No AD or AAD domian name found. Return early and
                     * do not attempt to build autodiscovery host name.
                     */
                    return;
                }

                // Converts seconds to milliseconds, so 2 becomes 2000.
                int timeout = GetConfiguredDnsTimeout() * 1000;

                DnsClient dnsClient = new DnsClient(DnsClient.GetLocalConfiguredDnsServers(), timeout);

                // Hosts are probed from 1 upward and the loop stops at the first name with no
                // answers, so if 1 and 3 exist but 2 does not, 3 is never queried.
                int step = 1;
                string[] urlFormat = { AUTODISCOVERY_URL_FORMAT };

                while (true)
                {
                    var dnsHostName = string.Format(urlFormat[0], step, hostName);
                    Log.Debug("Autodiscovery: performing CNAME DNS resolve for " + dnsHostName);

                    // Send out the actual DNS CNAME request
                    DnsQueryOptions options = new DnsQueryOptions()
                    {
                        IsRecursionDesired = true,
                        IsEDnsEnabled = false
                    };

                    // A null response becomes a null list through the null-conditional and ends
                    // the loop; exceptions raised here leave through the catch and keep the
                    // entries already added.
                    var recordsList = dnsClient.Resolve(ARSoft.Tools.Net.DomainName.Parse(dnsHostName), RecordType.CName, RecordClass.INet, options)?.AnswerRecords;
                    if (recordsList == null || recordsList.Count == 0)
                    {
                        Log.Debug("Autodiscovery: DNS answer records are empty");
                        break;
                    }

                    foreach (var record in recordsList)
                    {
                        var cname = record as CNameRecord;
                        if (cname != null)
                        {
                            string serverUrl = cname.CanonicalName.ToString();
                            Log.Debug("Autodiscovery: resolved record with canonical name " + serverUrl);
                            // A fully qualified name such as srv.example.org. loses its trailing
                            // dot and gains the https scheme; a name without a trailing dot is
                            // added unchanged.
                            if (serverUrl.Substring(serverUrl.Length-1,1) == ".")
                            {
                                serverUrl = string.Format(DEFAULT_URL_FORMAT, serverUrl.Substring(0, serverUrl.Length-1));
                            }
                            serverList.Add(serverUrl);

                            Log.Debug("Autodiscovery: " + serverUrl + " is added to server list");
                        }

                    }

                    step += 1;
                }

            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and the caller gets whatever URLs were
                // collected.
                WProdCloudLog.PublishException(ExceptionType.iwGenericException, e, "GenerateDefaultServerURL");
                return;
            }
        }
        #endregion
        protected string GetDisplayServer(ref List<string> serList, string serverUrl, out bool found)
        {
            found = false;
            string server = serverUrl;
            if (string.IsNullOrEmpty(server) || serList == null)
            {
                return server;
            }
            for (int i = 0; i < serList.Count; i++)
            {
                // The substring test makes a short name match the first list entry that contains
                // it, so list order decides ties.
                if (string.Compare(serList[i], serverUrl, System.StringComparison.OrdinalIgnoreCase) == 0 ||
                    serList[i].ToLowerInvariant().Contains(serverUrl.ToLowerInvariant()))
                {
                    server = serList[i];
                    found = true;                  
                    break;
                }
            }
            if (!found)
            {
                if (UrlUtil.IsValidURL(serverUrl, true) == false)
                {
                    server = string.Format(DEFAULT_URL_FORMAT, serverUrl);
                }
                // The caller's list grows even though found stays false.
                serList.Add(server);   
            }
            return server;
        }
    }
}
