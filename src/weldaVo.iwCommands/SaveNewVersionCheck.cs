/*
 * Decides whether a local file may be saved as a new version of a server document, asking the user
 * where the situation is ambiguous. The outcome is recorded in SaveDisposition and
 * CommandExecuteStatus. CanSaveAsNewVersion runs a chain of private checks and stops at the first
 * that fails: resolve the server document from mail properties or a file-browse picker, confirm
 * the disposition, check create-version rights, check the checkout state, then compare against the
 * latest server version and the edit dates. The checks share and mutate instance properties, so
 * ServerDocument, ServerLatestVer, SaveDisposition and UIVisible may differ from what the caller
 * set.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using Com.weldaVo.iwCommandUtilities;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;

namespace weldaVo.iwCommands
{
    public class SaveNewVersionCheck : BaseSaveFileCheck, ISaveNewVersionCheck
    {
        /// <summary>
        /// Leaves ServerDocument, LocalDocument and FileOperation for the caller to assign.
        /// ServerLatestVer starts null, so the first GetLatest call passes null as the cached
        /// value.
        /// </summary>
        public SaveNewVersionCheck()
        {
            UIVisible = true;
            ServerLatestVer = null;
        }

        /// <summary>
        /// Sets the four inputs the checks read; every other property keeps its default.
        /// </summary>
        public SaveNewVersionCheck(IWDocument serverDoc, IWDocument localDoc, IWEnumAttemptFileOperation fileOp, bool uiVisible)
        {
            ServerDocument = serverDoc;
            LocalDocument = localDoc;
            FileOperation = fileOp;
            UIVisible = uiVisible;
        }

        #region Properties

        public IWDocument LocalDocument
        {
            get;
            set;
        }

        public IWDocument ServerDocument
        {
            get;
            set;
        }

        public IWEnumSaveDisposition SaveDisposition
        {
            get;
            set;
        }

        public IWEnumFileLockOption LockOption { get; set; }

        public bool? LocalFileModified { get; set; }

        public bool UIVisible { get; set; }

        public IWWeldaVoServer Server { get; set; }

        public IWEnumAttemptFileOperation FileOperation { get; set; }

        /// <summary>
        /// When set, a missing ServerDocument is resolved from its DocumentId instead of through
        /// the file-browse picker.
        /// </summary>
        public IWMailFileProperties MailFileProperties { get; set; }

        /// <summary>
        /// Filled only by HandleMailedDocumentSaveAsNewVersion, and only when the option to copy
        /// comments from the previous version is off.
        /// </summary>
        public string NewVersionComment { get; protected set; }

        /// <summary>
        /// Refreshed by each GetLatest call. ValidSaveDisposition and CanCreateVerNotLatest read it
        /// only after GetLatest returned non-null.
        /// </summary>
        public IWDocument ServerLatestVer { get; set; }

        /// <summary>
        /// Holds the reason a check stopped: iwCommandUserCanceled, iwCommandNotAllowed, or the
        /// file-browse command's own status. A false result with the status untouched means the
        /// save was redirected, for example by ValidSaveDisposition choosing a new document.
        /// </summary>
        public IWCommandExecuteStatus CommandExecuteStatus
        {
            get;
            protected set;
        }

        #endregion

        /// <summary>
        /// to check whether the document should be permitted to save as a new version 
        /// </summary>
        /// <param name="contextItems">we need the cmdTemplate to resolve ClientAction of the file (currently for Mail, to tell if it is a regular client server or a remote user </param>
        /// <returns></returns>
        /// <remarks>
        ///		method handles both normal save as new version and office folder set up. 
        ///		if in office folder setup need to make sure the latest version is a non-virtual document and not regcal doc
        /// </remarks>
        public bool CanSaveAsNewVersion(IWContextItems contextItems = null)
        {
            // A save-as-new-version operation needs a server document; without one the disposition
            // is set to a new version so the lookup below resolves the original document.
            if (ServerDocument == null && FileOperation == IWEnumAttemptFileOperation.iwAttemptFileSaveAsNewVersion)
            {
                SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;
            }

            // Must run before ValidateServerDocument. An offline virtual local file with an
            // unknown disposition becomes a new-version save, which is what enables the
            // server-document lookup.
            ValidateOfflineVersion();

            // The later checks read ServerDocument, so a failed lookup or a cancelled picker must
            // stop the chain here.
            if (!ValidateServerDocument(contextItems))
            {
                return false;
            }

            // May turn a current, marked or new save into a new-version save after asking. It
            // returns false after switching to a new document or after a cancel.
            if (!ValidSaveDisposition())
            {
                return false;
            }

            if (!HasCreateNewVerRights())
            {
                return false;
            }

            // Rejects a document checked out by someone else, or checked out by this user in a way
            // that blocks a new version.
            if (!CanCreateVerOnCheckedoutFile())
            {
                return false;
            }

            //--- another user is updating the file ( opened at DMS or checked in )
            if (!CanCreateVerNotLatest())
            {
                return false;
            }

            //--- another user saved the file, ( local copy is old version )
            if (!CanCreateVer())
            {
                return false;
            }

            return true;
        }

        private void ValidateOfflineVersion()
        {
            // Only an unknown disposition is upgraded to a new version; an explicit choice on an
            // offline virtual file is kept and merely logged.
            if (LocalDocument != null && LocalDocument.IsOfflineVirtual)
            {
                if (SaveDisposition == IWEnumSaveDisposition.iwSaveUnknown)
                {
                    SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;
                }
                Log.Debug($"{ServerDocument?.ID} is offline virtual file.");
            }
        }

        private bool ValidateServerDocument(IWContextItems contextItems = null)
        {
            // A missing ServerDocument is resolved only for a new-version save, with UIVisible
            // forced on because the picker needs the user. Mail properties are tried first, then
            // the picker; false means neither produced a document.
            if (SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewVersion && ServerDocument == null)
            {
                UIVisible = true;
                if (HandleMailedDocumentSaveAsNewVersion())
                    return true;
                //user is saving a new version of email attachment.
                ServerDocument = LookupOriginalVersion(contextItems);
                return (ServerDocument != null);
            }
            return true;
        }

        /// <summary>
        /// Resolves the server document directly from the mailed file's DocumentId. It returns
        /// false, so the caller falls back to the picker, when there are no mail properties or the
        /// id does not resolve.
        /// </summary>
        private bool HandleMailedDocumentSaveAsNewVersion()
        {
            Log.TraceEnter();

            if (MailFileProperties == null)
            {
                Log.TraceExit();
                return false;   //then do what we used to do.
            }

            IWWeldaVoServer workingServer = WServerMgr.Instance.GetServerByID(MailFileProperties.DocumentId);
            ServerDocument = GetDocument(workingServer, MailFileProperties.DocumentId, true); 
            if (ServerDocument == null)
            {
                Log.Warn($"abort, failed to resolve document {MailFileProperties.DocumentId}");

                Log.TraceExit();
                return false;
            }

            // The option is read with true as the fallback passed here. Only when it is off is a
            // generated comment, built from the document number and version number, prepared in
            // place of copied comments.
            if (!WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "common", "iwCopyCommentsFromPreviousVersion", true))
            {
                NewVersionComment = string.Format(LocalizableResources.IDS_SMARTDOCUMENT_COMMENT, ServerDocument.DocNum, ServerDocument.VersionNumber);
            }

            Log.TraceExit();
        
            return true;
        }

        // Indicate if should select all filters by default in the
        // Acrobat plug-in "Save as New Version" dialog.
        // 
        // @return bool - true to select all Filters, false to not
        protected bool SelectAllFilterByDefaultInAcrobat()
        {
            // Upper-casing makes the match case-insensitive; for example, a process named
            // "acrord32" matches. The option falls back to "Y", so both process names select all
            // filters unless the option is set to something else.
            var processName = Process.GetCurrentProcess().ProcessName?.ToUpperInvariant();
            return ((processName == "ACROBAT" || processName == "ACRORD32")
                && WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "iwSaveAsNewVersionInAcrobat.SelectAllFilterByDefault", "Y").ToUpperInvariant() == "Y");
        }

        /// <summary>
        /// Opens a file-browse command in document-selection mode so the user picks the document
        /// the local file is a new version of. The caller's context items are reused, or created,
        /// and receive the command list, local path, caption and host process name. Returns null on
        /// cancel, when no selection comes back, or when the selection holds no file; otherwise
        /// returns the first selected file.
        /// </summary>
        private IWDocument LookupOriginalVersion(IWContextItems oCItems = null)
        {
            // An already known ServerDocument is returned without opening the picker.
            if (ServerDocument != null)
                return ServerDocument;

            // The single command entry joins the select label and the numeric value of
            // FileOperation with "@".
            var oCmdArray = new ArrayList { $"{LocalizableResources.OP_SELECT}@{(int)FileOperation}" };
            if (oCItems == null)
                oCItems = new WContextItems();
            oCItems.Add("weldaVo.CommandList", oCmdArray);
            oCItems.Add("weldaVo.Local.FileFullName", LocalDocument.FilePath);
            oCItems.Add("weldaVo.Browse.Caption", LocalizableResources.IDS_TITLE_SELECT_FILE);
            oCItems.Add("ApplicationName", Process.GetCurrentProcess().ProcessName);

            // Prepare the CommandObject "iwFileBrowse"
            IWCommand objFileBrowse = new WFileBrowseCmd
            {
                SelectionType = IWEnumSelectionType.iwSelectDocuments,
                ContextItems = oCItems
            };

            // The select-all flag is added only for the two process names matched in
            // SelectAllFilterByDefaultInAcrobat.
            if (SelectAllFilterByDefaultInAcrobat())
            {
                oCItems.Add("weldaVo.SaveAttachmentAsNewVersion.SelectAllFilterByDefault", true);
            }

            objFileBrowse.Execute();

            // set the CommandExecutionStatus so that the host can react accordingly
            CommandExecuteStatus = objFileBrowse.CommandExecuteStatus;

            // check whether user canceled
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandUserCanceled)
                return null;

            // A missing result object returns null, leaving CommandExecuteStatus as the browse
            // command reported it.
            IWObjects oWSelected = objFileBrowse.ContextItems.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
            if (oWSelected == null)
                return null; //error condition

            // Marked as succeeded once any selection exists, even if filtering below leaves no
            // file and null is returned.
            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandSucceeded;

            // Only file objects count; when several are selected, the first file is taken.
            oWSelected = oWSelected?.Filter(WSTypes.iwFile);
            if (oWSelected != null && oWSelected.Count > 0)
            {
                return oWSelected.Item(0) as IWDocument;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies to a current, marked or new save when the preserve-old-version option equals 1,
        /// or when the document is not checked out and checkout is not allowed. The user then
        /// chooses between a new version (Yes), a new document (No or OK, returns false) and
        /// cancelling (returns false with iwCommandUserCanceled). Without UI, res stays Yes, so a
        /// new version is chosen silently.
        /// </summary>
        private bool ValidSaveDisposition()
        {
            if (SaveDisposition == IWEnumSaveDisposition.iwSaveCurrentVersion ||
                SaveDisposition == IWEnumSaveDisposition.iwSaveMarked ||
                SaveDisposition == IWEnumSaveDisposition.iwSaveNew)
            {
                if (WOptionsManager.GetPreserveOldVersionInfo(WServerMgr.InstanceEx.Options) == 1
                    || ((!ServerDocument.IsCheckedOut) && !ServerDocument.IsOperationAllowed(IWEnumFileOperation.iwFileOpCheckOut)))
                {
                    DialogResult res = DialogResult.Yes;

                    if (UIVisible)
                    {
                        string msg = string.Empty;
                        // With rights, a Yes/No/Cancel box offers the new version. Without rights,
                        // HasCreateNewVerRights has already shown its not-allowed message and set
                        // iwCommandNotAllowed, and this box offers only OK (new document) or
                        // Cancel.
                        if (HasCreateNewVerRights())
                        {
                            // GetLatest may replace ServerDocument and refresh ServerLatestVer; a
                            // differing version number selects the message that names the newer
                            // server version. Replace turns the literal backslash-n sequences in
                            // the resource text into real line breaks.
                            if (GetLatest() != null && ServerLatestVer.VersionNumber != LocalDocument.VersionNumber)
                            {
                                msg = string.Format(LocalizableResources.W_REPLACE_OLDER_VERSION,
                                                    WDocumentManager.GetFormattedFileName(LocalDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay),
                                                    ServerLatestVer.VersionNumber,
                                                    LocalizableResources.W_NO_SAVE_REPLACE_ORI).Replace("\\n", "\n");
                            }
                            else
                            {
                                msg = string.Format(LocalizableResources.W_NO_SAVE_REPLACE_ORI,
                                                    WDocumentManager.GetFormattedFileName(LocalDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay)).Replace("\\n", "\n");
                            }
                            res = iwMessageBox.Show(msg, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            msg = string.Format(LocalizableResources.W_NO_SAVE_REPLACE_ORI_2,
                                                WDocumentManager.GetFormattedFileName(LocalDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay))
                                                .Replace("\\n", "\n");

                            res = iwMessageBox.Show(msg, LocalizableResources._WELDAVO_NORMAL,  MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                        }
                    }

                    if (res == DialogResult.Yes)
                    {
                        SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;
                    }
                    else if (res == DialogResult.No || res == DialogResult.OK)
                    {
                        SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;
                        Log.TraceExit("return false, id: " + ServerDocument?.ID + ", saveDisposition : iwSaveAsNewDocument.");

                        return false;
                    }
                    else
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;
                        Log.TraceExit(
                            $"abort, save canceled, id: {ServerDocument?.ID}, saveDisposition : {SaveDisposition}."
                        );

                        return false;
                    }
                }
            }

            // A disposition that is not new-version is rejected without a prompt, unless
            // FileOperation is a save-as-new-version. That operation passes with any disposition,
            // which is then overwritten below.
            if (SaveDisposition != IWEnumSaveDisposition.iwSaveAsNewVersion && FileOperation != IWEnumAttemptFileOperation.iwAttemptFileSaveAsNewVersion)
            {
                Log.TraceExit(
                    $"return false, id: {ServerDocument?.ID}, saveDisposition : {SaveDisposition}."
                    );
                return false;
            }

            Log.TraceExit(
                $"return true, id: {ServerDocument?.ID}, saveDisposition : {SaveDisposition}."
                );
            // Assigned after the trace, so the log shows the disposition as it arrived.
            SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;

            return true;
        }

        private bool HasCreateNewVerRights()
        {
            // When the server refuses version creation, this warns (with UI), sets
            // iwCommandNotAllowed and stops the chain.
            if (!ServerDocument.IsOperationAllowed(IWEnumFileOperation.iwFileOpCreateVersion))
            {
                if (UIVisible)
                {
                    iwMessageBox.Show(LocalizableResources.W_OPERATION_NOT_ALLOWED, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandNotAllowed;
                Log.Info("Not allowed.  Can't create a new version for " + ServerDocument.ID + ".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only a checked-out document needs these checks. Order: reject a checkout by others, fill
        /// in missing paths, then handle the two checked-out-by-this-user cases, whose out value
        /// becomes the answer.
        /// </summary>
        private bool CanCreateVerOnCheckedoutFile()
        {
            if (!ServerDocument.IsCheckedOut)
            {
                return true;
            }

            if (IsFileCheckedoutByOthers())
            {
                return false;
            }

            // Runs before the device check, which tests ServerDocument.FilePath on disk.
            ValidateServerDocCheckoutPath();

            if (IsFileCheckedoutByMeLocally(out bool canCreateVer))
            {
                return canCreateVer;
            }

            // Reached for a checkout by this user that is not at this device; that case warns and
            // refuses.
            if (IsFileCheckedoutByMe(out canCreateVer))
            {
                return canCreateVer;
            }

            return true;
        }

        /// <summary>
        /// Returns true, meaning stop, with iwCommandUserCanceled set, when another user holds the
        /// checkout; the message names the holder.
        /// </summary>
        private bool IsFileCheckedoutByOthers()
        {
            if (ServerDocument.IsCheckedOut && !ServerDocument.IsDocumentCheckedOutByMe)
            {
                if (UIVisible)
                {
                    iwMessageBox.Show(
                        string.Format(
                        LocalizableResources.W_SEL_VERSION_LOCKED,
                        WDocumentManager.GetFormattedFileName(ServerDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay),
                        ServerDocument.in_use_by, (ServerDocument.GetAttributeValueByID(WSProfileAttributeID.WS_ProfileAttr_FirstLeftDelimiterCaption))?.ToString()),
                        LocalizableResources._WELDAVO_NORMAL, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Exclamation);
                }
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;

                Log.Debug("return : Unable to create a new version for " + ServerDocument.ID + ", due to this file has been checked out by " +
                    ServerDocument.in_use_by + ".");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills a missing FilePath from the document manager. For a checked-out document, it sets
        /// checkout_path to FilePath when neither New_CheckoutPath nor checkout_path has a value.
        /// </summary>
        private void ValidateServerDocCheckoutPath()
        {
            if (string.IsNullOrEmpty(ServerDocument.FilePath))
            {
                ServerDocument.FilePath = WDocumentManager.GetDocumentFullPath(ServerDocument, WServerMgr.Instance.Options, false, false);
            }

            if (ServerDocument.IsCheckedOut == false)
            {
                return;
            }
            
            if (string.IsNullOrEmpty((!string.IsNullOrEmpty(ServerDocument.New_CheckoutPath))
                ? ServerDocument.New_CheckoutPath : ServerDocument.checkout_path))
            {
                ServerDocument.checkout_path = ServerDocument.FilePath;
            }
        }

        /// <summary>
        /// Returns true when the checkout belongs to this user at this device. The out value is
        /// true only for a save-as, or for the same document, whose checked-out file exists and is
        /// writable; otherwise the user is warned and the new version is refused. FileExists is
        /// compared to 1, so any other return code counts as not found.
        /// </summary>
        private bool IsFileCheckedoutByMeLocally(out bool canCreateNewVer)
        {
            canCreateNewVer = false;
            if (ServerDocument.IsDocumentCheckedOutByMeAtThisDevice)
            {
                if (FileOperation == IWEnumAttemptFileOperation.iwAttemptFileSaveAs ||
                    (LocalDocument != null && ((IWObject)LocalDocument).HasSameID(ServerDocument)))
                {
                    if (FileUtil.FileExists(ServerDocument.FilePath) == 1 &&
                        !FileUtil.IsReadOnly(ServerDocument.FilePath))
                    {
                        canCreateNewVer = true;
                        return true;
                    }
                }

                if (UIVisible)
                {
                    iwMessageBox.Show(string.Format(LocalizableResources.W_NEWVERSION_CHECKEDOUT, 
                        WDocumentManager.GetFormattedFileName(ServerDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay)),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only for a checkout held by someone else. Otherwise it warns, sets
        /// iwCommandUserCanceled and refuses, with the out value left false.
        /// </summary>
        private bool IsFileCheckedoutByMe(out bool canCreateNewVer)
        {
            canCreateNewVer = false;
            if (ServerDocument.IsCheckedOut && !ServerDocument.IsDocumentCheckedOutByMe)
                return false;

            //check the current user has checked this document
            if (UIVisible)
            {
                iwMessageBox.Show(string.Format(LocalizableResources.W_NEWVERSION_CHECKEDOUT, 
                    WDocumentManager.GetFormattedFileName(ServerDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay)),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;
            Log.Debug("Cannot create a new version of " + ServerDocument.ID + " due to it was checked out by me at " + 
                ServerDocument.checkout_location + ".");

            return true;
        }

        private bool CanCreateVerNotLatest()
        {
            // When GetLatest finds a latest version with a different id, the user must confirm.
            // The default button is No, and without UI res stays No, so a hidden run refuses. A
            // checked-out latest version uses the message that names who holds it.
            if (GetLatest() == null)
            {
                return true; //current ver is the latest version
            }

            if (!ServerLatestVer.HasSameID(ServerDocument))
            {
                DialogResult res = DialogResult.No;
                if (!ServerLatestVer.IsCheckedOut)
                {
                    if (UIVisible)
                    {
                        res = iwMessageBox.Show(
                        string.Format(LocalizableResources.W_SAVE_SERVER_NEWER_VER,
                         WDocumentManager.GetFormattedFileName(ServerDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay),
                         ServerLatestVer.VersionNumber, ServerDocument.VersionNumber).Replace("\\n", "\n"),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    }
                }
                else if (UIVisible)
                {
                    res = iwMessageBox.Show(
                    string.Format(LocalizableResources.W_SAVE_SERVER_NEWER_VER_CHECKEDOUT,
                     WDocumentManager.GetFormattedFileName(ServerDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay),
                     ServerLatestVer.VersionNumber, ServerLatestVer.in_use_by, ServerDocument.VersionNumber).Replace("\\n", "\n"),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                }

                if (res == DialogResult.No)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;
                    Log.Debug("Will not save " + ServerDocument.FilePath + " as new version of " + ServerDocument.ID + " due to the latest version is " +
                        ServerLatestVer.ID + ".");

                    return false;
                }
            }
            return true;
        }

        private bool CanCreateVer()
        {
            // Skipped when there is no local document or the server copy is checked out. A local
            // EditDate of DateTime.MinValue or a server EditDate of DateTime.MaxValue also skips
            // the comparison.
            if (LocalDocument == null || ServerDocument.IsCheckedOut)
            {
                return true;
            }

            if (LocalDocument.EditDate != DateTime.MinValue && ServerDocument.EditDate != DateTime.MaxValue &&
                    MiscUtility.IsSameTime(ServerDocument.EditDate, LocalDocument.EditDate) == 1)
            {
                // As in CanCreateVerNotLatest, No, or hidden UI, refuses the new version with
                // iwCommandUserCanceled.
                DialogResult res = DialogResult.No;
                if (UIVisible)
                {
                    res = iwMessageBox.Show(string.Format(LocalizableResources.W_SAVE_SERVER_NEWER_CONTENT, 
                        WDocumentManager.GetFormattedFileName(LocalDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay))
                        .Replace("\\n", "\n"),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                }

                if (res == DialogResult.No)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;
                    Log.Debug("return : false, id: " + ServerDocument?.ID + ".");

                    return false;
                }

                Log.Debug("return , id: " + ServerDocument?.ID + ".");
            }

            return true;
        }

        /// <summary>
        /// Passes the current ServerDocument by ref, together with the cached ServerLatestVer, to
        /// the inherited GetLatestVersion, then stores both results back, so ServerDocument may be
        /// replaced as a side effect. Callers test the return value for null before reading
        /// ServerLatestVer.
        /// </summary>
        private IWDocument GetLatest()
        {
            IWDocument latestVersion = ServerDocument;
            ServerLatestVer = GetLatestVersion(ref latestVersion, ServerLatestVer);
            ServerDocument = latestVersion;
            return ServerLatestVer;
        }
    }
}
