/*
 * Handles a reply to a selected file. It opens the file with download allowed, runs the mail reply
 * action and then records a reply entry in the history of each selected document on that
 * document's server. Any exception is logged and ExecuteFailed is raised. An error box is shown
 * unless a unit-test marker is present in the context, and the command then returns the failure
 * code.
 */
using System;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Reflection;
using Com.weldaVo.iwCommandUtilities;
using System.Windows.Forms;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// ReplyCmd Interface
    /// </summary>

    [ExcludeFromCodeCoverage]
    [ComVisible(true)]
    [Guid("5ABC2CBB-B76F-4424-B3E7-7CE973F6D4CC"), ProgId("weldaVo.iwCommands.WReplyCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    public class WReplyCmd : WFileOpenCmd
    {
        /// <summary>
        /// Holds the value for Picture; any value that is not an Image is stored as null.
        /// </summary>
        private System.Drawing.Image _picture;

        public WReplyCmd() : base()
        {
            base.Name = "weldaVo.iwCommands.WReplyCmd";
        }

        #region CommandIntefaces
        public override System.Object Picture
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
        #endregion


        public override long Execute()
        {
            try
            {
                IWContextItems contextData = base.ContextItems;
                // Lets the base open command download the file when it is needed.
                contextData.Add("weldaVo.Open.AllowDownload", true);
                // The open and close flags are combined, so the base command handles the file as
                // an open followed by a close.
                FileOperation = (IWEnumAttemptFileOperation)IWEnumAttemptFileOperation.IW_FILEOP_OPEN
                | (IWEnumAttemptFileOperation)IWEnumAttemptFileOperation.IW_FILEOP_CLOSE;
                // The file is opened first; the mail reply action then runs against the same
                // context data.
                base.Execute();
                CMailCommon mailCommon = new CMailCommon(ref contextData, MailAction.Mail_Relply, this);
                mailCommon.DoAction();
                object selectedObjects = contextData.ObjectByName("weldaVo.SelectedWObjects");
                if (selectedObjects != null)
                {
                    // A direct cast, so a context value of any other type throws and is handled by
                    // the catch below as a failure.
                    IWObjects documents = (WObjects)selectedObjects;
                    // Keeps only document-type objects, so folders and other selections get no
                    // history entry.
                    documents = documents.Filter(WSTypes.WSDOCUMENT);
                    if (documents != null)
                    {
                        foreach (object item in documents)
                        {
                            IWDocument document = item as IWDocument;
                            if (document != null)
                            {
                                // The server is looked up for each document separately, because
                                // Connect2DocServer picks it from that document.
                                _server = WServerMgr.Instance.Connect2DocServer(document, ContextItems);
                                // The entry records the reply activity, the current process name
                                // in upper case and the machine name.
                                WDocumentHistory history = new WDocumentHistory()
                                {
                                    activity_code = IWDocumentHistoryType.IW_HISTORY_REPLY,
                                    application = Process.GetCurrentProcess().ProcessName.ToUpperInvariant(),
                                    location = Environment.MachineName
                                };
                                _server.RestAgency.DocumentAgent.UpdateDocumentHistory(document, history);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.EXCEPTIONTYPE_ERROR, e, this.ToString());
                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED;
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.IW_COMMAND_CALLBACK_STATUS_CANCEL;
                object args = null;
                Fire_ExecuteFailed(e, ref args, ref status);
                // The modal error box is left out when the unit-test marker is present in the
                // context.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    { iwErrorBox.Show(e, this.ToString()); }
                }
                return (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
            }
            // Success returns 0 instead of an IWExecuteStatus value.
            return 0;
        }

    }
}
