using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

using Outlook = Microsoft.Office.Interop.Outlook;

using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Sends the selected documents by mail: a new mail, made in Outlook, that carries links to
    /// them. Where Outlook cannot be started the mail goes through Simple MAPI (the mail program's
    /// own window), with the same subject, body and files. What the mail carries is the derived
    /// command's to change (WSendCopyCmd attaches copies instead). Execute returns 0 when the mail
    /// was made, -1 when nothing was selected or the mail could not be made.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class WSendLinkCmd : WBaseCommand
    {
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;

        public WSendLinkCmd()
        {
            Name = "weldaVo.iwCommands.WSendLinkCmd";
            CommandType = IWCommandType.OnDemand;
        }

        public override long Execute()
        {
            Log.TraceEnter();
            base.Execute();
            try
            {
                IWObjects documents = Utilities.GetSelectedWObjects(this, out IWWeldaVoServer server)?.Filter(WSTypes.WSDocument);
                if (documents == null || documents.Count == 0)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.InvalidContextItem;
                    Log.TraceExit(string.Format(Common.Properties.LocalizableResources.E_MISSING_CONTEXTITEMS, _WELDAVO_SELECTED_WOBJECTS_));
                    return -1;
                }

                bool sendLatestVersion = Utilities.GetCtx(ContextItems, WCommandConstString.AlwaysLatestVersion);
                Outlook.Application app = GetOutlookApplication();
                bool made = app != null ? SendWithOutlook(app, server, documents, sendLatestVersion) : SendWithMAPI(documents, sendLatestVersion);
                CommandExecuteStatus = made ? IWCommandExecuteStatus.iwCommandExecuteSucceeded : IWCommandExecuteStatus.iwCommandExecuteFailed;
                if (made)
                {
                    IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwSuccess;
                    Fire_ExecuteSucceeded(ref status);
                }
                Log.TraceExit(made.ToString());
                return made ? 0 : -1;
            }
            catch (WebException ex)
            {
                CheckWebException(ex);
                return -1;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Exception, ex, ToString());
                CheckCommonException(ex, ToString());
                return -1;
            }
        }

        /// <summary>
        /// Outlook, or null when it cannot be started (the mail then goes through MAPI).
        /// </summary>
        protected virtual Outlook.Application GetOutlookApplication()
        {
            try
            {
                return new Outlook.Application();
            }
            catch (Exception ex)
            {
                Log.Warn("Outlook cannot be started, the mail goes through MAPI: " + ex.Message);
                return null;
            }
        }

        private bool SendWithOutlook(Outlook.Application app, IWWeldaVoServer server, IWObjects selectedDocuments, bool sendLatestVersion)
        {
            Outlook.MailItem mailItem = CreateMailItemInOutlook(app, server);
            SetMailSubjectInOutlook(mailItem, selectedDocuments, sendLatestVersion);
            SetMailBodyInOutlook(mailItem, selectedDocuments, sendLatestVersion);
            if (!SetMailAttachmentsInOutlook(mailItem, selectedDocuments, sendLatestVersion))
            {
                Log.Warn("no file could be attached, the mail is not made");
                return false;
            }
            mailItem.Display();
            return true;
        }

        /// <summary>
        /// Simple MAPI's compose window with the subject, body and files; false when MAPI is not
        /// there or the mail program refused.
        /// </summary>
        private bool SendWithMAPI(IWObjects selectedDocuments, bool sendLatestVersion)
        {
            var msg = new NativeMethods.MapiMessage();
            SetMailSubjectWithMAPI(msg, selectedDocuments, sendLatestVersion);
            SetMailBodyWithMAPI(msg, selectedDocuments, sendLatestVersion);
            ArrayList files = GetFilesToAttach(selectedDocuments, sendLatestVersion);
            int size = Marshal.SizeOf(typeof(NativeMethods.MapiFileDesc));
            IntPtr buffer = files.Count > 0 ? Marshal.AllocHGlobal(size * files.Count) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    var file = new NativeMethods.MapiFileDesc { position = -1, path = (string)files[i], name = Path.GetFileName((string)files[i]) };
                    Marshal.StructureToPtr(file, buffer + i * size, false);
                }
                msg.files = buffer;
                msg.fileCount = files.Count;
                IntPtr parent = ContextItems?.ObjectByName("weldaVo.ParentWindow") is IntPtr handle ? handle : IntPtr.Zero;
                int error = NativeMethods.MAPISendMail(IntPtr.Zero, parent, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                Log.Info("MAPISendMail returned " + error);
                return error == 0;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Exception, ex, "SendWithMAPI");
                return false;
            }
            finally
            {
                for (int i = 0; i < files.Count; i++)
                    Marshal.DestroyStructure(buffer + i * size, typeof(NativeMethods.MapiFileDesc));
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The Outlook template (.oft) the link mail starts from: the option SendLinkTemplate of
        /// section outlook; empty for none.
        /// </summary>
        protected virtual string GetMailTemplate(IWWeldaVoServer server)
        {
            return WOptionsManager.GetOptionValue(Options, "outlook", "SendLinkTemplate", string.Empty);
        }

        protected virtual Outlook.MailItem CreateMailItemInOutlook(Outlook.Application app, IWWeldaVoServer server)
        {
            string template = GetMailTemplate(server);
            return FileUtil.FileExists(template) == 1 ? app.CreateItemFromTemplate(template) : app.CreateItem(Outlook.OlItemType.olMailItem);
        }

        /// <summary>
        /// A link mail attaches nothing; true, as the mail can be made.
        /// </summary>
        protected virtual bool SetMailAttachmentsInOutlook(Outlook.MailItem mailItem, IWObjects selectedDocuments, bool sendLatestVersion)
        {
            return true;
        }

        /// <summary>
        /// One link a document ahead of the template's body.
        /// </summary>
        protected virtual void SetMailBodyInOutlook(Outlook.MailItem mailItem, IWObjects selectedDocuments, bool sendLatestVersion)
        {
            string links = string.Concat(Links(selectedDocuments, sendLatestVersion)
                .Select(l => $"<p><a href=\"{WebUtility.HtmlEncode(l.Value)}\">{WebUtility.HtmlEncode(l.Key)}</a></p>"));
            mailItem.HTMLBody = links + mailItem.HTMLBody;
        }

        protected virtual void SetMailSubjectInOutlook(Outlook.MailItem mailItem, IWObjects selectedDocuments, bool sendLatestVersion)
        {
            mailItem.Subject = string.Join("; ", Links(selectedDocuments, sendLatestVersion).Select(l => l.Key));
        }

        internal virtual void SetMailBodyWithMAPI(NativeMethods.MapiMessage msg, IWObjects selectedDocuments, bool sendLatestVersion)
        {
            msg.noteText = string.Concat(Links(selectedDocuments, sendLatestVersion).Select(l => $"{l.Key}: {l.Value}{Environment.NewLine}"));
        }

        internal virtual void SetMailSubjectWithMAPI(NativeMethods.MapiMessage msg, IWObjects selectedDocuments, bool sendLatestVersion)
        {
            msg.subject = string.Join("; ", Links(selectedDocuments, sendLatestVersion).Select(l => l.Key));
        }

        /// <summary>
        /// The files MAPI attaches: none for a link mail.
        /// </summary>
        protected virtual ArrayList GetFilesToAttach(IWObjects selectedDocuments, bool sendLatestVersion)
        {
            return new ArrayList();
        }

        /// <summary>
        /// Downloads the document's file to the path (its folder is made); false when the server
        /// did not give it.
        /// </summary>
        protected bool DownloadDocument(WMailDocument mailDocument, string filePath)
        {
            IWWeldaVoServer server = mailDocument?.Server;
            if (server == null || string.IsNullOrEmpty(filePath))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            return server.RestAgency.DocumentAgent.DownloadDocument(mailDocument, filePath, IWEnumAttemptFileOperation.mimDownload)
                && FileUtil.FileExists(filePath) == 1;
        }

        /// <summary>
        /// Whether mailed copies carry the sender's properties (smart attachments): the context
        /// item EnableSmartAttachment, on when it is not given.
        /// </summary>
        protected bool GetEnableSmartAttachment()
        {
            return !(ContextItems?.ObjectByName("EnableSmartAttachment") is object value) || !value.ToBoolean(out bool enabled) || enabled;
        }

        /// <summary>
        /// Each document's name and link, in the order given.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Links(IWObjects documents, bool latestVersion)
        {
            foreach (IWDocument document in documents.Filter(WSTypes.WSDocument))
            {
                yield return new System.Collections.Generic.KeyValuePair<string, string>(
                    WDocumentManager.GetFormattedFileName(document, null),
                    WDocProfileManager.GetHttpLinkFromWDocument(document, latestVersion));
            }
        }
    }
}
