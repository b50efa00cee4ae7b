/*
 * Strips the embedded weldaVo properties from a local file named by weldaVo.Local.FileFullName.
 * Execute checks that the file exists, then picks a server: the server of the managed document
 * mapped from the path, or else the preferred server. The server serves only to supply the login
 * user's email to WMailDocument.RemoveMailFileWProperties, after which the command raises its
 * success event.
 */
using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Common.Properties;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Removes embedded weldaVo properties from mailed files.
    /// </summary>
    [ComVisible(true)]
    [Guid("E09B140D-CBA5-4824-8D55-F0707BECD268")]
    [ProgId("weldaVo.iwCommands.WRemoveSmartDocumentTagCmd")]
    [ClassInterface(ClassInterfaceType.None)]

    [DefaultMember("Name")]
    public class WRemoveSmartDocumentTagCmd : WBaseCommand
    {
        private ArrayList _acceptedContextItems;
        private IWWeldaVoServer _server;

        public WRemoveSmartDocumentTagCmd()
        {
            this.Name = "weldaVo.iwCommands.WRemoveSmartDocumentTagCmd";
            this.CommandType = IWCommandType.iwFileSystemCommand;
            this._acceptedContextItems = new ArrayList();
            InitContextItemsHelper();
        }

        public override ArrayList AcceptedContextItems
        {
            get
            {
                return _acceptedContextItems;
            }
        }

        public override long Execute()
        {
            Log.TraceEnter();
            long lStatus = -1;

            // Reset on every run, so a server left over from an earlier run is not reused.
            _server = null;

            base.Execute();  //ensure resource is set.
            try
            {
                object oMessage = null;
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuting;
                IWEnumCallbackStatusType eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                string path = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                // FileExists returns 0 for a missing file, so a blank path or a missing file makes
                // the command not executable.
                if (string.IsNullOrWhiteSpace(path) || FileUtil.FileExists(path) == 0)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdNotExecutable;
                    Log.TraceExit("return -1 : reason : missing context item.");
                    return lStatus;
                }

                // The file need not belong to a managed document; a null result falls through to
                // the preferred server.
                IWDocument wDoc = WDocumentManager.GetWObjectFromPath(path);
                if (wDoc != null)
                {
                    this._server = wDoc?.Server;
                }

                if (this._server == null)
                {
                    this._server = WServerMgr.Instance.PreferredServer;
                }

                // Both null-conditionals let a missing server or login user pass a null email
                // through instead of throwing.
                WMailDocument.RemoveMailFileWProperties(path, _server?.LoginUser?.email);

                // On success the status stays at executable. Callers see success through the
                // return value 0 and the ExecuteSucceeded event.
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecutable;
                eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                Fire_ExecuteSucceeded(ref oMessage, ref eStatus);
                lStatus = 0;
            }
            catch (WebException ex)
            {
                IWEnumCallbackStatusType eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                // Web failures go to the shared handler with a continue callback status, and no
                // error box is shown.
                Utilities.CheckWebException(ex, this, ref eStatus);
                Log.TraceExit();
                return -1;
            }
            catch (System.Exception ex)
            {
                // Any other exception marks the command failed, publishes it and raises
                // ExecuteFailed. The error box appears only outside unit tests.
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                WProdCloudLog.PublishException(ExceptionType.PRODUCT, ex, this.ToString());
                object oMessage = null;
                IWEnumCallbackStatusType eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                Fire_ExecuteFailed(ex, ref oMessage, ref eStatus);

                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, this.ToString());
                    }
                }
                lStatus = -1;
            }

            Log.TraceExit();
            return lStatus;
        }

        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add("weldaVo.Local.FileFullName");
        }

    }
}
