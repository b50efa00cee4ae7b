/*
 * Puts the shared server manager into the command's context items, and also the server collection
 * when that collection has servers, and logs servers out through a separate helper class.
 * WGetAvailableServers is a COM-visible command: its Execute runs the base command logic first,
 * then reads the WServerMgr singleton that the constructor captured. Failures are published,
 * reported through the failed event and shown in an error box unless a unit-test marker is
 * present. WLogoutCmd reads the same singleton's AllServers each time it runs and calls Logout on
 * each server, publishing any exception instead of rethrowing it.
 */
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwRestServices;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WGetAvailableServers")]
    [DefaultMember("Name")]
    [Guid("AE012D9C-E480-4A98-BAF3-937AA2C0CFD1")]
    [ComVisible(true)]
    public class WGetAvailableServers : WBaseCommand
    {
        private string _allServersConfigFile;
        /// <summary>
        /// Singleton captured once at construction; Execute adds this same object to the context
        /// under "weldaVo.ServerMgr".
        /// </summary>
        private WServerMgr _serverMgr;
        protected Utilities _oUtil;

        public WGetAvailableServers() : base()
        {
            _serverMgr = WServerMgr.Instance;
            Name = typeof(WConnectCmd).ToString();
            CommandType = IWCommandType.iWInternal;
            Screentip = Description = Common.Properties.LocalizableResources.S_WCONNECTCMD_SCREENTIP;
            Label = Description;
            Supertip = Common.Properties.LocalizableResources.S_WGETSERVERSCMD_SUPERTIP;
            Picture = Properties.Resources.weldaVo;
            _allServersConfigFile = string.Empty;
            _oUtil = new Utilities();
        }
        //------------------------------- METHODS -------------------------------
        /// <summary>
        /// Get the Servers Collection
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            base.Execute();
            try
            {
                // The manager is added before the server check, so it is in the context whether or
                // not servers exist; if ContextItems is null, the ?. operator skips both adds.
                this.ContextItems?.Add("weldaVo.ServerMgr", _serverMgr);
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iCS_NoAction;

                // A null or empty collection skips the result item and the succeeded event but
                // still falls through to return 0, so callers must inspect the context rather than
                // the return code.
                if (_serverMgr.AllServers != null && _serverMgr.AllServers.Count>0)
                {
                    // Provide a list of servers as a result
                    this.ContextItems?.Add("weldaVo.AvailableServers", _serverMgr.AllServers);
                    Fire_ExecuteSucceeded(ref status);
                    Log.TraceExit("return : null, reason : no connection.");
                    return 0;
                }
            }
            catch (System.Exception exp)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iCES_FAILED;
                WProdCloudLog.PublishException(ExceptionType.UnhandledException, exp, this.ToString());
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iCS_NoAction;
                object obj = null;
                Fire_ExecuteFailed(exp, ref obj, ref status);

                // A "weldaVo.UnitTest" context item suppresses the modal error box so automated
                // runs do not block on a dialog.
                if (ContextItems?.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(exp, this.ToString());
                    }
                }
                Log.TraceExit();
                // -1 is the only failure return; both non-failure paths return 0.
                return -1;
            }
            Log.TraceExit();
            return 0;
        }
    }
    public class WLogoutCmd
    {
        public void LogoutServer(IWWeldaVoServer serverToLogout)
        {
            // A null server is ignored rather than raising an error.
            if (serverToLogout != null)
            {
                serverToLogout.Logout();
            }
        }

        public void Execute()
        {
            Log.TraceEnter();

            try
            {
                IWWeldaVoServers servers = WServerMgr.Instance.AllServers;
                if (servers != null)
                {
                    // A Logout that throws ends the loop, so servers after it are not logged out;
                    // the exception is only published.
                    foreach (IWWeldaVoServer iwManageServer in servers)
                    {
                        iwManageServer.Logout();
                    }
                }
            }
            catch (System.Exception exp)
            {
                WProdCloudLog.PublishException(ExceptionType.UnhandledException, exp, "LogoutCmd");
            }
            Log.TraceExit();
        }
    }
}
