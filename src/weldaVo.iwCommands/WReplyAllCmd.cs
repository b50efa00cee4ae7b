/*
 * Handles a Reply All mail action on the selected items: it allows downloads in the context, sets
 * the file operation to mail, lets the base file-open command prepare the files, then passes the
 * context to CMailCommon for the reply-all action. Afterwards each selected document gets an
 * attached/linked history entry on its own server, recording the process name and machine name.
 * Any exception is published, reported through the failed event and, outside unit tests, shown in
 * an error box, and Execute returns -1; otherwise it returns 0.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    [ExcludeFromCodeCoverage]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WReplyAllCmd")]
    [DefaultMember("Name")]
    [Guid("6547FEE1-F871-409F-90F2-ECC36742550F")]
    [ComVisible(true)]
    public class WReplyAllCmd : WFileOpenCmd
    {
        private System.Drawing.Image _picture;

        public WReplyAllCmd():base()
        {
            this.Name = typeof(WReplyAllCmd).ToString();

        }
        /// <summary>
        /// The setter keeps only System.Drawing.Image values; any other object is stored as null,
        /// so the getter then returns null.
        /// </summary>
        public override Object Picture
        {
            get
            {
                return _picture;
            }
            set
            {
                _picture = value as System.Drawing.Image;

            }
        }

        public override long Execute()
        {
            try
            {
                // This local is passed by ref to CMailCommon, and the history lookup below reads
                // it, while the server connection reads the ContextItems property.
                IWContextItems contextItems = ContextItems;
                // The download flag and the mail file operation are set before base.Execute, so
                // they are in place when the base file-open logic runs.
                contextItems.Add("weldaVo.Open.AllowDownload", true);
                FileOperation = IWEnumAttemptFileOperation.iEAF_Mail;

                //Call the common action performed on all submenus
                base.Execute();

                CMailCommon mailCommon = new CMailCommon(ref contextItems, MailAction.Mail_ReplyAll, this);
                mailCommon.DoAction();

                #region [To add history entry for Reply all - EmailLink]
                object obj = null;
                obj = contextItems.ObjectByName("weldaVo.SelectedWObjects");
                if (obj != null)
                {
                    IWObjects selectedObjects = (WObjects)obj;
                    // Filter narrows the selection to document entries; the as-cast below still
                    // skips any entry that is not an IWDocument.
                    selectedObjects = selectedObjects.Filter(WSTypes.wsDocument);
                    if (selectedObjects != null)
                    {
                        foreach (object x in selectedObjects)
                        {
                            IWDocument document = x as IWDocument;
                            if (document != null)
                            {
                                // The connection is stored in the inherited _server field, so
                                // after the loop that field refers to the server of the last
                                // document processed.
                                this._server = WServerMgr.Instance.Connect2DocServer(document, ContextItems);

                                #region "History Log"
                                WDocumentHistory oDocHistory = new WDocumentHistory();
                                oDocHistory.activity_code = IWDocumentHistoryType.iDocumentHistoryType_ATTACHED_LINKED;
                                oDocHistory.application = Process.GetCurrentProcess().ProcessName.ToUpperInvariant();
                                oDocHistory.location = Environment.MachineName;

                                // One history update per document; an exception here stops the
                                // loop and reaches the catch, which returns -1 even though the
                                // mail action has already run.
                                _server.RestAgency.DocumentAgent.UpdateDocumentHistory(document, oDocHistory);
                                #endregion "History Log"
                            }
                        }
                    }
                }
                #endregion [To add history entry for Reply all - EmailLink]
            }
            catch (Exception exp)
            {
                WProdCloudLog.PublishException(ExceptionType.UnhandledException, exp, this.ToString());
                CommandExecuteStatus = IWCommandExecuteStatus.iCES_FAILED;
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iCS_NoAction;
                object obj = null;
                Fire_ExecuteFailed(exp, ref obj, ref status);

                // Same unit-test guard as the other commands: the error dialog is skipped when
                // "weldaVo.UnitTest" is present in the context.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(exp, this.ToString());
                    }
                }
                return -1;
            }

            return 0;
        }
    }
}
