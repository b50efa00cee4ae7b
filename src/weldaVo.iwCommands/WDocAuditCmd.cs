/*
 * Records one audit-trail entry on the document server for a document named in the command's
 * context items. Execute reads the history type, which is required. It also reads the printed page
 * count (for print entries), the comments and the edit duration. It then resolves the document in
 * up to three steps: the selected object itself, an online lookup through
 * WRequestOnlineObjectsCmd, or the local file path. Once a server connection is in place, it
 * passes everything to UpdateAuditTrail, which builds a WDocumentHistory and posts it through the
 * server's document agent; 0 means the server accepted it.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using System.Net;
using System.Diagnostics;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Update audit trail file
    /// </summary>
    [ComVisible(true)]
    [Guid("E1310EA3-E85F-4C33-9325-161DC81A6CAC")]
    [ProgId("weldaVo.iwCommands.WDocAuditCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    public class WDocAuditCmd : WBaseCommand
    {
        /// <summary>
        /// Connection used for the update. It is set either while resolving a selection that is not
        /// a document, or later from the resolved document, and UpdateAuditTrail reads it.
        /// </summary>
        private IWWeldaVoServer _server;

        /// <summary>
        /// Constructor
        /// </summary>
        public WDocAuditCmd()
        {
            this.Name = "weldaVo.iwCommands.WDocAuditCmd";
            this.CommandType = IWCommandType.iwFileSystemCommand;
            this.Label = this.Description = LocalizableResources.S_WDOCAUDITCMD_DESCRIPTION;

            _server = null;
            // Fills AcceptedContextItems with the context item names this command declares.
            InitContextItemsHelper();
        }

        /// <summary>
        /// Execute the command to Update audit trail file
        /// </summary>
        /// <returns>0 for success, otherwise return -1</returns>
        public override long Execute()
        {
            Log.TraceEnter();
            long lStatus = -1;
            base.Execute();  //ensure resource is set.

            try
            {
                // Incomplete Information Check.
                var oAuditTrailType = this.ContextItems.ObjectByName("weldaVo.AuditTrailType");
                // The history type is the only mandatory input. Without it the command is marked
                // not executable, and the warning box appears only when the UI is visible and no
                // weldaVo.UnitTest item is present.
                if (oAuditTrailType == null)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdNotExecutable;
                    if (this.ContextItems.ObjectByName("weldaVo.UnitTest") == null && IsUIVisible)
                    {
                        iwMessageBox.Show(LocalizableResources.E_MISSING_HISTORY_TYPE, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    Log.TraceExit(string.Format("return -1 : reason : missing contextitem : {0}", "weldaVo.AuditTrailType"));
                    return lStatus;
                }

                // Enum.ToObject maps an integral value (or a boxed enum) to the member with that
                // numeric value. A value of another type, such as a string, throws, and the
                // general catch block below handles it.
                IWDocumentHistoryType histType = (IWDocumentHistoryType)Enum.ToObject(typeof(IWDocumentHistoryType), oAuditTrailType);

                int pages = 0;
                // The page count is read only for print entries; every other history type records
                // 0 pages. Convert.ChangeType turns, for example, the string "12" or a boxed long
                // 12 into the int 12.
                if (histType.Equals(IWDocumentHistoryType.iwPrintDocument))
                {
                    var oAuditPrintPages = this.ContextItems.ObjectByName("weldaVo.AuditPrintedPages");
                    if (oAuditPrintPages != null)
                    {
                        pages = (int)Convert.ChangeType(oAuditPrintPages, typeof(int));
                    }
                }

                string auditComments = this.ContextItems.ObjectByName("weldaVo.AuditComments") as string;

                IWDocument wDoc = this.ContextItems.ObjectByName("weldaVo.SelectedWObject") as IWDocument;
                // When the selection is not already an IWDocument, the document is fetched online.
                // The command connects to the server that owns the object, runs
                // WRequestOnlineObjectsCmd for it, and keeps the first returned object.
                if (wDoc == null)
                {
                    var selectedWObj = this.ContextItems.ObjectByName("weldaVo.SelectedWObject");
                    if (selectedWObj != null)
                    {
                        _server = WServerMgr.Instance.Connect2DocServerByWObject(selectedWObj as IWObject, ContextItems);
                        // Only online mode goes on from here. Any other connection state returns
                        // -1 and leaves CommandExecuteStatus unchanged.
                        if (_server == null || _server.IsConnected != IWEnumConnectionMode.iwOnlineMode)
                        {
                            Log.TraceExit();
                            return lStatus;
                        }
                        WRequestOnlineObjectsCmd objectsCmd = new WRequestOnlineObjectsCmd()
                        {
                            Options = Options,
                            BrowseObjectType = IWEnumBrowseObjectType.iwObjectTypeDocument,
                            SelectedDoc = selectedWObj as IWObject
                        };
                        objectsCmd.Initialize(ContextItems);
                        objectsCmd.Execute();
                        // A null or empty ReturnedObjects leaves wDoc null, so the local-path
                        // fallback below still gets a turn.
                        wDoc = objectsCmd.ReturnedObjects?.Count > 0 ? objectsCmd.ReturnedObjects.Item(0) as IWDocument : null;
                    }
                }
                // Last source: map a local file path to its managed document.
                if (wDoc == null)
                {
                    string path = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                    if (!string.IsNullOrEmpty(path))
                    {
                        wDoc = WDocumentManager.GetWObjectFromPath(path);
                    }
                }
                // None of the three sources produced a document, so the command fails.
                if (wDoc == null)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                    Log.TraceExit();
                    return lStatus;
                }

                // Skipped when the online branch above has already connected. The field also keeps
                // its value between Execute calls on the same instance.
                if (this._server == null)
                {
                    this._server = WServerMgr.Instance.Connect2DocServer(wDoc, this.ContextItems);
                    if (this._server == null || !this._server.Connected)
                    {
                        Log.TraceExit("No connection.");
                        return lStatus;
                    }
                }

                var oEditDuration = this.ContextItems.ObjectByName("weldaVo.AuditEditDuration");

                // The status is executable while the update runs, then succeeded for 0 and failed
                // for any other result.
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecutable;
                lStatus = this.UpdateAuditTrail(histType, pages, auditComments, wDoc, oEditDuration);
                if (lStatus == 0)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteSucceeded;
                }
                else
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                }

                // UpdateAuditTrail returns only 0 or -1, so this warning accompanies every failed
                // update when the UI is shown outside unit tests.
                if (lStatus == -1 && this.ContextItems.ObjectByName("weldaVo.UnitTest") == null && IsUIVisible)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                    iwMessageBox.Show(
                        String.Format(LocalizableResources.E_NO_REQUIRED_INFO_4_AUDIT, wDoc.ID, histType, "ApplicationName", histType),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (WebException ex)
            {
                // Web failures go to CheckWebException and come back as -1, without the event,
                // logging and error box of the general handler.
                CheckWebException(ex);
                Log.TraceExit();
                return -1;
            }
            catch (System.Exception e)
            {
                // Any other exception marks the command failed, publishes the exception, and
                // raises ExecuteFailed. It then shows an error box unless weldaVo.UnitTest is
                // present.
                this.CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteFailed;
                WProdCloudLog.PublishException(ExceptionType.PRODUCT, e, this.ToString());
                object oMessage = null;
                IWEnumCallbackStatusType eStatus = IWEnumCallbackStatusType.iwCallbackContinue;
                Fire_ExecuteFailed(e, ref oMessage, ref eStatus);

                if (this.ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, this.ToString());
                    }
                }
                lStatus = -1;
            }
            Log.TraceExit();
            return lStatus;
        }

        /// <summary>
        /// Update audit trail file
        /// </summary>
        /// <param name="iwHistType">Document History Type</param>
        /// <param name="pages">Number of printed pages</param>
        /// <param name="strAuditComments">Audit comments</param>
        /// <param name="wDoc">IWDocument obj</param>
        /// <param name="oAuditEditDuration">Edit duration</param>
        /// <returns>0 for success, otherwise return -1</returns>
        private long UpdateAuditTrail(IWDocumentHistoryType iwHistType, int pages, string strAuditComments,
            IWDocument wDoc, object oAuditEditDuration)
        {
            // Guards direct calls made without a connection; Execute reaches this point only after
            // _server has been set.
            if(this._server == null)
            {
                return -1;
            }
            // Each entry carries the activity type, the running process name in upper case, the
            // machine name, the comments, the page count and the duration.
            WDocumentHistory wDocHistory = new WDocumentHistory()
            {
                activity_code = iwHistType,
                application = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToUpper(),
                comments = strAuditComments,
                location = Environment.MachineName,
                pages_printed = pages,
                duration = oAuditEditDuration != null ? (long)oAuditEditDuration : 0
            };


            bool result = _server.RestAgency.DocumentAgent.UpdateDocumentHistory(wDoc, wDocHistory);

            // Maps the agent's boolean result onto the command's 0/-1 convention.
            return result ? 0 : -1;
        }

        /// <summary>
        /// Initialize Context Items
        /// </summary>
        private void InitContextItemsHelper()
        {
            // Builds a new list and assigns it to the base property, replacing whatever list was
            // there before.
            this.AcceptedContextItems = new ArrayList();
            this.AcceptedContextItems.Add("ApplicationName");
            this.AcceptedContextItems.Add("weldaVo.AuditTrailType");
            this.AcceptedContextItems.Add("weldaVo.AuditPrintedPages");
            this.AcceptedContextItems.Add("weldaVo.AuditComments");
            this.AcceptedContextItems.Add("weldaVo.SelectedWObject");
            this.AcceptedContextItems.Add("weldaVo.SelectedWObjects");
            this.AcceptedContextItems.Add("weldaVo.Local.FileFullName");
        }
    }
}
