/*
 * Lets the user pick stored documents in a browse dialog and puts them into the open Outlook mail,
 * appointment, meeting or task. The chosen mode decides what is added: a copied file attachment, a
 * hyperlink in the Word body, a file from WDocumentManager.CreateNrlFile, or a mix of these.
 * Execute builds context for a child WFileOpenCmd, including a three-entry mode list ordered from
 * a registry value. It runs the child and reads its status. PersistCommand then saves the chosen
 * mode back to that registry value. ProcessDocuments finds the item's attachments and Word editor
 * through GetAttachments and hands each selected document to ProcessDocument, which also records a
 * history entry on the server.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Word;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;
using System.Linq;
using Exception = System.Exception;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Execute returns 0 once documents have been processed, 1 when the child browse reports
    /// canceled, and -1 for any other child status.
    /// </summary>
    public class WInsertDocumentCmd : WBaseCommand
    {
        public WInsertDocumentCmd()
        {
            Name = "weldaVo.iwCommands.WInsertDocumentCmd";
            CommandType = IWCommandType.IW_CMD_INSERTDOCUMENT;
            Description = LocalizableResources.S_WINSERTDOCUMENTCMD_DESCRIPTION;
            MenuText = LocalizableResources.S_WINSERTDOCUMENTCMD_MENUTEXT;
            Label = LocalizableResources.S_WINSERTDOCUMENTCMD_LABEL;
            Screentip = LocalizableResources.S_WINSERTDOCUMENTCMD_SCREENTIP;
            // The resource holds the two characters backslash and n, not real line breaks, so they
            // are replaced with newline characters before being shown as the supertip.
            Supertip = LocalizableResources.S_WINSERTDOCUMENTCMD_SUPERTIP.Replace("\\n", "\n");
            iMageSize = IWEnumImageSize.IW_IMG_MEDIUM;
            Picture = Properties.Resources.open;
        }

        /// <summary>
        /// Each configured WDocumentTypeFilter becomes a "Name|Types" string, so a filter named
        /// Word with types *.docx gives "Word|*.docx". Entries of any other type are skipped, and
        /// the result is an empty list, never null, when the option is absent.
        /// </summary>
        protected List<string> GetConfiguredFilters() 
        {
            List<string> filters = new List<string>();

            var configuredFilters = WOptionsManager.GetOptionInnerXMLObjects(WServerMgr.Instance.Options, "outlook", "InsertAttachmentDocumentFilter");

            if(configuredFilters != null)
            {
                foreach (object obj in configuredFilters)
                {
                    var item = obj as WDocumentTypeFilter;
                    if (item != null)
                    {
                        filters.Add(item.Name + "|" + item.Types);
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// The filter list is added only when it has at least one entry, so an empty list never
        /// reaches the browse context.
        /// </summary>
        protected void SetConfiguredDocTypeFilters(IWContextItems items)
        {
            var filters = GetConfiguredFilters();
            if (filters != null && filters.Count > 0)
            {
                items.Add("weldaVo.Browse.FilterTypes", filters);
            }

            var defaultSelectionIndex = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "outlook", "InsertAttachmentDocumentFilterDefaultSelection", "");
            int num;
            // The default index is added as the original string only when it parses as an integer:
            // "2" or "-1" pass, while "" or "two" are skipped.
            if (!string.IsNullOrEmpty(defaultSelectionIndex) && int.TryParse(defaultSelectionIndex, out num))
            {
                items.Add("weldaVo.Browse.TypesIndex", defaultSelectionIndex);
            }
        }

        public override long Execute()
        {
            Log.TraceEnter();
            base.Execute();

            // A fresh collection gets a copy of this command's context, so the keys added below go
            // to the child browse and not into this command's own ContextItems.
            var contextItems = new WContextItems();
            contextItems.Append(ContextItems);
            contextItems.Add("weldaVo.CommandList", RetrieveCommandList());
            contextItems.Add("weldaVo.Open.AllowSelectionTypes", IWEnumObjectSelectionType.IW_SEL_DOCUMENT_ALL);
            contextItems.Add("weldaVo.Browse.Caption", LocalizableResources.W_SELECT);
            // Audit logging is switched off for the browse step because ReportDocHistory writes
            // its own entry for each document that is processed.
            contextItems.Add("weldaVo.LogAuditTrail", false);

            SetConfiguredDocTypeFilters(contextItems);

            var command = new WFileOpenCmd();
            command.Initialize(contextItems);
            command.IsUIVisible = IsUIVisible;
            command.SelectionType = IWEnumSelectionType.IW_SELTYPE_SINGLE;
            command.Options = Options;

            // The three flags are combined into one bitmask, which tells the child how to treat
            // the file open, an existing copy and the destination.
            command.FileOperation = IWEnumAttemptFileOperation.WELDAVO_NOOP_OPEN
                                    | IWEnumAttemptFileOperation.WELDAVO_NOOP_OVERWRITE
                                    | IWEnumAttemptFileOperation.WELDAVO_CHECKDESTINATION;

            // The handlers are attached only while the child runs and are removed right after, so
            // the child keeps no reference to this command once Execute goes on.
            command.ExecuteSucceeded += FileOpenCmd_ExecuteSucceeded;
            command.ExecuteFailed += FileOpenCmd_ExecuteFailed;
            command.OnCancel += FileOpenCmd_OnCancel;
            command.Execute();
            command.ExecuteSucceeded -= FileOpenCmd_ExecuteSucceeded;
            command.ExecuteFailed -= FileOpenCmd_ExecuteFailed;
            command.OnCancel -= FileOpenCmd_OnCancel;

            // The result is decided by the child's own status: canceled gives 1, and anything
            // other than succeeded gives -1 before any document is touched.
            if (command.CommandExecuteStatus == IWCommandExecuteStatus.IW_CMD_STATUS_CANCELED)
            {
                Log.TraceExit();
                return 1;
            }
            else if (command.CommandExecuteStatus != IWCommandExecuteStatus.IW_CMD_STATUS_SUCCEEDED)
            {
                Log.TraceExit();
                return -1;
            }

            // PersistCommand returns -1 when no mode was selected. With -1 every ShouldAttach
            // check in ProcessDocument is false, so only a history entry with an empty comment is
            // written for each document.
            var selCmd = PersistCommand(command.ContextItems);

            ProcessDocuments(command.ContextItems, selCmd);

            return 0;
        }

        /// <summary>
        /// Each of these three handlers only records the child's outcome in this command's own
        /// CommandExecuteStatus.
        /// </summary>
        void FileOpenCmd_ExecuteFailed(object pMyInterface, WCommandExceptionCallbackEventArgs e)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.IW_CMD_STATUS_FAILED;
        }

        void FileOpenCmd_OnCancel(object pMyInterface, EventArgs e)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.IW_CMD_STATUS_CANCELED;
            Log.Debug("BrowseCmd has been canceled.");
        }

        void FileOpenCmd_ExecuteSucceeded(object pMyInterface, WCommandCallbackEventArgs e)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.IW_CMD_STATUS_SUCCEEDED;
        }

        // Insert as Hyperlink
        protected void InsertHtmlLink(IWDocument doc, object oWordDoc, bool bIsLastItem, bool bIsFirstItem)
        {
            try
            {
                if (doc != null)
                {
                    Microsoft.Office.Interop.Word.Document objWordDoc = oWordDoc as Microsoft.Office.Interop.Word.Document;
                    if (objWordDoc != null)
                    {
                        Microsoft.Office.Interop.Word.Selection objSelection = GetWordSelection(oWordDoc) as Microsoft.Office.Interop.Word.Selection;
                        if (objSelection != null)
                        {
                            // Link text is the description plus the extension, for example
                            // "Report" and "pdf" give "Report.pdf". With no description, or a null
                            // extension, it stays null.
                            String htmlLinkDesc = ((doc.Description != null && doc.Description.Length > 0) && (doc.DocExtension != null)) ? doc.Description + "." + doc.DocExtension : null;
                            var insertHyperlinkAsTextOnlySetting = ContextItems.ObjectByName(WBaseCommon.Lib_Emm_Config+".InsertHyperlinkAsTextOnly");
                            // Only a boxed true turns on text-only mode. A missing setting or a
                            // value of another type counts as false.
                            bool insertHyperlinkAsTextOnly = (insertHyperlinkAsTextOnlySetting is bool && (bool)insertHyperlinkAsTextOnlySetting);
                            String tableLink;
                            // tableLink is the address the link points to, built from the document
                            // and the server port. The out value is discarded.
                            tableLink = WDocProfileManager.GetTableLinksFromWDocument(doc, WBaseCommon.WorkURLServer_Port,out _, true);

                            if (!insertHyperlinkAsTextOnly)
                            {
                                // A null link text becomes Type.Missing, so no display text is
                                // passed and Word chooses one.
                                object htmlLink = htmlLinkDesc ?? System.Type.Missing;
                                // Line breaks are stripped so a selection that holds only a
                                // paragraph mark counts as empty.
                                var currentSelection = objSelection.Text.Replace("\n", "").Replace("\r", "");
                                // Only the first document may reuse selected text. That text
                                // becomes the link's display text and is cleared, so the hyperlink
                                // replaces the selection. Later documents use their own link text.
                                if (bIsFirstItem && !string.IsNullOrEmpty(currentSelection))
                                {
                                    htmlLink = objSelection.Text;
                                    objSelection.Text = "";
                                }
                                objWordDoc.Hyperlinks.Add(objSelection.Range, tableLink, System.Type.Missing, System.Type.Missing, htmlLink, System.Type.Missing);
                                // When more than one document is inserted and there is no selected
                                // text, a line break is added after each link so each link sits on
                                // its own line.
                                if ((!bIsFirstItem || !bIsLastItem) && string.IsNullOrEmpty(currentSelection))
                                {
                                    objSelection.InsertAfter("\n");
                                }
                            }
                            else
                            {
                                // In text-only mode the link text is inserted if present,
                                // otherwise the raw address. A newline follows every item except
                                // the last, so three documents give three lines with no trailing
                                // break.
                                var hyperLinkAsText = htmlLinkDesc ?? tableLink;
                                objSelection.InsertAfter(hyperLinkAsText);
                                if (!bIsLastItem)
                                {
                                    objSelection.InsertAfter("\n");
                                }
                            }
                            // Collapsing the selection to its end makes the next document's link
                            // go after this one instead of over it.
                            objSelection.Start = objSelection.End;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so one failed link does not stop the
                // remaining documents.
                WProdCloudLog.PublishException(ExceptionType.ET_GENERAL, e, e.Message);
            }
        }

        protected bool TryGetConnectedServer(IWDocument doc, out IWWeldaVoServer oServer)
        {
            // True only when a server object came back and reports Connected. A server may still
            // be returned while the result is false.
            oServer = WServerMgr.Instance.Connect2DocServer(doc, ContextItems);

            return (oServer != null && oServer.Connected);
        }

        /// <summary>
        /// Produces a local file ready to attach at the path given by WMailDocument. The file is
        /// downloaded from the server unless doc.FilePath names a file that exists, in which case
        /// that file is copied instead. Success means only that a path was set without an exception
        /// being thrown. On an exception the result is false, but sFilePath may already hold a
        /// path.
        /// </summary>
        protected static bool TryDownloadFile(IWDocument doc, IWWeldaVoServer server, out string sFilePath, bool enableSmartAttachment)
        {
            bool bDownloadSucceeded = false;
            sFilePath = null;
            try
            {
                if (doc != null && server != null)
                {
                    WMailDocument mailDoc = WMailDocument.GetInstance(doc);
                    sFilePath = mailDoc.MailFilePath;

                    if (string.IsNullOrEmpty(doc.FilePath) || !File.Exists(doc.FilePath))
                    {
                        server.RestAgency.DocumentAgent.DownloadDocument(mailDoc, sFilePath, IWEnumAttemptFileOperation.WELDAVO_NOOP_OPEN);
                    }
                    else
                    {
                        //No need to download as it's already in cache or previouslly saved file.
                        FileUtil.FileCopy(doc.FilePath, sFilePath, true);
                        try
                        {
                            // Failure to strip the profile from the copy is ignored, so the copied
                            // file is still attached.
                            WDocProfileManager.RemoveDocumentProfile(sFilePath);
                        }
                        catch { }
                    }

                    // Normal attributes clear read-only and similar flags on the copy before
                    // PrepareMailFile changes it.
                    File.SetAttributes(sFilePath, FileAttributes.Normal);
                    mailDoc.PrepareMailFile(server.RestService.LoginUser, enableSmartAttachment);
                    bDownloadSucceeded = !String.IsNullOrEmpty(sFilePath);

                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.ET_GENERAL, e, e.Message);
            }

            return bDownloadSucceeded;
        }

        /// <summary>
        /// Downloads the file, hands it to the handler, then decides whether to delete the local
        /// copy. It is deleted when attaching succeeded or when secure send is off. It is kept only
        /// when attaching failed while secure send is enabled.
        /// </summary>
        protected static bool TryInsertFileAsAttachment(IWFileAttachmentHandler handler, IWDocument doc, IWWeldaVoServer server, bool enableSmartAttachment)
        {
            bool bAttachSucceeded = false;
            try
            {
                if (doc != null && server != null && handler != null)
                {
                    string sFilePath;
                    if (TryDownloadFile(doc, server, out sFilePath, enableSmartAttachment))
                    {
                        bAttachSucceeded = handler.TryAttachFile(sFilePath);
                        if (bAttachSucceeded || !handler.IsSecureSendEnabled)
                        {
                            FileUtil.DeleteFile(sFilePath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.ET_GENERAL, e, e.Message);
            }

            return bAttachSucceeded;
        }

        /// <summary>
        /// Creates the file with WDocumentManager.CreateNrlFile, adds it to the Outlook
        /// attachments, then deletes the local file. Outlook reads the file during Add, so the
        /// deletion right after does not affect the attachment. Only an Outlook Attachments object
        /// is accepted; any other object does nothing.
        /// </summary>
        protected static void InsertNRLAttachment(object objAttachments, IWDocument doc)
        {
            try
            {
                Attachments attachments = objAttachments as Attachments;
                if (attachments != null && doc != null)
                {
                    string nrlFilePath = WDocumentManager.CreateNrlFile(doc);
                    attachments.Add(nrlFilePath, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    FileUtil.DeleteFile(nrlFilePath);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.ET_GENERAL, e, e.Message);
            }
        }

        /// <summary>
        /// Writes one Outlook-type history entry for the document with the upper-cased process
        /// name, the machine name and a comment that depends on the mode. Server errors are logged
        /// and swallowed.
        /// </summary>
        protected static void ReportDocHistory(IWDocument doc, IWWeldaVoServer server, int nSelCmd, bool bAttachSucceeded)
        {
            try
            {
                if (doc != null && server != null)
                {
                    System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
                    WDocumentHistory history = new WDocumentHistory
                    {
                        activity_code = IWDocumentHistoryType.IW_DHA_OUTLOOK,
                        application = process.ProcessName.ToUpperInvariant(),
                        location = Environment.MachineName,
                        comments = GetHistoryComment(nSelCmd, bAttachSucceeded)
                    };

                    server.RestAgency.DocumentAgent.UpdateDocumentHistory(doc, history);
                }
            }
            catch(Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.ET_GENERAL, e, e.Message);
            }
        }

        /// <summary>
        /// For link-and-copy, a failed attachment is recorded as a link only. A mode outside the
        /// three options gives an empty comment.
        /// </summary>
        protected static string GetHistoryComment(int nSelCmd, bool bAttachSucceeded)
        {
            switch(nSelCmd)
            {
                case (int)OutlookInsertionOptions.InsertAsCopy:
                    return LocalizableResources.IDS_AUDIT_ATTACH_FILE;
                case (int)OutlookInsertionOptions.InsertAsLink:
                    return LocalizableResources.IDS_AUDIT_ATTACH_LINK;
                case (int)OutlookInsertionOptions.InsertAsLinkAndCopy:
                    return bAttachSucceeded ? LocalizableResources.IDS_AUDIT_ATTACH_FILE_AND_LINK : LocalizableResources.IDS_AUDIT_ATTACH_LINK;
                default:
                    return "";
            }
        }

        protected static bool ShouldAttachFiles(int nSelCmd)
        {
            // Copy and link-and-copy attach the file itself. Link alone never does.
            return nSelCmd == (int)OutlookInsertionOptions.InsertAsCopy || nSelCmd == (int)OutlookInsertionOptions.InsertAsLinkAndCopy;
        }

        protected bool ShouldAttachLink(int nSelCmd)
        {
            // When InsertLinkAsAttachmentOnly is a boxed true, the body hyperlink is skipped,
            // while ShouldAttachNrl still adds the file for the same modes.
            var insertAsLinkOnlySetting = ContextItems.ObjectByName(WBaseCommon.Lib_Emm_Config+".InsertLinkAsAttachmentOnly");
            bool insertAsLinkOnly = (insertAsLinkOnlySetting is bool && (bool) insertAsLinkOnlySetting);
            return (nSelCmd == (int)OutlookInsertionOptions.InsertAsLink || nSelCmd == (int)OutlookInsertionOptions.InsertAsLinkAndCopy) && !insertAsLinkOnly;
        }

        protected static bool ShouldAttachNrl(int nSelCmd)
        {
            return nSelCmd == (int) OutlookInsertionOptions.InsertAsLinkAndCopy
                   || nSelCmd == (int) OutlookInsertionOptions.InsertAsLink;
        }

        /// <summary>
        /// Runs the steps for one document in a fixed order: body link, then the CreateNrlFile
        /// file, then the copied file, then history. Nothing is done, and no history is written,
        /// when no connected server is found. History is still reported when the attachment step
        /// fails.
        /// </summary>
        protected void ProcessDocument(IWDocument doc, IWFileAttachmentHandler handler, int nSelCmd, bool bIsLastItem, bool bIsFirstItem = false)
        {
            bool bAttachSucceeded = false;
            try
            {
                IWWeldaVoServer iMgrServer;
                if (doc != null && handler != null && TryGetConnectedServer(doc, out iMgrServer))
                {
                    if (ShouldAttachLink(nSelCmd)) //Insert HTML Link command
                    {
                        InsertHtmlLink(doc, handler.WordDoc, bIsLastItem, bIsFirstItem);
                    }

                    if (ShouldAttachNrl(nSelCmd))
                    {
                        InsertNRLAttachment(handler.Attachments, doc);
                    }

                    IWContextItem enableSmartAttachmentItem = ContextItems.ItemByName("EnableSmartAttachment");
                    // Smart attachment defaults to true when the context has no
                    // EnableSmartAttachment item. When present, its object must be a boolean for
                    // the cast to work.
                    bool enableSmartAttachment = true;
                    if(enableSmartAttachmentItem != null)
                    {
                        enableSmartAttachment = (bool)enableSmartAttachmentItem.Object;
                    }

                    if (ShouldAttachFiles(nSelCmd)) //Insert As Attachment
                    {
                        bAttachSucceeded = TryInsertFileAsAttachment(handler, doc, iMgrServer, enableSmartAttachment);
                    }

                    ReportDocHistory(doc, iMgrServer, nSelCmd, bAttachSucceeded);

                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.ET_GENERAL, e, e.Message);
            }

        }

        protected void ProcessDocuments(IWContextItems contextItems, int nSelCmd)
        {
            Log.TraceEnter();

            // Without weldaVo.SelectedWObjects the command status is set to error and nothing is
            // inserted.
            IWObjects selWObjects = contextItems.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
            if (selWObjects == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.IW_CMD_STATUS_ERROR;
                Log.Warn("Missing context items: weldaVo.SelectedWObjects");
                Log.TraceExit(string.Format(LocalizableResources.E_MISSING_CONTEXTITEMS, "weldaVo.SelectedWObjects"));
                return;
            }

            object OutlookAttachments;
            object InspectorWordDoc;
            // Either output can be null, for example for an unsupported Outlook item or an item
            // without a Word editor.
            GetAttachments(out OutlookAttachments, out InspectorWordDoc);

            selWObjects = (selWObjects != null) ? selWObjects.Filter(WSTypes.IWSTypeDocument) : null;
            // If the item has no attachments collection or no Word editor, the loop is skipped
            // silently and only the exit trace runs.
            if (selWObjects != null && OutlookAttachments != null && InspectorWordDoc != null)
            {
                int iNoI = selWObjects.Count;
                IWFileAttachmentHandler fileAttachmentHandler =
                    WFileAttachmentHandler.GetInstance(OutlookAttachments, InspectorWordDoc, ContextItems);
                foreach (object obj in selWObjects)
                {
                    // First and last are found by counting down from the total. With 3 objects,
                    // the first pass sees 3 and is first, the counter then falls to 2 and then to
                    // 1, and the third pass drops it to 0 and is last.
                    bool isFirstItem = iNoI == selWObjects.Count;
                    iNoI--;
                    bool isLastItem = (iNoI == 0);
                    IWDocument doc = obj as IWDocument;
                    if (doc != null)
                    {
                        ProcessDocument(doc, fileAttachmentHandler, nSelCmd, isLastItem, isFirstItem);
                    }
                }

                // Files the handler collected as large are passed back to the caller as an array
                // under the AttachLargeFiles key.
                if (fileAttachmentHandler.LargeFiles.Count > 0)
                {
                    ContextItems.Add("AttachLargeFiles", fileAttachmentHandler.LargeFiles.ToArray()); 
                }
            }

            // The logged count is the number of documents selected after filtering, not the number
            // actually attached.
            Log.TraceExit("{0} of attachments have been added".FormatByInvariantCulture(selWObjects?.Count));
        }

        /// <summary>
        /// Only mail, appointment, meeting and task items are supported. For any other item
        /// OutlookAttachments stays null and an info line is logged.
        /// </summary>
        protected void GetAttachments(out object OutlookAttachments, out object WordDocument)
        {
            OutlookAttachments = null;
            WordDocument = null;

            var currentItem = ContextItems?.ObjectByName("CurrentItem");
            if(currentItem == null)
            {
                return;
            }

            MailItem Mail = null;
            AppointmentItem Appointment = null;
            MeetingItem Meeting = null;
            TaskItem Task = null;

            if (currentItem is MailItem)
            {
                Mail = currentItem as MailItem;
                OutlookAttachments = Mail.Attachments;
            }
            else if (currentItem is AppointmentItem)
            {
                Appointment = currentItem as AppointmentItem;
                OutlookAttachments = Appointment.Attachments;
            }
            else if (currentItem is MeetingItem)
            {
                Meeting = currentItem as MeetingItem;
                OutlookAttachments = Meeting.Attachments;
            }
            else if (currentItem is TaskItem)
            {
                Task = currentItem as TaskItem;
                OutlookAttachments = Task.Attachments;

            }

            if (OutlookAttachments == null)
            {
                Log.Info("WInsertDocumentCmd::not supported mail item type");
            }

            // An inline reply editor from the context takes precedence over the item's inspector.
            // Without it, the inspector's WordEditor is used. For an unsupported item type that
            // gives null.
            var currentInlineResponseEditor = ContextItems.ObjectByName("ActiveInlineResponseWordEditor") as Microsoft.Office.Interop.Word.Document;
            if (currentInlineResponseEditor != null)
            {
                WordDocument = currentInlineResponseEditor;
            }
            else
            {
                Inspector inspector = null;
                if (Mail != null)
                {
                    inspector = Mail.GetInspector;
                }
                else if (Appointment != null)
                {
                    inspector = Appointment.GetInspector;
                }
                else if (Meeting != null)
                {
                    inspector = Meeting.GetInspector;
                }
                else if (Task != null)
                {
                    inspector = Task.GetInspector;
                }

                WordDocument = inspector?.WordEditor;
            }
        }

        /// <summary>
        /// Builds the three "label@value" entries shown by the browse, putting the mode stored
        /// under InsertDocCmd in the current user's registry first. A missing key, a missing value
        /// or a value that is not a number falls back to insert-as-copy. An unknown number gives an
        /// empty list.
        /// </summary>
        private ArrayList RetrieveCommandList()
        {

            var command = (int)OutlookInsertionOptions.InsertAsCopy;

            using (var key = IWorkRegistry.CurrentUser.Invoke().OpenSubKey("Software\\weldaVo\\Work\\10.0\\Client\\", false))
            {
                var command_value = key?.GetValue("InsertDocCmd", null);

                int command_value_int;

                if (command_value != null && int.TryParse(command_value.ToString(), out command_value_int))
                {
                    command = command_value_int;
                }
            }

            // These variables name positions in the list, not options. The "copy" pair always
            // holds the first entry, whichever mode that is.
            string label_insert_as_copy;
            int send_command_4_copy;
            string label_insert_as_link;
            int send_command_4_link;
            string label_insert_as_copy_and_link;
            int send_command_4_copy_and_link;

            switch (command)
            {
                case (int)OutlookInsertionOptions.InsertAsCopy:
                    {
                        label_insert_as_copy = LocalizableResources.S_INSERT_AS_COPY;
                        send_command_4_copy = (int)OutlookInsertionOptions.InsertAsCopy;

                        label_insert_as_link = LocalizableResources.S_INSERT_AS_LINK;
                        send_command_4_link = (int)OutlookInsertionOptions.InsertAsLink;

                        label_insert_as_copy_and_link = LocalizableResources.S_INSERT_AS_LINK_AND_COPY;
                        send_command_4_copy_and_link = (int)OutlookInsertionOptions.InsertAsLinkAndCopy;
                    }
                    break;
                // A stored link mode gives the order link, copy, link-and-copy. The copy mode
                // keeps the order copy, link, link-and-copy.
                case (int)OutlookInsertionOptions.InsertAsLink:
                    {
                        label_insert_as_copy = LocalizableResources.S_INSERT_AS_LINK;
                        send_command_4_copy = (int)OutlookInsertionOptions.InsertAsLink;

                        label_insert_as_link = LocalizableResources.S_INSERT_AS_COPY;
                        send_command_4_link = (int)OutlookInsertionOptions.InsertAsCopy;

                        label_insert_as_copy_and_link = LocalizableResources.S_INSERT_AS_LINK_AND_COPY;
                        send_command_4_copy_and_link = (int)OutlookInsertionOptions.InsertAsLinkAndCopy;
                    }
                    break;
                case (int)OutlookInsertionOptions.InsertAsLinkAndCopy:
                    {
                        label_insert_as_copy = LocalizableResources.S_INSERT_AS_LINK_AND_COPY;
                        send_command_4_copy = (int)OutlookInsertionOptions.InsertAsLinkAndCopy;

                        label_insert_as_link = LocalizableResources.S_INSERT_AS_COPY;
                        send_command_4_link = (int)OutlookInsertionOptions.InsertAsCopy;

                        label_insert_as_copy_and_link = LocalizableResources.S_INSERT_AS_LINK;
                        send_command_4_copy_and_link = (int)OutlookInsertionOptions.InsertAsLink;
                    }
                    break;
                default:
                    {
                        return new ArrayList();
                    }
            }

            // Each entry is "label@value". The value part is what comes back as
            // weldaVo.SelectedCommand and then goes to PersistCommand.
            var listItems = new ArrayList { "{0}@{1}".FormatByInvariantCulture(label_insert_as_copy,send_command_4_copy), "{0}@{1}".FormatByInvariantCulture(label_insert_as_link,send_command_4_link), "{0}@{1}".FormatByInvariantCulture(label_insert_as_copy_and_link,send_command_4_copy_and_link) };

            return listItems;
        }

        private int PersistCommand(IWContextItems contextItems)
        {
            // Returns -1 without touching the registry when the child returned no context or no
            // selected command.
            if (contextItems == null || contextItems.Count == 0)
            {
                return -1;
            }

            var command_value = contextItems.ObjectByName("weldaVo.SelectedCommand");
            if (command_value == null)
            {
                return -1;
            }

            // A string value such as "2" becomes the integer 2. A value that cannot be converted
            // throws, and this method does not catch it.
            var command = (int)Convert.ChangeType(command_value, typeof(int));

            // CreateSubKey opens the key or creates it, so the chosen mode is stored as an integer
            // and read back by RetrieveCommandList on the next run.
            using (var key = IWorkRegistry.CurrentUser.Invoke().CreateSubKey("Software\\weldaVo\\Work\\10.0\\Client\\"))
            {
                key?.SetValue("InsertDocCmd", command);
            }

            return command;
        }
    }
}
