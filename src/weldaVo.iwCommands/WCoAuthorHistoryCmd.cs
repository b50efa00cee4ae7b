/*
 * Shows co-authoring history by running the extension's history command in process, after the base
 * Execute has connected to the server. Six extension events (open, share, stop, sync, unlock and
 * revision compare) are routed to handlers on this class for as long as the extension command
 * runs, and they are detached again when it returns. The stop handler starts a nested run of the
 * extension's check-in command, whose new-document request is served by the base class upload.
 * Errors go through CheckCommonException and yield -1.
 */
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public partial class WCoAuthorHistoryCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorHistoryCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorHistoryCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorhistorycmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorHistoryCmd";
        }

        public override long Execute()
        {
            Log.TraceEnter();
            long iReturn = base.Execute();
            if (iReturn != 0)
            {
                Log.TraceExit();
                return iReturn;
            }

            try
            {
                IManExt.IfCoAuthorHistoryCmd cmd = LoadClassICommand(ClassicICommandFullName) as IManExt.IfCoAuthorHistoryCmd;
                if (cmd == null)
                {
                    throw new InvalidDataException("command does not support IfCoAuthorHistoryCmd");
                }

                // These subscriptions let the history dialog call back into the host while
                // cmd.Execute is running.
                cmd.CoauthorOpen += new IManExt.WDocumentNotificationHandler(Cmd_CoauthorOpen);
                cmd.CoauthorShare += new IManExt.WDocumentNotificationHandler(Cmd_CoauthorShare);
                cmd.CoauthorStop += new IManExt.WDocumentNotificationHandler(Cmd_CoauthorStop);
                cmd.CoauthorSync += new IManExt.WDocumentNotificationHandler(Cmd_CoauthorSync);
                cmd.CoauthorUnlock += new IManExt.WDocumentNotificationHandler(Cmd_CoauthorUnlock);
                cmd.RevisionCompare += new IManExt.WFileCompareNotificationHandler(Cmd_RevisionCompare);

                var ctxItems = InitContextItems();
                var coauthoredDoc = GetCoauthoringDcoument();
                ctxItems.Add("CoAuthoringDocument", coauthoredDoc);

                // The handlers may run during this call, so DocumentServer and Options must
                // already be set by the base Execute.
                cmd.Execute(ctxItems, IWorkOptions.CreateInstance(DocumentServer, Options));

                // Removing a fresh delegate works because delegates with the same target and
                // method compare equal. These lines run only on the normal path; an exception from
                // Execute jumps to the catch with the handlers still attached.
                cmd.CoauthorOpen -= new IManExt.WDocumentNotificationHandler(Cmd_CoauthorOpen);
                cmd.CoauthorShare -= new IManExt.WDocumentNotificationHandler(Cmd_CoauthorShare);
                cmd.CoauthorStop -= new IManExt.WDocumentNotificationHandler(Cmd_CoauthorStop);
                cmd.CoauthorSync -= new IManExt.WDocumentNotificationHandler(Cmd_CoauthorSync);
                cmd.CoauthorUnlock -= new IManExt.WDocumentNotificationHandler(Cmd_CoauthorUnlock);
                cmd.RevisionCompare -= new IManExt.WFileCompareNotificationHandler(Cmd_RevisionCompare);
            }
            catch (Exception ex)
            {
                //Log the exception and comunicate to user if needed based on the preferences
                CheckCommonException(ex);
                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Stopping co-authoring from the history view runs the extension's check-in for the
        /// document carried by the event. Unlike WCoAuthorCheckinCmd, it adds no
        /// IntegratedApplication item and does not check for cancellation afterwards.
        /// </summary>
        private void Cmd_CoauthorStop(object sender, IManExt.WDocumentNotificationArgs e)
        {
            IManExt.IfCoAuthorCheckinCmd checkinCmd
                = LoadClassICommand("WeldaVoWork.Extension.CoAuthor.CoAuthorCheckinCmd") as IManExt.IfCoAuthorCheckinCmd;
            if (checkinCmd == null)
            {
                throw new InvalidDataException("command does not support IfCoAuthorCheckinCmd");
            }

            // The upload request from the nested check-in is served by the same new-document
            // handler that follows.
            checkinCmd.CheckinAsNewDocument += new IManExt.WCheckinAsNewDocumentNotificationHandler(Cmd_CheckinAsNewDocument);

            var ctxItems = InitContextItems();
            ctxItems.Add("CoAuthoringDocument", e.Document);
            checkinCmd.Execute(ctxItems, IWorkOptions.CreateInstance(DocumentServer, Options));
        }

        /// <summary>
        /// A null from the base upload, which happens when the save failed, leaves e.NewDocument
        /// null.
        /// </summary>
        private void Cmd_CheckinAsNewDocument(object sender, IManExt.WCheckinAsNewDocumentNotificationArgs e)
        {
            var newDoc = CheckinAsNewDocument(
                e.Document.DocumentObject as IWDocument, 
                e.CheckinFileName, 
                e.KeepCheckedout);
            e.NewDocument = newDoc == null ? null : IWorkDocument.CreateInstance(newDoc, DocumentServer);
        }
    }
}
