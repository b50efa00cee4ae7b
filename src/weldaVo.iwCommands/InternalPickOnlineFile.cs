/*
 * Works out which version of a server document a command should act on, and adjusts the requested
 * file operation to match. The constructor stores either a full document or a partial one built
 * from an ID or object. Each read of GetPreferredVersion runs PickVersion, which checks the
 * connection and loads the document. It then sets the prompt flags and either returns the selected
 * document directly or runs checkout, in-use, file-type and latest-version checks that can show
 * dialogs. These handlers share _selDoc, _wLatestDoc and FileOperation and rewrite them in place,
 * so callers must read both the returned document and the final FileOperation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Each instance holds the state of one pick: the selected document, the cached latest version
    /// and the operation. The private handlers read and overwrite these in turn, so a second read
    /// of GetPreferredVersion starts from the state the first read left behind.
    /// </summary>
    public class InternalPickOnlineFile : IWPickFile
    {
        /// <summary>
        /// The full document being picked. Handlers replace it with the latest version or with a
        /// refreshed copy, and Promt4Version sets it to null after a cancel.
        /// </summary>
        private IWDocument _selDoc;
        /// <summary>
        /// Set only when the constructor received a partial document, an ID string or an IWObject.
        /// InitSelDoc uses it to fetch _selDoc, and IsOfflineFile and ValidateServerConnection fall
        /// back to it while _selDoc is still null.
        /// </summary>
        private IWPartialDocument _selPartialDoc = null;
        /// <summary>
        /// Fixed at construction. It is passed to the Utilities helpers, and it receives failure
        /// status from LogException and UpdateCommandStatus.
        /// </summary>
        private readonly IWCommand _callingCmd;
        /// <summary>
        /// Filled by CheckOptions and true only when the preserve-old-version option equals 1. It
        /// turns several open answers into IW_FOP_DOWNLOAD and enables the latest-only prompt in
        /// Promt4Version.
        /// </summary>
        private bool _autoVersionEnabled = false;
        /// <summary>
        /// Loaded lazily in Initialize, so it stays null until a PickVersion call gets past the
        /// offline and virtual checks.
        /// </summary>
        private IWOptions _wOptions;

        private InternalPickOnlineFile()
        {
        }
        /// <summary>
        /// Throws ArgumentNullException for a null idObj. wCommand is stored as given, and
        /// LogException has a separate reporting path for a null command.
        /// </summary>
        public InternalPickOnlineFile(IWCommand wCommand, object idObj) : this()
        {
            if (idObj == null) { throw new ArgumentNullException("idObj"); }

            _callingCmd = wCommand;
            CheckParamObject(idObj);
        }

        /// <summary>
        /// Not a cached value: every read runs the whole selection again, including server calls
        /// and dialogs. Each run may change FileOperation, _selDoc, AlwaysLatest and
        /// NoVersionPrompts.
        /// </summary>
        public IWDocument GetPreferredVersion
        {
            get
            {
                return PickVersion();
            }
        }

        /// <summary>
        /// Gets and sets the application name.
        /// </summary>
        /// <value>The application name.</value>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets and sets the reference to the IWIntegratedApplication object,
        /// which identifies an weldavo-integrated application through which the front end is trying to open the selected file.
        /// </summary>
        /// <value>The integrated application.</value>
        public IWIntegratedApplication IntegratedApplication { get; set; }

        /// <summary>
        /// Gets and sets the recommended file operation for the selected document.
        /// </summary>
        /// <value>The file operation.</value>
        public IWEnumAttemptFileOperation FileOperation { get; set; }

        /// <summary>
        /// Gets and sets always to get the latest version of the document without prompt.
        /// </summary>
        /// <value><c>true</c> if no document version prompts; otherwise, <c>false</c>.</value>
        public bool AlwaysLatest { get; set; }

        /// <summary>
        /// Gets and sets no version prompts, then get the preferred version based on operation.
        /// </summary>
        /// <value><c>true</c> if no document version prompts; otherwise, <c>false</c>.</value>
        public bool NoVersionPrompts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this file should be downloaded,
        /// false if it is only viewed from temporary file that will be deleted at the end of open operation.
        /// </summary>
        /// <value><c>true</c> if [need download]; otherwise, <c>false</c>.</value>
        public bool NeedDownload { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is no UI test.
        /// </summary>
        /// <value><c>true</c> if [no UI test]; otherwise, <c>false</c>.</value>
        public bool NoUITest { get; set; }

        /// <summary>
        /// Read only by Promt4Version's open prompt and by HandleLatestIsOtherType. Both change how
        /// they prompt when the file is already open.
        /// </summary>
        public bool IsOpenedFile { get; set; }

        /// <summary>
        /// An ID starting with "offline!" marks a local copy, and an empty ID counts as online. The
        /// ID is taken from _selDoc when it is set, else from _selPartialDoc; the constructor fills
        /// one of the two.
        /// </summary>
        private bool IsOfflineFile
        {
            get
            {
                if (string.IsNullOrEmpty(_selDoc != null ? _selDoc.ID : _selPartialDoc.ID)) { return false; }

                return (_selDoc != null ? _selDoc.ID : _selPartialDoc.ID).StartsWith("offline!");
            }
        }

        /// <summary>
        /// Tests _selDoc, not the latest version. HandleLatestFileCheckedoutByMeMissing uses it to
        /// choose the Acrobat-specific prompt.
        /// </summary>
        private bool IsPdf
        {
            get
            {
                return WDocumentManager.IsPDF(_selDoc);
            }
        }

        /// <summary>
        /// A virtual document short-circuits PickVersion, which returns it without contacting the
        /// server. A null _selDoc counts as not virtual.
        /// </summary>
        private bool IsVirtual
        {
            get
            {
                if (_selDoc == null) { return false; }

                return _selDoc.IsVirtual;
            }
        }

        /// <summary>
        /// Cache for IsRunninginAcrobat; null means not yet decided.
        /// </summary>
        private bool? _isRuninginAcrobat;
        /// <summary>
        /// When ApplicationName is set, only a case-insensitive match of "acrobat" is cached, as
        /// true. Any other name leaves the cache null, so the test repeats on each read and yields
        /// false. When no name is set, the result of Utilities.IsRunningInAcrobat is cached. Once
        /// the cache holds a value, later changes to ApplicationName are ignored.
        /// </summary>
        private bool IsRunninginAcrobat
        {
            get
            {
                if (!_isRuninginAcrobat.HasValue)
                {
                    if (!string.IsNullOrEmpty(ApplicationName))
                    {
                        if (string.Compare(ApplicationName, "acrobat", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _isRuninginAcrobat = true;
                        }
                    }
                    else
                    {
                        _isRuninginAcrobat = Utilities.IsRunningInAcrobat(_callingCmd);
                    }

                }
                return _isRuninginAcrobat.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Offline IDs and virtual documents are returned unchanged. Otherwise Initialize connects
        /// and loads the document. If it fails for a reason other than an offline connection, such
        /// as no server or a document that could not be loaded, _selDoc is returned as it stands.
        /// That is null when only a partial document was given.
        /// </summary>
        private IWDocument PickVersion()
        {
            if (IsOfflineFile || IsVirtual) { return _selDoc; }
 
            IWEnumConnectionMode connected;
            if (!Initialize(out connected) && connected != IWEnumConnectionMode.IW_MODE_OFFLINE) { return _selDoc; }

            // In offline mode InitSelDoc and GetLatestnPromptInfo have not run, so the in-use
            // check works on the document as passed in. A null return here does not set
            // FileOperation to cancel.
            if (connected == IWEnumConnectionMode.IW_MODE_OFFLINE)
            {
                if (!ShouldHandleFileOperation()) { return null; }

                return _selDoc;
            }

            // Online with a loaded document: the real version choice, which may prompt.
            return PickRightVersion();
        }

        /// <summary>
        /// The latest version found by HandleAlwaysLatest or Promt4Version. It is kept on the
        /// instance so Promt4Version reuses it instead of asking the server again.
        /// </summary>
        IWDocument _wLatestDoc = null;
        /// <summary>
        /// Order matters. A document checked out to this device is handled first and wins. Next,
        /// the always-latest option may replace _selDoc with the latest version. If prompts are
        /// off, either by flag or because always-latest succeeded, only the checkout handling of
        /// the chosen document runs. Otherwise Promt4Version asks the user.
        /// </summary>
        private IWDocument PickRightVersion()
        {
            Log.TraceEnter();
            // A missing co-authoring context counts as not being in a co-authoring save.
            var inCoAuthoringSave = NgCoAuthoringContext.Context?.InCoAuthoringSave ?? false;
            // inCoAuthoringSave is tested first, so the checkout handler and its side effects,
            // including dialogs and changes to _selDoc and FileOperation, are skipped during a
            // co-authoring save.
            if (!inCoAuthoringSave && HandleFileOpen4CheckedoutByMeAtThisDevice())
            {
                Log.TraceExit($"file has been checked out at this device: {_selDoc?.ID}, openType: {FileOperation}");
                return _selDoc;
            }

            bool alwaysLatestDone = HandleAlwaysLatest();

            // GetIfAlwaysLatest turns NoVersionPrompts on whenever it looks for a latest version.
            // This branch is therefore also taken when the latest version was rejected as
            // unsupported or could not be fetched, and the selected version is kept without a
            // prompt.
            if (NoVersionPrompts || alwaysLatestDone)
            {
                if (!ShouldHandleFileOperation())
                {
                    Log.TraceExit();
                    return null;
                }

                // During a co-authoring save the checkout handler is skipped here too, and the
                // document is used as it is.
                IWDocument wFinalCO = inCoAuthoringSave ? _selDoc : HandleSelectedFileIsCheckedout(_selDoc);
                if (wFinalCO != null)
                {
                    // _selDoc must be set before OpeningFileIsOtherType, which copies _selDoc into
                    // its out argument and so replaces wFinalCO. A cancel there leaves wFinalCO
                    // null, and End_HandleLatestIsOtherType keeps it null.
                    _selDoc = wFinalCO;
                    OpeningFileIsOtherType(out wFinalCO);
                    End_HandleLatestIsOtherType(ref wFinalCO);
                }

                Log.TraceExit();
                return wFinalCO;
            }

            var retDoc = Promt4Version();
            Log.TraceExit($"Prompted version : {retDoc?.ID}");
            return retDoc;
        }

        /// <summary>
        /// Acts only when AlwaysLatest is set. It stores an accepted latest version in both
        /// _wLatestDoc and _selDoc and returns true. A null from GetIfAlwaysLatest leaves
        /// _wLatestDoc null, so Promt4Version fetches the latest version again.
        /// </summary>
        private bool HandleAlwaysLatest()
        {
            if (!AlwaysLatest) { return false; }

            _wLatestDoc = GetIfAlwaysLatest();
            if (_wLatestDoc != null)
            {
                _selDoc = _wLatestDoc;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks run in a fixed order and the first that decides returns. The order is: the
        /// selected version is the latest; the latest is checked out by me; the latest is checked
        /// out by someone; the latest is of another file type; the auto-version prompt; the general
        /// latest-or-selected prompt. Every path goes through End_HandleLatestIsOtherType except
        /// the in-use refusal and a failed latest lookup.
        /// </summary>
        IWDocument Promt4Version()
        {
            Log.TraceEnter();
            Log.Debug($"Original IWEnumAttemptFileOperation = {FileOperation}, selDoc: {_selDoc.ID}, selDoc's ext: {_selDoc.DocExtension}");

            if (!ShouldHandleFileOperation())
            {
                Log.TraceExit();
                return null;
            }

            if (_wLatestDoc == null)
            {
                _wLatestDoc = GetLatestVersion();
            }

            // Without a latest version there is nothing to compare, so the selected document is
            // kept and FileOperation is left as it is.
            if (_wLatestDoc == null)
            {
                Log.TraceExit("Failed to get the latest version of " + _selDoc.ID + ". ");
                return _selDoc;
            }

            IWDocument wRetDoc;
            DialogResult res;

            // Same ID means the selected version is the latest, so only its checkout state is
            // handled. The handler's result also becomes _wLatestDoc, which can set that field to
            // null.
            if (_wLatestDoc.HasSameID(_selDoc))
            {
                IWDocument wFinal = HandleSelectedFileIsCheckedout(_wLatestDoc);
                _wLatestDoc = wFinal;
                if (wFinal != null) { OpeningFileIsOtherType(out wFinal); }
                End_HandleLatestIsOtherType(ref _wLatestDoc);
                Log.TraceExit(" " + _wLatestDoc?.ID + " has been checked out is the latest file. ");
                return _wLatestDoc;
            }

            // Covers a latest version checked out by the current user, at this device or
            // elsewhere. True covers both a chosen document and a cancel.
            if (HandleMyCheckedoutLatestFile(out wRetDoc))
            {
                End_HandleLatestIsOtherType(ref wRetDoc);
                Log.TraceExit(" " + wRetDoc?.ID + " has been checked out is the latest file. ");
                return wRetDoc;
            }

            // HandleLatestIsOtherType runs only when the latest version is not checked out,
            // because HandleLatestFileCheckedout returns true whenever it is.
            if (HandleLatestFileCheckedout(_wLatestDoc, out wRetDoc) || HandleLatestIsOtherType(_wLatestDoc, out wRetDoc))
            {
                End_HandleLatestIsOtherType(ref wRetDoc);
                Log.TraceExit($"return Promt4Version: actual IWEnumAttemptFileOperation = {FileOperation}, wRetDocID: {wRetDoc?.ID}, wRetDoc's ext: {wRetDoc?.DocExtension}");
                return wRetDoc;
            }

            // With auto-versioning on, open and checkout operations get a simpler
            // latest-or-selected prompt.
            if (_autoVersionEnabled)
            {
                if (ImFileOps.IsFileOpenOperation(FileOperation) || ImFileOps.IsFileCheckOutOperation(FileOperation))
                {
                    // Without UI the answer stays No: the selected version is used and the
                    // operation becomes IW_FOP_DOWNLOAD.
                    DialogResult wret = DialogResult.No;
                    if (!NoUITest) { wret = iwMessageBox.Show(LocalizableResources.W_ONLY_LATEST, true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED); }

                    if (wret == DialogResult.Yes)
                    {
                        wRetDoc = _wLatestDoc;
                    }
                    else if (wret == DialogResult.No)
                    {
                        wRetDoc = _selDoc;
                        FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                    }
                    else if (wret == DialogResult.Cancel)
                    {
                        wRetDoc = null;
                        FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
                    }

                    End_HandleLatestIsOtherType(ref wRetDoc);
                    Log.TraceExit($"return Promt4Version: actual IWEnumAttemptFileOperation = {FileOperation}, wRetDocID: {wRetDoc?.ID}, wRetDoc's ext: {wRetDoc?.DocExtension}");
                    return wRetDoc;
                }
            }

            // No means the selected version. It stands when NoUITest is set, for save operations,
            // and when NoVersionPrompts is set.
            res = DialogResult.No;
            if (!NoUITest)
            {
                if (ImFileOps.IsFileOpenOperation(FileOperation))
                {
                    System.Text.StringBuilder msg = new System.Text.StringBuilder();
                    msg.AppendFormat(LocalizableResources.Q_OP_CMD_LATESTVERSION, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), LocalizableResources.OP_OPEN, _wLatestDoc.VersionNumber);
                    // When the two versions differ in type, the message gains two line breaks and
                    // a note naming both types.
                    if (_selDoc.Type != _wLatestDoc.Type)
                    {
                        msg.AppendLine();
                        msg.AppendLine();
                        msg.AppendFormat(LocalizableResources.IDS_VERSIONTYPE_DIFFERENT, _wLatestDoc.Type, _selDoc.Type);
                    }
                    // For an already opened file, any answer other than Yes becomes No, so this
                    // prompt cannot cancel.
                    if (IsOpenedFile)
                    {
                        res = iwMessageBox.Show(msg.ToString(), true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED, false, "");
                        if (res != DialogResult.Yes)
                        {
                            res = DialogResult.No;
                        }
                    }
                    else
                    {
                        res = iwMessageBox.Show(msg.ToString(), true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                    }
                }
                else if (NoVersionPrompts || ImFileOps.IsFileSaveOperation(FileOperation))
                {
                    // Use selected version when saving the file as other names so that the user gets an opportunity to get the latest after the file is saved.
                        
                    res = DialogResult.No; // Selected doc
                }
                else
                {                    
                    res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OP_CMD_LATESTVERSION, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), LocalizableResources.OP_SELECT, _wLatestDoc.VersionNumber), true,
                    LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                }
            }

            // Yes takes the latest version and No the selected one. Any other answer cancels,
            // which leaves both the result and _selDoc null.
            if (res == DialogResult.Yes)
            {
                wRetDoc = _wLatestDoc;
            }
            else if (res == DialogResult.No)
            {
                wRetDoc = _selDoc;
            }
            else
            {
                wRetDoc = null;
                FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
            }

            // _selDoc must hold the choice before OpeningFileIsOtherType, which reads _selDoc
            // rather than its argument.
            _selDoc = wRetDoc;
            OpeningFileIsOtherType(out wRetDoc);
            End_HandleLatestIsOtherType(ref wRetDoc);
            Log.TraceExit($"return Promt4Version: actual IWEnumAttemptFileOperation = {FileOperation}, wRetDocID: {wRetDoc?.ID}, wRetDoc's ext: {wRetDoc?.DocExtension}");
            return wRetDoc;
        }

        /// <summary>
        /// Acts only for open operations and checks whether ApplicationName supports the extension
        /// of _selDoc. FileUtil.IsFileTypeSupported may change asDownload, which switches the
        /// operation to IW_FOP_DOWNLOAD. For an unsupported type the user is asked whether to open
        /// it in the native application, and Cancel clears the result and sets IW_FOP_CANCEL. The
        /// out argument starts as _selDoc.
        /// </summary>
        private void OpeningFileIsOtherType(out IWDocument wRetDoc)
        {
            Log.TraceEnter();
            wRetDoc = _selDoc;
            if (!ImFileOps.IsFileOpenOperation(FileOperation))
            {
                Log.TraceExit();
                return;
            }

            // OK by default, so nothing is cancelled when there is no prompt, either for a
            // supported type or under NoUITest.
            DialogResult dr = DialogResult.OK;
            bool asDownload = FileOperation == IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
            // The native-app question, like other prompts here, is suppressed under NoUITest.
            // The support check runs in either case, so asDownload may change either way.
            if (!FileUtil.IsFileTypeSupported(ApplicationName, _selDoc.DocExtension, ref asDownload, true) && !NoUITest)
            {
                dr = iwMessageBox.Show(string.Format(LocalizableResources.Q_OPEN_CMD_IN_NATIVE_APP, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _selDoc.DocExtension), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            }

            if (asDownload)
            {
                FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
            }

            if (dr == DialogResult.Cancel)
            {
                wRetDoc = null;
                FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Tries the case where the latest version is checked out here first, then the case where
        /// it is checked out elsewhere. Each returns null when it does not apply. A null together
        /// with IW_FOP_CANCEL still counts as handled, so the caller stops.
        /// </summary>
        private bool HandleMyCheckedoutLatestFile(out IWDocument wRetDoc)
        {
            wRetDoc = null;
            if (_wLatestDoc == null) { return false; }

            wRetDoc = HandleLatestFileCheckedoutByMe();
            // FileOperation is compared after the call because the handler sets it to
            // IW_FOP_CANCEL when the user cancels.
            if (wRetDoc != null || FileOperation == IWEnumAttemptFileOperation.IW_FOP_CANCEL) { return true; }

            wRetDoc = HandleLatestFileCheckedoutByMeMissing();
            if (wRetDoc != null || FileOperation == IWEnumAttemptFileOperation.IW_FOP_CANCEL) { return true; }

            return false;
        }

        /// <summary>
        /// Throws on null, and a document that is not checked out comes back as is. For open
        /// operations OpenCheckedoutFileHandler decides first. Link operations then return without
        /// the second handler; otherwise OperateCheckedoutFileHandler decides and may set
        /// NeedDownload. The operation the handlers settle on replaces FileOperation, and the
        /// returned document comes from their out argument.
        /// </summary>
        private IWDocument HandleSelectedFileIsCheckedout(IWDocument wSelDoc)
        {
            Log.TraceEnter();
            if (wSelDoc == null) { throw new ArgumentNullException("wSelDoc"); }

            IWDocument wRetDoc = wSelDoc;
            if (!wSelDoc.IsCheckedOut)
            {
                Log.TraceExit();
                return wRetDoc;
            }

            // A copy passed by ref to the handlers; FileOperation keeps the requested value until
            // it is assigned back.
            IWEnumAttemptFileOperation actualOpenType = this.FileOperation;
            if (ImFileOps.IsFileOpenOperation(FileOperation)
                && OpenCheckedoutFileHandler.OpeningCheckedOutFile(wSelDoc, _wOptions, ref actualOpenType, out wRetDoc))
            {
                this.FileOperation = actualOpenType;
                Log.TraceExit($"OpeningCheckedOutFile return: Original fileOperationType: {FileOperation}; actual IWEnumAttemptFileOperation : {actualOpenType}");
                return wRetDoc;
            }

            if (ImFileOps.IsFileLinkOperation(FileOperation))
            {
                Log.TraceExit("IsFileLinkOperation");
                return wRetDoc;
            }

            bool needDown;
            if (OperateCheckedoutFileHandler.OperatorHandleCheckedoutFile(wSelDoc, _wOptions, ref actualOpenType, out wRetDoc, out needDown))
            {
                // The only place NeedDownload is set; it changes only when the operate handler
                // reports that it handled the file.
                NeedDownload = needDown;
            }

            // The trace is written before the assignment below, so it records the requested
            // operation next to the chosen one.
            Log.TraceExit($"return: Original fileOperationType: {FileOperation}; actual IWEnumAttemptFileOperation : {actualOpenType}");
            FileOperation = actualOpenType;
            return wRetDoc;
        }

        /// <summary>
        /// Applies only when the latest version is checked out by me at this device, its file is
        /// present and writable, and it is not the selected version. Otherwise it returns null so
        /// HandleMyCheckedoutLatestFile moves on. Inside, the result defaults to the selected
        /// version, and several cases return that version without a prompt.
        /// </summary>
        private IWDocument HandleLatestFileCheckedoutByMe()
        {
            Log.TraceEnter();
            IWDocument wRetDoc = null;
            string filePath = string.Empty;
            // IsCheckedoutByMeExists fills filePath with the path it tested, checkout_path or
            // New_CheckoutPath, and that path is then checked for read-only.
            if (IsCheckedoutByMeExists(_wLatestDoc, ref filePath) && !FileUtil.IsReadOnly(filePath) && !_wLatestDoc.HasSameID(_selDoc))
            {
                // True when the latest version is a PDF. Together with isLatestFileType it picks
                // between the plain and the PDF open messages, and for other operations it decides
                // whether to go on at all.
                bool isLatestNgcEligiblePrecondition = WDocumentManager.IsPDF(_wLatestDoc);
                bool asDownload = FileOperation == IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                bool isLatestFileType = FileUtil.IsFileTypeSupported(ApplicationName, _wLatestDoc.DocExtension, ref asDownload, true);

                // An open of a supported type that the support check turns into a download becomes
                // IW_FOP_DOWNLOAD before the in-use check and the prompts below read it.
                if (asDownload && isLatestFileType
                    && ImFileOps.IsFileOpenOperation(FileOperation) && FileOperation != IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD)
                {
                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                }

                // If the latest file is in use in a way this operation does not handle, the
                // selected version is kept without a prompt.
                if (!ShouldHandleOps4InUsedFile(_wLatestDoc))
                {
                    Log.TraceExit($"Should not handle in used file {_wLatestDoc?.ID}, file operation: {FileOperation}.");
                    return _selDoc;
                }

                wRetDoc = _selDoc;
                // No is the default, so without UI the selected version is kept. With
                // auto-versioning on, No also switches an edit to a download.
                DialogResult dr = DialogResult.No;
                if (!NoUITest)
                {
                    string message = string.Empty;
                    if (ImFileOps.IsFileOpenOperation(FileOperation))
                    {
                        // The plain message is used for a supported non-PDF latest version or
                        // inside Acrobat. Otherwise the PDF message, which names the extension, is
                        // used.
                        if ((!isLatestNgcEligiblePrecondition && isLatestFileType) || IsRunninginAcrobat)
                        {
                            message = string.Format(LocalizableResources.Q_OPEN_LATEST_CHECKEDOUT_BY_ME, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber);
                        }
                        else
                        {
                            message = string.Format(LocalizableResources.Q_OPEN_LATEST_PDF_CHECKEDOUT_BY_ME, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber, _wLatestDoc.DocExtension);
                        }
                    }
                    else if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_EXPORT)
                    {
                        // Export uses a different message when the latest version's local file has
                        // been modified.
                        if (WDocumentManager.IsWorkSiteFileModified(_wLatestDoc, _wOptions, false))
                        {
                            message = string.Format(LocalizableResources.Q_OP_DL_LATEST_CHECKEDOUT_BY_ME_DIRTY, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber);
                        }
                        else
                        {
                            message = string.Format(LocalizableResources.Q_OP_DL_LATEST_CHECKEDOUT_BY_ME, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber);
                        }
                    }
                    else
                    {
                        // For other operations, a PDF outside Acrobat or an unsupported type keeps
                        // the selected version without asking.
                        if ((isLatestNgcEligiblePrecondition && !IsRunninginAcrobat) || !isLatestFileType)
                        {
                            Log.TraceExit(wRetDoc?.ID + " is a PDF file and Acrobat is not running or IsLatestFileType can't be supported. ");
                            return _selDoc;
                        }

                        // A compare operation whose latest file is currently in use keeps the
                        // selected version.
                        if (ImFileOps.IsFileCompareOperation(FileOperation))
                        {
                            string docPath = WDocumentManager.GetDocumentFullPath(_wLatestDoc, _wOptions, false, false);
                            if (!string.IsNullOrEmpty(docPath) && FileUtil.IsInUse(docPath))
                            {
                                Log.TraceExit($"{wRetDoc?.ID}'s actualOpenType is {FileOperation}.");
                                return wRetDoc;
                            }
                        }

                        message = string.Format(LocalizableResources.Q_OP_LATEST_CHECKEDOUT_BY_ME, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber);
                    }

                    dr = iwMessageBox.Show(message, true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                }

                // Cancel clears the result. Yes takes the latest version and turns a download into
                // an edit. No keeps the selected version.
                if (dr == DialogResult.Cancel)
                {
                    wRetDoc = null;
                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
                }
                else if (dr == DialogResult.Yes)
                {
                    wRetDoc = _wLatestDoc;
                    if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD)
                    {
                        FileOperation = IWEnumAttemptFileOperation.IW_FOP_EDIT;
                    }
                }
                else if (_autoVersionEnabled && FileOperation == IWEnumAttemptFileOperation.IW_FOP_EDIT)
                {
                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                }
            }

            Log.TraceExit();
            return wRetDoc;
        }

        /// <summary>
        /// Applies when the latest version is checked out by the current user on any device, and
        /// returns null otherwise. Two cases follow: the selected ID equals the latest ID, compared
        /// case-insensitively, or the two IDs differ.
        /// </summary>
        private IWDocument HandleLatestFileCheckedoutByMeMissing()
        {
            Log.TraceEnter();
            IWDocument wRetDoc = null;
            if (_wLatestDoc != null && _wLatestDoc.IsCheckedOut && _wLatestDoc.IsDocumentCheckedOutByMe)
            {
                wRetDoc = _selDoc;
                DialogResult dr = DialogResult.No;
                // With the same ID and no UI, the selected document is returned unchanged. With UI
                // the result starts as the latest version, and a default Yes leads to a read-only
                // open at the end.
                if (string.Compare(_selDoc.ID, _wLatestDoc.ID, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    dr = DialogResult.Yes;
                    if (!NoUITest)
                    {
                        // The prompts below compare the folder of the checkout path, not the file
                        // path, against a URL or the document root.
                        string location = !string.IsNullOrEmpty(_wLatestDoc.checkout_path) ? Path.GetDirectoryName(_wLatestDoc.checkout_path) : "";
                        string DocRootPath = SysWorkFolder.DocumentRoot;
                        wRetDoc = _wLatestDoc;

                        if (FileUtil.IsInUse(_selDoc.FilePath))
                        {
                            // If the selected file is already in use, the latest document takes
                            // over its path and the operation is cancelled, but the document is
                            // still returned.
                            wRetDoc.FilePath = _selDoc.FilePath;
                            FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;

                            Log.TraceExit();
                            return wRetDoc;
                        }
                            

                        if (ImFileOps.IsFileOpenOperation(FileOperation))
                        {
                            // Open the file in read-only mode.
                            if (UrlUtil.IsValidURL(location, true))
                            {
                                // A checkout location that is a URL keeps the selected document
                                // and leaves the operation unchanged.
                                Log.TraceExit();
                                return _selDoc;
                            }
                            else if (location.ToLowerInvariant().Contains(DocRootPath.ToLowerInvariant()))
                            {
                                // This branch runs when the checkout folder contains the document
                                // root, tested as a case-insensitive substring. Inside Acrobat
                                // with a non-PDF selected file, No opens the selected version
                                // read-only as a download; otherwise the local-copy prompt does
                                // the same on Yes. Cancel in either prompt clears the result.
                                if (IsRunninginAcrobat && !IsPdf)
                                {
                                    dr = iwMessageBox.Show(string.Format(LocalizableResources.W_OP_DOWNLOAD_CHECKEDOUT_AS_RO, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions)), false, string.Empty, true, LocalizableResources.IDS_LOCAL_COPY);
                                    if (dr == DialogResult.No)
                                    {
                                        // This will open in read-only mode.
                                        wRetDoc = _selDoc;
                                        FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                                    }
                                }
                                else
                                {

                                    // When New_CheckoutPath is set, the user is shown that
                                    // location instead of checkout_path.
                                    var tempLocation = !string.IsNullOrEmpty(_wLatestDoc.New_CheckoutPath) ? _wLatestDoc.New_CheckoutPath : _wLatestDoc.checkout_path;
                                    // Literal \n sequences in the resource text are turned into
                                    // real line breaks before formatting.
                                    dr = iwMessageBox.Show(string.Format(LocalizableResources.W_DOWNLOAD_CHECKEDOUT_FILE.Replace("\\n", "\n"), WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), tempLocation, _wLatestDoc.checkout_location), true, LocalizableResources.IDS_LOCAL_COPY, false, "");
                                    if (dr == DialogResult.Yes)
                                    {
                                        // This will open in read-only mode.
                                        wRetDoc = _selDoc;
                                        FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                                    }
                                }
                                if (dr == DialogResult.Cancel)
                                {
                                    wRetDoc = null;
                                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
                                }

                                Log.TraceExit();
                                return wRetDoc;
                            }
                            // Document checked out by someone else, open selected document.
                            else if (!ImFileOps.IsFileLinkOperation(FileOperation))
                            {
                                // Covers a location that is neither a URL nor under the document
                                // root. For operations other than links, No cancels, and Yes falls
                                // through to the read-only switch below.
                                dr = iwMessageBox.Show(string.Format(LocalizableResources.W_DOWNLOAD_CHECKEDOUT_AS_RO, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions)), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (dr == DialogResult.No)
                                {
                                    wRetDoc = null;
                                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;

                                    Log.TraceExit();
                                    return wRetDoc;
                                }
                            }
                        }
                        else if (!ImFileOps.IsFileLinkOperation(FileOperation) && !ImFileOps.IsFileSaveOperation(FileOperation) && (FileOperation != IWEnumAttemptFileOperation.IW_FOP_UPLOAD))
                        {
                            // Operations other than open, link, save and upload get the same
                            // read-only question, and No cancels.
                            dr = iwMessageBox.Show(string.Format(LocalizableResources.W_OP_DOWNLOAD_CHECKEDOUT_AS_RO, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions)), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (dr == DialogResult.No)
                            {
                                wRetDoc = null;
                                FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;

                                Log.TraceExit();
                                return wRetDoc;
                            }
                        }

                        // A default or answered Yes turns an open into IW_FOP_DOWNLOAD, with the
                        // latest document as the result.
                        if (dr == DialogResult.Yes && ImFileOps.IsFileOpenOperation(FileOperation))
                        {
                            // Open will change to be read-only mode.
                            FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                        }
                    }
                }
                else if (!_selDoc.HasSameID(_wLatestDoc))
                {
                    // With different IDs the user chooses between the latest and the selected
                    // version. Without UI the answer is No: the selected version is kept and, with
                    // auto-versioning on, an open becomes a download.
                    if (!NoUITest)
                    {
                        string message = string.Empty;
                        if (ImFileOps.IsFileOpenOperation(FileOperation))
                        {
                            // Open the file in read-only mode.
                            if (_autoVersionEnabled)
                            {
                                // The previous-version line uses the read-only wording only when
                                // auto-versioning is on, which matches the download switch applied
                                // to No below.
                                message = string.Format(@"{0}{1}{2}", LocalizableResources.Q_CHOOSE_OPEN_LATEST_RO, "\r\n\r\n", string.Format(LocalizableResources.Q_CHOOSE_OPEN_PREVIOUS_RO, _selDoc.VersionNumber));
                            }
                            else
                            {
                                message = string.Format(@"{0}{1}{2}", LocalizableResources.Q_CHOOSE_OPEN_LATEST_RO, "\r\n\r\n", string.Format(LocalizableResources.Q_CHOOSE_OPEN_PREVIOUS, _selDoc.VersionNumber));
                            }

                            dr = iwMessageBox.Show(string.Format(LocalizableResources.I_LATEST_CHECKEDOUT_BY_ME_MISSING, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber, _wLatestDoc.checkout_location) + "\r\n\r\n\r\n" + message, true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                        }
                        else
                        {
                            if (!ImFileOps.IsFileLinkOperation(FileOperation))
                            {
                                // The format puts three line breaks first, then the latest choice,
                                // a blank line and the previous choice. Link operations get no
                                // choice text.
                                message = string.Format(@"{0}{2}{1}{3}", "\r\n\r\n\r\n", "\r\n\r\n", LocalizableResources.Q_CHOOSE_OP_LATEST_RO, string.Format(LocalizableResources.Q_CHOOSE_OP_PREVIOUS_RO, _selDoc.VersionNumber));
                            }
                            dr = iwMessageBox.Show(string.Format(LocalizableResources.I_LATEST_CHECKEDOUT_BY_ME_MISSING, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), _wLatestDoc.VersionNumber, _wLatestDoc.checkout_location) + message, true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                        }
                    }
                    // Yes takes the latest version and makes an open read-only; any answer other
                    // than Yes or No cancels.
                    if (dr == DialogResult.Yes)
                    {
                        wRetDoc = _wLatestDoc;
                        if (ImFileOps.IsFileOpenOperation(FileOperation))
                        {
                            // Open the file in read-only mode.
                            FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                        }
                    }
                    else if (dr == DialogResult.No)
                    {
                        // If Auto version preserving is "yes" (the default) and the requested operation is open, change it to DOWNLOAD
                        if (_autoVersionEnabled && ImFileOps.IsFileOpenOperation(FileOperation))
                        {
                            FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                        }
                    }
                    else
                    {
                        wRetDoc = null;
                        FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
                    }
                }
            }

            Log.TraceExit();
            return wRetDoc;
        }

        /// <summary>
        /// Returns false only when there is no latest version or it is not checked out. Otherwise
        /// it returns true with a result, so Promt4Version stops here. There are two cases: the
        /// selected version is free, or it is checked out as well.
        /// </summary>
        private bool HandleLatestFileCheckedout(IWDocument wLatestDoc, out IWDocument wRetDoc)
        {
            Log.TraceEnter();
            wRetDoc = null;
            if ((wLatestDoc == null) || !wLatestDoc.IsCheckedOut)
            {
                Log.TraceExit();
                return false;
            }

            wRetDoc = _selDoc;
            // Yes is the default, and the two cases read it differently. With the selected version
            // free and no UI, the selected version comes back with the operation unchanged. With
            // both versions checked out and no UI, the latest version comes back.
            DialogResult dr=DialogResult.Yes;
            if (!_selDoc.IsCheckedOut)
            {
                if (!NoUITest)
                {
                    
                    if (ImFileOps.IsFileOpenOperation(FileOperation))
                    {
                        // A co-authored latest version can be opened for editing: Yes takes it
                        // with IW_FOP_EDIT.
                        if (WCoauthoredDocument.IsCoauthoredDocument(wLatestDoc.checkout_path))
                        {
                            string msg = string.Format(LocalizableResources.Q_LATEST_COAUTHORED_BY_OTHERS,
                                    WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber, wLatestDoc.in_use_by,
                                    wLatestDoc.GetAttributeValueByID(WSProfileAttributeID.wsaCheckoutLocLongDesc)?.ToString()
                                    );
                            dr = iwMessageBox.Show(string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}", msg, LocalizableResources.Q_CHOOSE_OPEN_LATEST_COAUTHORED,
                                string.Format(LocalizableResources.Q_CHOOSE_OPEN_PREVIOUS, _selDoc.VersionNumber)), true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                            if (dr == DialogResult.Yes)
                            {
                                wRetDoc = wLatestDoc;
                                FileOperation = IWEnumAttemptFileOperation.IW_FOP_EDIT;
                            }
                        }
                        else
                        {
                            string msg = string.Format(LocalizableResources.Q_LATEST_CHECKEDOUT_BY_OTHERS,
                                WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber, wLatestDoc.in_use_by,
                                wLatestDoc.GetAttributeValueByID(WSProfileAttributeID.wsaCheckoutLocLongDesc)?.ToString()
                                );

                            // This branch is for operations that are not yet downloads while
                            // auto-versioning is off. The else branch handles an existing download
                            // or auto-versioning, where the previous-version text is also read-only.
                            if (!_autoVersionEnabled && FileOperation != IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD)
                            {
                                dr = iwMessageBox.Show(string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}", msg, LocalizableResources.Q_CHOOSE_OPEN_LATEST_RO,
                                    string.Format(LocalizableResources.Q_CHOOSE_OPEN_PREVIOUS, _selDoc.VersionNumber)), true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED
                                    );
                            }
                            else
                            {
                                dr = iwMessageBox.Show(string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}", msg, LocalizableResources.Q_CHOOSE_OPEN_LATEST_RO,
                                    string.Format(LocalizableResources.Q_CHOOSE_OPEN_PREVIOUS_RO, _selDoc.VersionNumber)), true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED
                                    );

                                // In this branch No keeps the selected version but also makes it a
                                // download.
                                if (dr == DialogResult.No)
                                {
                                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                                }
                            }

                            // In both branches Yes takes the latest version as a read-only
                            // download.
                            if (dr == DialogResult.Yes)
                            {
                                wRetDoc = wLatestDoc;
                                FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                            }

                        }
                    }
                    else
                    {
                        string msg = string.Format(LocalizableResources.Q_LATEST_CHECKEDOUT_BY_OTHERS,
                            WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber, wLatestDoc.in_use_by,
                            wLatestDoc.GetAttributeValueByID(WSProfileAttributeID.wsaCheckoutLocLongDesc)?.ToString()
                            );

                        string suffix = "";
                        if (!ImFileOps.IsFileLinkOperation(FileOperation))
                        {
                            // Same layout as in HandleLatestFileCheckedoutByMeMissing: line
                            // breaks, the latest choice, a blank line and the previous choice.
                            // Link operations get none of it.
                            suffix = string.Format(@"{0}{2}{1}{3}", "\r\n\r\n\r\n", "\r\n\r\n", LocalizableResources.Q_CHOOSE_OP_LATEST_RO, string.Format(LocalizableResources.Q_CHOOSE_OP_PREVIOUS_RO, _selDoc.VersionNumber));
                        }

                        dr = iwMessageBox.Show(string.Format(@"{0}{1}", msg, suffix), true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);

                        if (dr == DialogResult.Yes)
                        {
                            wRetDoc = wLatestDoc;
                        }
                    }
                }

                // Cancel from any of these prompts clears the result, and the method still returns
                // true so no later check runs.
                if (dr == DialogResult.Cancel)
                {
                    wRetDoc = null;
                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
                }
                Log.TraceExit();
                return true;
            }

            // With both versions checked out, an open becomes IW_FOP_DOWNLOAD before the answer is
            // read. Either choice then opens read-only unless the user cancels.
            if (ImFileOps.IsFileOpenOperation(FileOperation))
            {
                if (!NoUITest)
                {
                    dr = iwMessageBox.Show(string.Format(LocalizableResources.Q_ALL_CHECKEDOUT_BY_OTHERS, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber), true,
                    LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                }

                FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
            }
            else
            {
                if (!NoUITest)
                {
                    dr = iwMessageBox.Show(string.Format(LocalizableResources.Q_OP_ALL_CHECKEDOUT_BY_OTHERS, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber), true,
                    LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                }
            }

            if (dr == DialogResult.Cancel)
            {
                wRetDoc = null;
                FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
            }
            else if (dr == DialogResult.Yes)
            {
                wRetDoc = wLatestDoc;
            }

            Log.TraceExit();
            return true;
        }

        /// <summary>
        /// Throws on a null latest version. Returns true, with a result, when the latest version's
        /// type conflicts with where it would open. False means no conflict, and the caller moves
        /// on to the next check.
        /// </summary>
        private bool HandleLatestIsOtherType(IWDocument wLatestDoc, out IWDocument wRetDoc)
        {
            Log.TraceEnter();
            wRetDoc = null;
            if (wLatestDoc == null) { throw new ArgumentNullException("wLatestDoc"); }

            bool returnVal = false;
            bool isLatestNGCallowed = WDocumentManager.IsPDF(wLatestDoc);
            bool asDownload = FileOperation == IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
            // The support check may set asDownload. A supported type that should be downloaded
            // switches the operation to IW_FOP_DOWNLOAD even when no conflict is found below.
            bool isLatestFileType = FileUtil.IsFileTypeSupported(ApplicationName, wLatestDoc.DocExtension, ref asDownload, true);
            if (isLatestFileType && asDownload)
            {
                FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
            }

            // A conflict exists when any of these holds: the extensions differ and the latest is a
            // PDF outside Acrobat; the latest is not a PDF inside Acrobat; or the latest type is
            // unsupported. && binds tighter than ||. Example: a .docx selected version with a .pdf
            // latest version, outside Acrobat, meets the first clause, and the user is asked.
            if ((string.Compare(_selDoc.DocExtension, wLatestDoc.DocExtension, StringComparison.OrdinalIgnoreCase) != 0 && isLatestNGCallowed && !IsRunninginAcrobat) || (!isLatestNGCallowed&&IsRunninginAcrobat || !isLatestFileType))
            {
                returnVal = true;
                // No by default, so without UI or for an already opened file the selected version
                // goes on to its checkout handling.
                DialogResult res = DialogResult.No;
                if (!NoUITest && !IsOpenedFile)
                {
                    if (ImFileOps.IsFileOpenOperation(FileOperation))
                    {
                        res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OPEN_CMD_LATESTVERSION_PDF, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber, wLatestDoc.DocExtension),
                          true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                    }
                    else if (FileOperation != IWEnumAttemptFileOperation.IW_FOP_CHECKOUT)
                    {
                        res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OP_CMD_LATESTVERSION_PDF, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber, wLatestDoc.DocExtension),
                          true, LocalizableResources.C_LATEST_FILE, true, LocalizableResources.C_SELECTED);
                    }
                    else
                    {
                        // Checkout passes false and an empty label where the other prompts offer
                        // the latest version.
                        res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OP_CMD_SELECTEDVERSION_PDF, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions), wLatestDoc.VersionNumber, wLatestDoc.DocExtension), false,
                          string.Empty, true, LocalizableResources.C_SELECTED);
                    }
                }

                if (res == DialogResult.Cancel)
                {
                    wRetDoc = null;
                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
                }
                else if (res == DialogResult.Yes)
                {
                    wRetDoc = wLatestDoc;
                }
                else if (res == DialogResult.No)
                {
                    // No hands the selected version to HandleSelectedFileIsCheckedout, which may
                    // change the operation or return null.
                    wRetDoc = HandleSelectedFileIsCheckedout(_selDoc);
                }
            }

            Log.TraceExit();
            return returnVal;
        }


        /// <summary>
        /// Applies to an edit of a document that cannot be checked out and that is neither checked
        /// out by me to this location nor co-authored. That edit stays an edit only when
        /// NgcUtility.CanOpenInNgc allows it; otherwise it becomes IW_FOP_DOWNLOAD.
        /// </summary>
        private void End_HandleLatestIsOtherType(ref IWDocument wRetDoc)
        {
            if (wRetDoc != null
                && FileOperation == IWEnumAttemptFileOperation.IW_FOP_EDIT
                && !wRetDoc.IsOperationAllowed(IWEnumFileOperation.IW_FILE_CHECKOUT))
            {
                if (!(wRetDoc.IsDocumentCheckedOutByMe && wRetDoc.IsCheckedout2CurrentLocation) && !WCoauthoredDocument.IsCoauthoredDocument(wRetDoc.checkout_path))
                {
                    FileOperation = NgcUtility.CanOpenInNgc(wRetDoc, FileOperation, true) ? FileOperation : IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                }
            }

            // A null result is replaced by _selDoc unless the operation was cancelled.
            if (wRetDoc == null && FileOperation != IWEnumAttemptFileOperation.IW_FOP_CANCEL)
            {
                wRetDoc = _selDoc;
            }
        }

         /// <summary>
         /// Handles a selected document checked out by me to this location, and returns false at
         /// once otherwise. A true result makes PickRightVersion return _selDoc as it is. A cancel
         /// from the fallback below therefore reaches the caller only through FileOperation.
         /// </summary>
         private bool HandleFileOpen4CheckedoutByMeAtThisDevice()
        {
            Log.TraceEnter();
            if (!_selDoc.IsDocumentCheckedOutByMe || !_selDoc.IsCheckedout2CurrentLocation)
            {
                Log.TraceExit();
                return false;
            }

            bool result = false;

            // FileUtil.FileExists returns an int, and this code treats 1 as present and 0 as
            // absent. A result that is neither matches none of the tests.
            int exits = 0;
            string checkoutPath = _selDoc.checkout_path;
            // A New_CheckoutPath whose file exists replaces checkout_path, and exits keeps that
            // test's result.
            if (!string.IsNullOrEmpty(_selDoc.New_CheckoutPath))
            {
                exits = FileUtil.FileExists(_selDoc.New_CheckoutPath);
                if (1 == exits) { checkoutPath = _selDoc.New_CheckoutPath; }
            }

            if (ImFileOps.IsFileOpenOperation(FileOperation))
            {
                // For an open with no local file, a Drive copy with the same ID that is checked
                // out locally is used instead. Its first path becomes FilePath and the method
                // returns true.
                if (string.IsNullOrEmpty(checkoutPath) || 0 == FileUtil.FileExists(checkoutPath))
                {
                    IWDriveDocument wDocInDrive = WGlobals.DriveDocumentFactory.CreateDocumentById(_selDoc.ID);
                    if (wDocInDrive != null && wDocInDrive.DocumentProfile.HasSameID(_selDoc) && wDocInDrive.CheckedOutLocally && wDocInDrive.Paths.Length > 0 && FileUtil.FileExists(wDocInDrive.Paths[0]) == 1)
                    {
                        _selDoc.FilePath = wDocInDrive.Paths[0];
                        Log.TraceExit($"file checked out to Drive: {_selDoc.FilePath}.");
                        return true;
                    }
                }
            }

            // A URL checkout path or an existing file counts as found.
            if (UrlUtil.IsValidURL(checkoutPath, true) || 1 == exits || 1 == FileUtil.FileExists(checkoutPath))
            {
                result = true;
                if (1 == FileUtil.FileExists(checkoutPath) && FileUtil.IsReadOnly(checkoutPath))
                {
                    // A read-only local copy is made writable, because the document is checked out
                    // here.
                    File.SetAttributes(checkoutPath, System.IO.FileAttributes.Normal);
                }

                // The local profile is restored if missing, so later steps find it next to the
                // checked-out file.
                WDocProfileManager.ReplaceLocalProfileIfMissing(_selDoc, _wOptions);
            }
            else if (0 == FileUtil.FileExists(checkoutPath))
            {
                // For a missing file, the error box appears only for IW_FOP_NULL and save
                // operations with UI. Printing still counts as handled.
                result = false;
                if (!NoUITest)
                {
                    if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_NULL || ImFileOps.IsFileSaveOperation(FileOperation))
                    {
                        using (new EnableThemingInScope(true))
                        {
                            iwMessageBox.Show(string.Format(LocalizableResources.E_OPS_NOT_EXISTS, WDocumentManager.GetFormattedFileName(_selDoc, _wOptions)), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }

                if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_PRINT)
                {
                    result = true;
                }
            }

            // When the file was not found, the general checkout handling decides. A non-null
            // result becomes _selDoc and counts as handled.
            if (!result)
            {
                IWDocument wFinal = HandleSelectedFileIsCheckedout(_selDoc);
                if (wFinal != null)
                {
                    result = true;
                    _selDoc = wFinal;
                    OpeningFileIsOtherType(out wFinal);
                    End_HandleLatestIsOtherType(ref wFinal);
                }
            }

            Log.TraceExit($"Return: {result}, checkoutPath = {checkoutPath}.");
            return result;
        }

        /// <summary>
        /// The in-use check runs first. When it passes, the answer is whatever
        /// Utilities.ShouldIgnoreDriveFile returns for this command, document, operation and
        /// integrated application.
        /// </summary>
        private bool ShouldHandleFileOperation()
        {
            bool willHandle = ShouldHandleOps4InUsedFile(_selDoc);
            if (willHandle)
            {
                return Utilities.ShouldIgnoreDriveFile(_callingCmd, _selDoc, FileOperation, IntegratedApplication);
            }

            return willHandle;
        }

        /// <summary>
        /// Only open, download, checkout, check-in and print care whether the file is in use. An
        /// in-use file is accepted only for an open that was not launched read-only. A single
        /// non-checked-out email never counts as read-only. Example: a check-in of a file that is
        /// in use logs a warning and returns false, while an open of it returns true unless it was
        /// launched read-only.
        /// </summary>
        private bool ShouldHandleOps4InUsedFile(IWDocument wDoc)
        {
            if (ImFileOps.IsFileOpenOperation(FileOperation) || ImFileOps.IsFileDownloadOperation(FileOperation)
                || ImFileOps.IsFileCheckOutOperation(FileOperation) || (FileOperation == IWEnumAttemptFileOperation.IW_FOP_CHECKIN) || (FileOperation == IWEnumAttemptFileOperation.IW_FOP_PRINT))
            {
                if (Utilities.IsFileInUse(wDoc.FilePath))
                {
                    bool isLaunchedReadOnly = FileUtil.IsReadOnly(wDoc.FilePath) || IsFileOpenedInReadOnly(IntegratedApplication, wDoc.FilePath);
                    isLaunchedReadOnly = isLaunchedReadOnly && !ExtendIWDocument.IsSingleNonCheckedoutEmail(wDoc);
                    if (ImFileOps.IsFileOpenOperation(FileOperation) && !isLaunchedReadOnly)
                    {
                        return true;
                    }

                    Log.Warn($"File: {wDoc?.ID}, reason: will not handle in used file '{wDoc.FilePath}' for fileOperation '{FileOperation}'.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets AlwaysLatest and NoVersionPrompts before the document is loaded, and values set by
        /// the caller can be overwritten. The first matching rule wins. A native picker with a true
        /// weldaVo.NoVersionPrompts item and an edit or view turns prompts off and always-latest
        /// off. A selected version that is already the latest turns prompts off.
        /// </summary>
        private void GetLatestnPromptInfo()
        {
            Log.TraceEnter();
            if (Utilities.GetToUseNativeFilePicker())
            {
                bool useLatest = false;
                // ContextItems may be null, and a missing item counts as false.
                object useLatestObj = _callingCmd.ContextItems?.ObjectByName("weldaVo.NoVersionPrompts");
                if (useLatestObj != null)
                {
                    // The item may be a bool or any value Convert can turn into one, such as the
                    // string "true".
                    useLatest = (bool)Convert.ChangeType(useLatestObj, typeof(bool));
                }

                if (useLatest)
                {
                    if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_EDIT || FileOperation == IWEnumAttemptFileOperation.IW_FOP_VIEW)
                    {
                        AlwaysLatest = false;
                        NoVersionPrompts = true;
                        Log.TraceExit($"AlwaysLatest = {AlwaysLatest}, NoVersionPrompts = {NoVersionPrompts}");
                        return;
                    }
                }
            }

            // Null-conditional: before InitSelDoc loads a partial document, _selDoc is null and
            // this rule does not apply.
            if (_selDoc?.IsLatest == 1)
            {
                NoVersionPrompts = true;
                Log.TraceExit($"AlwaysLatest = {AlwaysLatest}, NoVersionPrompts = {NoVersionPrompts}");
                return;
            }

            // NGA print or latest view with prompts on turns prompts off and always-latest off.
            // Because this is an else-if, those operations fall to the next rule when
            // NoVersionPrompts is already true, and that rule acts only on open and latest-final
            // open.
            if (!NoVersionPrompts
                && (FileOperation == IWEnumAttemptFileOperation.IW_FOP_NGA_PRINT || FileOperation == IWEnumAttemptFileOperation.IW_FOP_LATESTVIEW))
            {
                // LATEST PRINT or LATEST VIEW  so don't prompt
                AlwaysLatest = false;
                NoVersionPrompts = true;
            }
            else if (!AlwaysLatest)
            {
                // LATEST OPEN || LATEST FINAL so don't prompt
                if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_OPEN || FileOperation == IWEnumAttemptFileOperation.IW_FOP_LATEST_FINAL_OPEN)
                {
                    AlwaysLatest = true;
                    NoVersionPrompts = true;
                }
            }

            Log.TraceExit($"AlwaysLatest = {AlwaysLatest}, NoVersionPrompts = {NoVersionPrompts}.");
        }

        /// <summary>
        /// Returns _selDoc when it is already the latest. With AlwaysLatest set it turns
        /// NoVersionPrompts on, then accepts the latest version only if it can be opened here.
        /// Inside Acrobat that means a PDF; elsewhere it means an operation listed in
        /// IsSupportedOperationType or a type ApplicationName supports. A rejection, a failed
        /// lookup or a logged exception gives null.
        /// </summary>
        private IWDocument GetIfAlwaysLatest()
        {

            if (_selDoc.IsLatest == 1) { return _selDoc; }

            try
            {
                if (AlwaysLatest)
                {
                    NoVersionPrompts = true;
                    IWDocument wLatestDoc = GetLatestVersion();
                    if (wLatestDoc != null)
                    {
                        bool isLatestFileType = false;
                        bool isLatestNGCallowed = WDocumentManager.IsPDF(wLatestDoc);
                        // Inside Acrobat, only a PDF latest version counts as openable.
                        if (IsRunninginAcrobat)
                        {
                            isLatestFileType = isLatestNGCallowed;
                        }
                        else
                        {
                            bool asDownload = FileOperation == IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                            isLatestFileType = IsSupportedOperationType() || FileUtil.IsFileTypeSupported(ApplicationName, wLatestDoc.DocExtension, ref asDownload, true);
                        }

                        Log.Info($"{wLatestDoc?.ID}'s file type isPDF = {isLatestNGCallowed}, type supported = {isLatestFileType}.");
                        if (isLatestFileType) { return wLatestDoc; }
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e, "GetLatestVersion");
            }

            return null;
        }

        /// <summary>
        /// True for the seven latest-version operations listed. For these, GetIfAlwaysLatest
        /// accepts the latest version without checking its extension.
        /// </summary>
        private bool IsSupportedOperationType()
        {
            var fop = FileOperation;
            if (fop == IWEnumAttemptFileOperation.IW_FOP_LATEST_EDIT
                || fop == IWEnumAttemptFileOperation.IW_FOP_LATESTVIEW
                || fop == IWEnumAttemptFileOperation.IW_FOP_LATEST_FINAL_OPEN
                || fop == IWEnumAttemptFileOperation.IW_FOP_LATEST_PRINT
                || fop == IWEnumAttemptFileOperation.IW_FOP_LATEST_DOWNLOAD
                || fop == IWEnumAttemptFileOperation.IW_FOP_LATEST_CHECKOUT
                || fop == IWEnumAttemptFileOperation.IW_FOP_LATEST_CHECKIN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns _selDoc when it is flagged as the latest, with IsLatest equal to 1. Otherwise
        /// UpdateSelDocWithLatestID makes sure the Latest ID is known. Then the document named by
        /// Latest is fetched from the same database and flagged as the latest. Exceptions are
        /// logged through LogException and give null.
        /// </summary>
        private IWDocument GetLatestVersion()
        {
            Log.TraceEnter();
            if (_selDoc.IsLatest == 1)
            {
                Log.TraceExit("Selected file " + _selDoc.ID + " is the latest version.");
                return _selDoc;
            }

            try
            {
                // UpdateSelDocWithLatestID may replace _selDoc with a fresh copy, so the latest
                // test is repeated on that copy.
                if (!UpdateSelDocWithLatestID()) { Log.TraceExit(); return null; }
                if (_selDoc.IsLatest == 1)
                {
                    Log.TraceExit("Selected file " + _selDoc.ID + " is the latest version.");
                    return _selDoc;
                }

                IWDocument wLatestDoc = _selDoc.Server.RestAgency.DocumentAgent.GetDocument(new iwObjects.WObject(_selDoc.Database, _selDoc.Latest));
                // The copy was fetched as the latest version, so its flag is forced to 1. Once it
                // becomes _selDoc, later calls here return it directly.
                if (wLatestDoc != null && wLatestDoc.IsLatest != 1) { wLatestDoc.IsLatest = 1; }

                // Marks the command failed if the last REST call reported an error.
                UpdateCommandStatus();

                Log.TraceExit("Latest version : " + wLatestDoc?.ID + ".");
                return wLatestDoc;
            }
            catch (Exception e)
            {
                LogException(e, "GetLatestVersion");
            }

            Log.TraceExit();
            return null;
        }

        /// <summary>
        /// Returns true when _selDoc.Latest is already known. Otherwise _selDoc is fetched again
        /// and replaced. It returns false when the fetch gives null, after the command status is
        /// updated, or when the fresh copy has IsLatest 0 and no Latest ID.
        /// </summary>
        private bool UpdateSelDocWithLatestID()
        {
            if (!string.IsNullOrEmpty(_selDoc.Latest)) { return true; }

            IWDocument selDocGetDoc = _selDoc.Server.RestAgency.DocumentAgent.GetDocument(_selDoc);
            if (selDocGetDoc == null) { UpdateCommandStatus(); return false; }

            _selDoc = selDocGetDoc;
            if (_selDoc.IsLatest == 0 && string.IsNullOrEmpty(_selDoc.Latest))
            {
                Log.Warn("Unable to get the latest version of the " + _selDoc.ID + ". ");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static. Only documents checked out by me at this device qualify. An empty filePath
        /// defaults to checkout_path; if that file is missing and New_CheckoutPath is set, filePath
        /// takes that path and it is tested instead.
        /// </summary>
        private static bool IsCheckedoutByMeExists(IWDocument wLatestDoc, ref string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) { filePath = wLatestDoc?.checkout_path; }
            if (wLatestDoc != null && wLatestDoc.IsDocumentCheckedOutByMeAtThisDevice)
            {
                if (FileUtil.FileExists(filePath) == 1) { return true; }

                if (!string.IsNullOrEmpty(wLatestDoc.New_CheckoutPath))
                {
                    filePath = wLatestDoc.New_CheckoutPath;
                    if (FileUtil.FileExists(filePath) == 1) { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs in this order because GetLatestnPromptInfo sets AlwaysLatest, which InitSelDoc
        /// reads to fall back to the latest version. CheckFileOpenOperation needs the loaded
        /// _selDoc. Without a connection it returns false with the mode from
        /// ValidateServerConnection and skips every later step; otherwise it returns whether
        /// _selDoc is loaded.
        /// </summary>
        private bool Initialize(out IWEnumConnectionMode connected)
        {
            // Kept on the instance, so the options are read from WServerMgr only once.
            if (_wOptions == null) { _wOptions = WServerMgr.Instance.Options; }

            if (!ValidateServerConnection(out connected))
            {
                Log.Info("return false, reason : no connection.");
                return false;
            }

            GetLatestnPromptInfo();
            CheckOptions();
            bool isInit = InitSelDoc();
            if (isInit)
            {
                CheckFileOpenOperation();
            }
            return isInit;
        }

        /// <summary>
        /// Uses the server's last known reachability: 1 means online, and 0 means offline without
        /// trying again. Any other status tries a reconnect unless login was cancelled, then reads
        /// IsReachable. A reachable server returns true with the mode left at IW_MODE_NULL, which
        /// PickVersion treats as online. No server gives false with IW_MODE_NULL, and PickVersion
        /// then returns _selDoc.
        /// </summary>
        private bool ValidateServerConnection(out IWEnumConnectionMode connectionMode)
        {
            connectionMode = IWEnumConnectionMode.IW_MODE_NULL;

            // _selPartialDoc supplies the server while no full document is loaded.
            IWWeldaVoServer wTargetServer = _selDoc != null ? _selDoc.Server : _selPartialDoc.Server;
            if (wTargetServer == null) { return false; }

            if (wTargetServer.LastReachableStatus == 1)
            {
                connectionMode = IWEnumConnectionMode.IW_MODE_ONLINE;
                return true;
            }
            else if (wTargetServer.LastReachableStatus == 0)
            {
                connectionMode = IWEnumConnectionMode.IW_MODE_OFFLINE;
                return false;
            }

            if (!wTargetServer.LoginCanceled)
            {
                Utilities.HandleSnapConnect(_callingCmd, ref wTargetServer);
            }

            bool isReachable = wTargetServer.IsReachable;
            if (!isReachable)
            {
                connectionMode = IWEnumConnectionMode.IW_MODE_OFFLINE;
            }

            return isReachable;
        }

        /// <summary>
        /// Checks run in order: IWDocument, IWPartialDocument, string ID, then IWObject, whose ID,
        /// database and server name build a partial document. Any other type throws
        /// ArgumentNullException, the same exception used for a null argument.
        /// </summary>
        private void CheckParamObject(object idObj)
        {
            if (idObj is IWDocument)
            {
                _selDoc = idObj as IWDocument;
                return;
            }

            if (idObj is IWPartialDocument)
            {
                _selPartialDoc = idObj as IWPartialDocument;
                return;
            }

            string docID = idObj as string;
            if (docID != null)
            {
                _selPartialDoc = new iwObjects.WPartialDocument(docID);
                return;
            }

            IWObject wObj = idObj as IWObject;
            if (wObj != null)
            {
                _selPartialDoc = new iwObjects.WPartialDocument(wObj.ID, wObj.Database, wObj.ServerName);
                return;
            }

            throw new ArgumentNullException("idObj", "Missing document object");
        }

        private void CheckOptions()
        {
            _autoVersionEnabled = WOptionsManager.GetPreserveOldVersionInfo(_wOptions) == 1;
        }

        /// <summary>
        /// Only a partial document is fetched, from its own server or else the preferred server. A
        /// checked-out document without a checkout path gets its checkout info refreshed. An empty
        /// FilePath is filled with the checkout path, or else with the computed local path.
        /// Exceptions are logged, and the result says whether _selDoc is set.
        /// </summary>
        private bool InitSelDoc()
        {
            try
            {
                if (_selDoc == null && _selPartialDoc != null)
                {
                    IWWeldaVoServer wTargetServer = _selPartialDoc.Server ?? WServerMgr.Instance.PreferredServer;
                    _selDoc = wTargetServer.RestAgency.DocumentAgent.GetDocument(_selPartialDoc);
                    // AlwaysLatest, set by GetLatestnPromptInfo just before, lets a selection that
                    // cannot be fetched fall back to its latest version ID.
                    if (_selDoc == null && AlwaysLatest)
                    {
                        string latestId = wTargetServer.RestAgency.DocumentAgent.GetLatestVersionId(_selPartialDoc);
                        if (!string.IsNullOrEmpty(latestId))
                        {
                            Log.Info("pick the latest version of " + _selPartialDoc.ID + ", id: " + latestId);
                            _selPartialDoc = new iwObjects.WPartialDocument(latestId);
                            _selDoc = wTargetServer.RestAgency.DocumentAgent.GetDocument(_selPartialDoc);
                        }
                    }
                    UpdateCommandStatus();
                }

                if (_selDoc != null)
                {
                    if (_selDoc.IsCheckedOut && string.IsNullOrEmpty(_selDoc.checkout_path))
                    {
                        _selDoc.Server.RestAgency.DocumentAgent.UpdateDocumentCheckoutInfo(_selDoc);
                        UpdateCommandStatus();
                    }

                    if (string.IsNullOrEmpty(_selDoc.FilePath))
                    {
                        if (!string.IsNullOrEmpty(_selDoc.checkout_path))
                        {
                            _selDoc.FilePath = _selDoc.checkout_path;
                        }
                        else
                        {
                            _selDoc.FilePath = WDocumentManager.GetDocumentFullPath(_selDoc, _wOptions, false, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e, "InitSelDoc");
            }

            return _selDoc != null;
        }

        /// <summary>
        /// With a command, it marks the command as failed by exception and casts it to
        /// IWCmdException to report the error. Without a command, it publishes the exception to the
        /// cloud log and shows an error box.
        /// </summary>
        private void LogException(Exception e, string userMsg)
        {
            if (_callingCmd != null)
            {
                _callingCmd.CommandExecuteStatus = IWCommandExecuteStatus.IW_CMDEX_FAILEDBYEXCEPTION;
                ((IWCmdException)_callingCmd).CheckCommonException(e, userMsg, true);
            }
            else
            {
                WProdCloudLog.PublishException(ExceptionType.Cmd, e, userMsg);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(e, userMsg, null, true);
                }
            }
        }

        /// <summary>
        /// Reads the document agent of _selDoc's server. A last return code other than HTTP 200
        /// together with non-empty error text marks the command as failed by exception. A code
        /// without error text leaves the status alone.
        /// </summary>
        private void UpdateCommandStatus()
        {
            if (_selDoc?.Server?.RestAgency.DocumentAgent is IWRestAgentStatus agentStatus)
            {
                if (agentStatus.LastReturnCode != (int)System.Net.HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(agentStatus.LastRequestError))
                    {
                        _callingCmd.CommandExecuteStatus = IWCommandExecuteStatus.IW_CMDEX_FAILEDBYEXCEPTION;
                    }
                }
            }
        }


        /// <summary>
        /// Runs once the document is loaded. An edit or Acrobat open becomes IW_FOP_DOWNLOAD when
        /// FileUtil.FoundMatch finds the document type in OpenAsReadOnlyTypes and the document is
        /// not checked out by me at this device. That return skips the next rule. An Acrobat open
        /// whose type matches OpenAsEditByTypes becomes IW_FOP_EDIT.
        /// </summary>
        private void CheckFileOpenOperation()
        {
            if (FileOperation == IWEnumAttemptFileOperation.IW_FOP_EDIT || FileOperation == IWEnumAttemptFileOperation.IW_FOP_ACROBAT)
            {
                if (ShouldFileOpenAsReadonly(_selDoc.Type) && !_selDoc.IsDocumentCheckedOutByMeAtThisDevice)
                {
                    FileOperation = IWEnumAttemptFileOperation.IW_FOP_DOWNLOAD;
                    return;
                }
            }

            if ((FileOperation == IWEnumAttemptFileOperation.IW_FOP_ACROBAT) && ShouldFileOpenAsEdit(_selDoc.Type))
            {
                FileOperation = IWEnumAttemptFileOperation.IW_FOP_EDIT;
            }
        }

        /// <summary>
        /// An empty type never matches. The list comes from the common OpenAsReadOnlyTypes option,
        /// with the built-in list as the default value.
        /// </summary>
        private bool ShouldFileOpenAsReadonly(string docType)
        {
            if (string.IsNullOrEmpty(docType)) { return false; }

            string docTypes = WOptionsManager.GetOptionValue(_wOptions, "common", "OpenAsReadOnlyTypes", "MIME,NOTES,GW,ZIP");
            return FileUtil.FoundMatch(docTypes, docType);
        }


        /// <summary>
        /// Same lookup as ShouldFileOpenAsReadonly, but against the common OpenAsEditByTypes
        /// option.
        /// </summary>
        private bool ShouldFileOpenAsEdit(string docType)
        {
            if (string.IsNullOrEmpty(docType)) { return false; }

            string docTypes = WOptionsManager.GetOptionValue(_wOptions, "common", "OpenAsEditByTypes", "ACROBAT");
            return FileUtil.FoundMatch(docTypes, docType);
        }

        /// <summary>
        /// Returns false when there is no integrated application, the file is not open in it, or it
        /// reports no document. Otherwise it returns that document's own read-only flag.
        /// </summary>
        private static bool IsFileOpenedInReadOnly(IWIntegratedApplication app, string path)
        {
            IWIntegratedDocument doc;
            if (app != null && app.IsFileOpened(path, out doc))
            {
                if (doc == null) { return false; }
                return doc.IsReadOnly;
            }
            
            return false;
        }
    }
}
