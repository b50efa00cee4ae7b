/*
 * Runs a co-author check-in by driving a command from the co-authoring extension inside this
 * process. After the base Execute has connected to the document server, it builds a context
 * holding the co-authored document and the integrated application and runs the extension command.
 * While that command runs, it asks back through its CheckinAsNewDocument event, and the upload is
 * handed to the base class. Once the extension returns, the document's checkout state decides
 * between success and cancel, and any exception marks the command failed and reports it.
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
    public class WCoAuthorCheckinCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorCheckinCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorCheckinCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorcheckincmd";
            // With RouteToNrl false the base Execute only connects and launches no nrl.exe, so
            // this class runs the extension itself.
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorCheckinCmd";
        }

        public override long Execute()
        {
            Log.TraceEnter();
            // A non-zero result from the base, for example when offline or for a portable
            // document, is passed on unchanged.
            long iReturn = base.Execute();
            if (iReturn != 0)
            {
                Log.TraceExit();
                return iReturn;
            }

            try
            {
                IManExt.IfCoAuthorCheckinCmd cmd = LoadClassICommand(ClassicICommandFullName) as IManExt.IfCoAuthorCheckinCmd;
                if (cmd == null)
                {
                    throw new InvalidDataException("command does not support IfCoAuthorShareCmd");
                }

                // The extension raises this event when it needs the file uploaded as a new
                // document, and the handler answers through e.NewDocument.
                cmd.CheckinAsNewDocument += new IManExt.WCheckinAsNewDocumentNotificationHandler(Cmd_CheckinAsNewDocument);

                var ctxItems = InitContextItems();
                var coauthoredDoc = GetCoauthoringDcoument();
                ctxItems.Add("CoAuthoringDocument", coauthoredDoc);

                object integratedApp = ContextItems.ObjectByName("IntegratedApplication");
                ctxItems.Add("IntegratedApplication", integratedApp);

                // The ID is taken before the extension runs so that the same document's checkout
                // can be checked afterwards. If DocumentObject is not an IWDocument, the null
                // dereference lands in the catch block.
                string cancelledTargetId = (coauthoredDoc.DocumentObject as IWDocument).ID;

                cmd.Execute(ctxItems, IWorkOptions.CreateInstance(DocumentServer, Options));

                // A checkout path that still marks the document as co-authored means the check-in
                // did not finish, so it is reported as cancelled and -1 is returned.
                if (IsCoauthoredDocument(cancelledTargetId))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.CMDEXESTAT_CANCELLED;
                    Log.Debug(string.Format("finishing co-authored document {0} is cancelled or failed", cancelledTargetId));
                    Log.TraceExit();
                    return -1;
                }
            }
            catch (Exception ex)
            {
                //Log the exception and comunicate to user if needed based on the preferences
                WProdCloudLog.PublishException(ExceptionType.EXCEPTIONTYPE_FAILURE, ex, ToString());

                CommandExecuteStatus = IWCommandExecuteStatus.CMDEXESTAT_FAILED;

                IWEnumCallbackStatusType rc = IWEnumCallbackStatusType.CLBK_OK;
                object o = null;
                Fire_ExecuteFailed(ex, ref o, ref rc);

                // The error box is shown only when the context has no "weldaVo.UnitTest" item.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, ToString(), null, true);
                    }
                }

                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Delegates to the base CheckinAsNewDocument; a null result there, from a failed save,
        /// leaves e.NewDocument null for the extension.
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
