using System;
using System.IO;

using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;


namespace weldaVo.iwCommands
{
    /// <summary>
    /// Worklist co-authoring command.
    /// </summary>
    public class WCoAuthorWorklistCmd : WCoauthoringBaseCmd
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WCoAuthorWorklistCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorWorklistCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorworklistcmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorWorklistCmd";
        }

        /// <summary>
        /// Execute worklist co-authoring command.
        /// </summary>
        /// <returns>
        /// 0 if succeeded, the base status if the base execution failed, -1 if the command failed.
        /// </returns>
        /// <remarks>
        /// Changes from base class:
        /// 1. Cast callee with IfCoAuthorWorklistCmd. An exception will be thrown, if the implementation doesn't support this interface.
        /// 2. Register handles for the events defined in the interface.
        /// 3. Create worklist command specific context items via call InitContextItems().
        /// 4. Call IWorkManagedCommand::Execute(). This is the call to execute iw_command configured in the shared config.
        /// When this function returns, it means the command execution is done.
        /// 5. Un-register events.
        /// </remarks>
        public override long Execute()
        {
            Log.TraceEnter();

            // A nonzero base status is passed back unchanged and the worklist command is never
            // loaded.
            long status = base.Execute();
            if (status != 0)
            {
                Log.TraceExit();
                return status;
            }

            try
            {
                //>>> Core execution of the command
                WeldaVoWork.Extension.CoAuthor.IfCoAuthorWorklistCmd coAuthWorklistCmd = LoadClassICommand(ClassicICommandFullName) as WeldaVoWork.Extension.CoAuthor.IfCoAuthorWorklistCmd;
                if (coAuthWorklistCmd == null)
                {
                    throw new InvalidDataException("command does not support IfCoAuthorWorklistCmd");
                }

                // Handlers must be attached before Execute, because the worklist raises these
                // events while Execute is still running.
                coAuthWorklistCmd.CoauthorOpen += Cmd_CoauthorOpen;
                coAuthWorklistCmd.CoauthorShare += Cmd_CoauthorShare;
                coAuthWorklistCmd.CoauthorStop += Cmd_CoauthorStop;
                coAuthWorklistCmd.CoauthorSync += Cmd_CoauthorSync;
                coAuthWorklistCmd.CoauthorUnlock += Cmd_CoauthorUnlock;
                coAuthWorklistCmd.RevisionCompare += Cmd_RevisionCompare;

                WeldaVoWork.Extension.CoAuthor.IfIWorkContextItems contextItems = InitContextItems();

                coAuthWorklistCmd.Execute(contextItems, IWorkOptions.CreateInstance(DocumentServer, Options));

                // Reached only when Execute returns normally; if it throws, the handlers stay
                // attached to the loaded command object.
                coAuthWorklistCmd.CoauthorOpen -= Cmd_CoauthorOpen;
                coAuthWorklistCmd.CoauthorShare -= Cmd_CoauthorShare;
                coAuthWorklistCmd.CoauthorStop -= Cmd_CoauthorStop;
                coAuthWorklistCmd.CoauthorSync -= Cmd_CoauthorSync;
                coAuthWorklistCmd.CoauthorUnlock -= Cmd_CoauthorUnlock;
                coAuthWorklistCmd.RevisionCompare -= Cmd_RevisionCompare;
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.WASM_EXCEPTION_COAUTHORING, e, this.ToString());

                // Any exception, including a missing interface, is reported as PluginFailed and
                // the method returns -1.
                CommandExecuteStatus = IWCommandExecuteStatus.PluginFailed;
                IWEnumCallbackStatusType callbackResult = IWEnumCallbackStatusType.ErrorCallbackLevelsDone;
                Object objGak = null;
                Fire_ExecuteFailed(e, ref objGak, ref callbackResult);

                // With an "weldaVo.UnitTest" context item present, the error box is skipped so no
                // modal dialog blocks the run; the failure is still logged, fired and returned as
                // -1.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, ToString(), null, true);
                    }
                }

                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Called when stop co-authoring command is completed.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event.
        /// </param>
        /// <param name="e">
        /// Command execution arguments.
        /// </param>
        private void Cmd_CoauthorStop(object sender, WeldaVoWork.Extension.CoAuthor.WDocumentNotificationArgs e)
        {
            // Stopping co-authoring hands the document to a separate check-in command whose
            // CheckinAsNewDocument request is served by this command.
            WeldaVoWork.Extension.CoAuthor.IfCoAuthorCheckinCmd coAuthCheckinAsCmd = LoadClassICommand("WeldaVoWork.Extension.CoAuthor.CoAuthorCheckinCmd") as WeldaVoWork.Extension.CoAuthor.IfCoAuthorCheckinCmd;
            if (coAuthCheckinAsCmd == null)
            {
                // Thrown inside the event handler, so it goes back to the worklist command that
                // raised CoauthorStop, not to the catch in Execute unless that command lets it
                // through.
                throw new InvalidDataException("command does not support IfCoAuthorCheckinCmd");
            }
            coAuthCheckinAsCmd.CheckinAsNewDocument += Cmd_CheckinAsNewDocument;
            WeldaVoWork.Extension.CoAuthor.IfIWorkContextItems contextItems = InitContextItems();
            // Uses a fresh set of context items plus the stopped document under
            // "CoAuthoringDocument", so the check-in command knows which copy to check in.
            contextItems.Add("CoAuthoringDocument", e.Document);
            coAuthCheckinAsCmd.Execute(contextItems, IWorkOptions.CreateInstance(DocumentServer, Options));
            // Detached after Execute returns, since the request can only arrive while the check-in
            // command runs.
            coAuthCheckinAsCmd.CheckinAsNewDocument -= Cmd_CheckinAsNewDocument;
        }

        /// <summary>
        /// Called when checkin as command request the session to checkin given document.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event.
        /// </param>
        /// <param name="e">
        /// checkin as command execution arguments.
        /// </param>
        private void Cmd_CheckinAsNewDocument(object sender, WeldaVoWork.Extension.CoAuthor.WCheckinAsNewDocumentNotificationArgs e)
        {
            // e.Document.DocumentObject must be an IWDocument, otherwise null is passed on.
            IWDocument newDocument = CheckinAsNewDocument(e.Document.DocumentObject as IWDocument, e.CheckinFileName, e.KeepCheckedout);
            // A null result is passed back as a null NewDocument instead of being wrapped, so the
            // requesting command can tell that no document was created.
            e.NewDocument = (newDocument == null) ? null : IWorkDocument.CreateInstance(newDocument, DocumentServer);
        }

        /// <summary>
        /// If the base connect fails or throws, falls back to the preferred server through
        /// HandleSnapConnect and, on success, makes that server the DocumentServer for the rest of
        /// the command.
        /// </summary>
        protected override int SnapConnect()
        {
            Log.TraceEnter();

            int result = -1;
            try
            {
                result = base.SnapConnect();
            }
            catch
            { ;}

            if (result != 0)
            {
                IWWeldaVoServer server = WServerMgr.Instance.PreferredServer;
                result = (int)Utilities.HandleSnapConnect(this, ref server);
                if (result != 0)
                {
                    // Returns -1 rather than the helper's own status, so callers see a single
                    // failure value for any connection failure.
                    CommandExecuteStatus = IWCommandExecuteStatus.NoConnectionFailure;
                    Log.TraceExit("return : null, reason : no connection.");
                    return -1;
                }
                DocumentServer = server;
            }

            Log.TraceExit();
            return 0;
        }
    }

    /// <summary>
    /// Extended worklist invite people command
    /// </summary>
    public class WCoAuthorInvitePeopleCmd : WCoauthoringBaseCmd
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WCoAuthorInvitePeopleCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorInvitePeopleCmd";
            ClassicICommandProgID = "imanextcoauthor.invitepeoplecmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.InvitePeopleCmd";
        }
    }

    /// <summary>
    /// Co-authoring open command.
    /// </summary>
    public class WCoAuthorOpenCmd : WCoauthoringBaseCmd
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WCoAuthorOpenCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorOpenCmd";

            ClassicICommandProgID = "imanextcoauthor.coauthoropencmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorOpenCmd";
        }
    }
}
