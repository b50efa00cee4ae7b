/*
 * Imports a local file into a document server as a new document, exposed to COM as a menu command.
 * Execute finds the file from the context items or a file picker, picks a server from the
 * documents in the context, settles the destination folder, uploads through the server's document
 * agent, then optionally updates the footer, locks the document, writes its profile and publishes
 * it as "weldaVo.NewDocument". Failure callbacks that answer Retry send control back to the start
 * of the whole procedure (outer loop) or only to the server-and-upload stage (inner loop). The
 * uploadStarted flag stops the retry paths in the inner catch blocks from restarting once the
 * server has returned a new document.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Drawing;

using weldaVo.IWInterfaces;
using weldaVo.Common.Properties;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.iwCommands.Properties;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients reach this object
    /// through the interfaces it implements, located by the GUID or ProgId below.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C3894D79-7833-4F91-AFBA-6D04FFE3288B")]
    [ProgId("weldaVo.iwCommands.WDocImportCmd")]
    [DefaultMember("Name")]
    [ComVisible(true)]
    public class WDocImportCmd : WBaseCommand, IWRequestServer
    {
        #region Constructors

        /// <summary>
        /// Sets the command's display metadata and icon, creates empty context item lists and fills
        /// them through InitContextItemsHelper; the server manager is the shared
        /// WServerMgr.Instance.
        /// </summary>
        public WDocImportCmd()
        {
            Name = "weldaVo.iwCommands.WDocImportCmd";
            CommandType = IWCommandType.IWCommandTypeMenuNew;
            Description = LocalizableResources.S_WDOCIMPORTCMD_DESCRIPTION;
            MenuText = LocalizableResources.S_WDOCIMPORTCMD_MENUTEXT;
            Label = LocalizableResources.S_WDOCIMPORTCMD_LABEL;
            Screentip = LocalizableResources.S_WDOCIMPORTCMD_SCREENTIP;
            // The resource string stores line breaks as a literal backslash followed by n, which
            // is turned into real newline characters here.
            Supertip = LocalizableResources.S_WDOCIMPORTCMD_SUPERTIP.Replace("\\n", "\n");
            iMageSize = IWEnumImageSize.IMAGE_SHEET_SIZE_32;
            _picture = Resources.import;
            _oUtil = new Utilities();
            _server = null;
            _acceptedContextItems = new ArrayList();
            _returnedContextItems = new ArrayList();
            _serverMgr = WServerMgr.Instance;
            InitContextItemsHelper();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the live list filled in the constructor, not a copy, so changes by callers
        /// affect this command.
        /// </summary>
        public override ArrayList AcceptedContextItems
        {
            get
            {
                return _acceptedContextItems;
            }
        }

        public override ArrayList ReturnedContextItems
        {
            get
            {
                return _returnedContextItems;
            }
        }

        public override object Picture
        {
            get { return _picture; }
            // Any value that is not an Image leaves _picture null because of the as cast.
            set { _picture = value as Image; }
        }

        #endregion

        #region IWRequestServer Methods

        /// <summary>
        /// Execute replaces this value whenever the context or local path yields a document with a
        /// server, so a server set here is kept only when none of those sources applies.
        /// </summary>
        public virtual IWWeldaVoServer weldaVoServer
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }
        #endregion

        #region WBaseCommand Methods

        /// <summary>
        /// Returns 0 on success, 1 when the user aborts folder selection, a nonzero code from
        /// HandleSnapConnect, or -1 for any other failure; uploadStarted is declared outside both
        /// loops so it survives every retry.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);

            bool uploadStarted = false;

            do
            {
                // Runs again on every pass of the outer loop, so a Retry that breaks out of the
                // inner loop re-initialises the command and asks for the file again.
                base.Execute();

                string localfullfileName = string.Empty;
                IWDocument csvdoc = null;

                try
                {
                    // A path that is missing or does not exist on disk leads to the file picker,
                    // except under the "weldaVo.UnitTest" context item, where no dialog is shown.
                    localfullfileName = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                    if (string.IsNullOrEmpty(localfullfileName) || FileUtil.FileExists(localfullfileName) != 1)
                    {
                        // user may choose to cancel the dialog, so do not show message box
                        if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                        {
                            localfullfileName = _oUtil.SelectLocalFile(this, SelectionType);
                        }
                    }

                    // A cancelled picker also ends here with MissingContexts, but the message box
                    // is skipped when the status is Cancelled so the user is not warned about
                    // their own choice.
                    if (string.IsNullOrEmpty(localfullfileName) || CommandExecuteStatus == IWCommandExecuteStatus.IWCommandExecuteCancelled)
                    {
                        if (IsUIVisible && CommandExecuteStatus != IWCommandExecuteStatus.IWCommandExecuteCancelled && ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                        {
                            iwMessageBox.Show(string.Format(LocalizableResources.E_MISSING_CONTEXTITEMS, "weldaVo.Local.FileFullName"));
                        }
                        CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteMissingContexts;
                        Log.Warn(string.Format("Missing context items: {0}", "weldaVo.Local.FileFullName"));
                        Log.TraceExit("return -1 : reason : no file was specified.", LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                        return -1L;
                    }
                    else
                    {
                        // Checking if the file exist
                        if (FileUtil.FileExists(localfullfileName) != 1)
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteMissingContexts;
                            if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                            {
                                iwMessageBox.Show(string.Format(LocalizableResources.E_FILE_NOT_FOUND, localfullfileName),
                                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            Log.TraceExit(string.Format("File {0} is not found.", localfullfileName), LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                            return -1L;
                        }
                    }
                }
                catch (WebException webExc)
                {
                    #region Error handling

                    IWEnumCallbackStatusType errAction = IWEnumCallbackStatusType.IWCallbackStatusFail;
                    // CheckWebException reports the error and sets errAction; only Retry before
                    // any upload restarts the outer loop, every other answer returns -1.
                    Utilities.CheckWebException(webExc, this, ref errAction, LocalizableResources.E_UPLOAD_DOCUMENT, true);

                    if(uploadStarted == false && errAction == IWEnumCallbackStatusType.IWCallbackStatusRetry)
                        continue;

                    Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                    return -1L;
                    #endregion
                }
                catch (Exception uploadEx)
                {
                    IWEnumCallbackStatusType retVal = IWEnumCallbackStatusType.IWCallbackStatusFail;
                    object param = null;
                    CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteFailed;
                    WProdCloudLog.PublishException(ExceptionType.ET_COMMAND, uploadEx, this.ToString());
                    Fire_ExecuteFailed(uploadEx, ref param, ref retVal);

                    // Unlike the web exception path, a Retry here restarts the outer loop without
                    // looking at uploadStarted.
                    if (retVal == IWEnumCallbackStatusType.IWCallbackStatusRetry)
                        continue;

                    if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                    {
                        using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(LocalizableResources.E_UPLOAD_DOCUMENT, uploadEx, Name);
                        }
                    }
                    Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                    return -1L;
                }
                // Loops so that a Remote answer can redo server resolution and folder selection
                // with the UI shown; break leaves for the outer loop, and every other path
                // returns.
                while (true)
                {
                    try
                    {
                        #region Get Server & Credentials
                        // Server sources are tried in order and later ones overwrite earlier ones:
                        // original document, then the document registered at the local path, then
                        // the virtual save document, with PreferredServer only when _server is
                        // still null.
                        IWDocument originalDoc = ContextItems.ObjectByName("weldaVo.OriginalDocument") as IWDocument;
                        
                        if (originalDoc != null)
                            _server = _serverMgr.Connect2DocServer(originalDoc, ContextItems);

                        IWDocument refinedDocument = WDocumentManager.GetWObjectFromPath(localfullfileName);

                        // A document found at the path whose Server is null resets _server to
                        // null, which then falls through to PreferredServer.
                        if (refinedDocument != null)
                            _server = refinedDocument?.Server;


                        csvdoc = ContextItems.ObjectByName("weldaVo.Save.VirtualDocument") as IWDocument;
                        if (csvdoc != null)
                            _server = _serverMgr.GetServer(csvdoc);


                        if (_server == null)
                            _server = _serverMgr.PreferredServer;

                        #region Snap Connect (M-Brief)

                        // A nonzero result from the snap connect step is returned to the caller
                        // unchanged.
                        long hr = Utilities.HandleSnapConnect(this, ref _server);
                        if (hr != 0)
                        {
                            Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                            return hr;
                        }

                        #endregion

                        #endregion

                        #region Update Local Attributes

                        // PrepareWDocument receives csvdoc by reference and may replace it, so
                        // csvdoc is read only after this call.
                        Utilities.PrepareWDocument(this, originalDoc, ref csvdoc, localfullfileName, string.Empty);
                        IWEnumCallbackStatusType action = IWEnumCallbackStatusType.IWCallbackStatusFail;
                        IWFolder destFolder = null;

                        // Without a parent ID the user is asked for a destination folder; Retry
                        // breaks to the outer loop, Abort returns 1 with the cancel event, Remote
                        // shows the UI and repeats the inner loop, and a null folder returns -1.
                        if (string.IsNullOrEmpty(csvdoc.Parent_ID))
                        {
                            IWCommand cmd = this;
                            destFolder = _oUtil.GetDestinationFolder(cmd, ref action);

                            if (action == IWEnumCallbackStatusType.IWCallbackStatusRetry)
                                break;
                            if (action == IWEnumCallbackStatusType.IWCallbackStatusAbort)
                            {
                                CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteCancelled;
                                Fire_OnCancel();
                                Log.TraceExit("return : 1, reason : cancelled.", LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                                return 1L;
                            }
                            if (action == IWEnumCallbackStatusType.IWCallbackStatusRemote)
                            {
                                IsUIVisible = true;
                                continue;
                            }
                            if (destFolder == null)
                            {
                                CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteMissingContexts;
                                Log.TraceExit("return : -1, reason : missing destination folder.", LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                                return -1L;
                            }
                        }
                        else if (csvdoc != null)
                        {
                            // When the virtual document already names its parent, a folder object
                            // is built from its database and parent ID instead of asking the user.
                            destFolder = new WFolder();
                            destFolder.Database = csvdoc.Database;
                            destFolder.ID = csvdoc.Parent_ID;
                        }

                        if (destFolder != null)
                        {
                            // Writes the chosen folder back onto the virtual document so the
                            // upload carries the same database and parent.
                            csvdoc.Database = destFolder.Database;
                            csvdoc.Parent_ID = destFolder.ID;
                        }

                        CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteInProgress;

                        #endregion

                        #region Upload document

                        IWDocument newDoc = null;
                        object SaveAsOption = ContextItems.ObjectByName("weldaVo.Save.SaveAsOption");
                        // The save option is converted to the enum's underlying type before
                        // Enum.ToObject, so a boxed value of another numeric type or a numeric
                        // string still maps to a lock option; when absent the document is not
                        // locked.
                        IWEnumFileLockOption lockDoc = (SaveAsOption != null) ? (IWEnumFileLockOption)Enum.ToObject(typeof(IWEnumFileLockOption), Convert.ChangeType(SaveAsOption, Enum.GetUnderlyingType(typeof(IWEnumFileLockOption)))) : IWEnumFileLockOption.IWFileNotLocked;

                        string auditComments = Utilities.GetAuditCommentsFromWDocument(csvdoc, IWEnumSaveDisposition.IWSaveDisposition);
                        string apppcrocessName = IWorkProcess.GetCurrentProcess.Invoke().TryGetProcessFileName();
                        // The wait cursor is shown only inside an integrated executable and for
                        // files larger than 1048576 bytes (1 MiB); the finally block hides it on
                        // every exit from the inner try.
                        if (_oUtil.IsIntegratedExecutable(apppcrocessName) && new System.IO.FileInfo(localfullfileName).Length > 1048576L)
                            Utilities.ShowWaitCursor(null, false);

                        // The last argument asks the server to lock the new document only for the
                        // IWFileLockIt option.
                        newDoc = _server.RestAgency.DocumentAgent.CreateNewDocument(destFolder, csvdoc, localfullfileName, auditComments, lockDoc == IWEnumFileLockOption.IWFileLockIt);
                        if (newDoc != null)
                        {
                            if (newDoc != null && string.IsNullOrEmpty(newDoc.ID) == false)
                            {
                                // From here on the retry paths in the inner catch blocks return -1
                                // instead of restarting, so the new document is not created again.
                                uploadStarted = true;
                                newDoc.InheritiMangeLink(csvdoc);

                                //update file properties and footer
                                object oUpdateBeforeUpload = ContextItems.ObjectByName("weldaVo.Footer.UpdateBeforeUpload");

                                // The footer step runs only when
                                // "weldaVo.Footer.UpdateBeforeUpload" converts to true;
                                // UpdateFooter may replace newDoc with the checked-in document.
                                if (oUpdateBeforeUpload != null && Convert.ToBoolean(Convert.ChangeType(oUpdateBeforeUpload, typeof(Boolean))))
                                {
                                    UpdateFooter(ref newDoc, localfullfileName, lockDoc);
                                }
                            }

                            // Checked again because UpdateFooter may have replaced newDoc; if the
                            // returned document has no ID, neither block runs and the method
                            // returns 0 with the status still InProgress.
                            if (newDoc != null && string.IsNullOrEmpty(newDoc.ID) == false)
                            {
                                //If doc is not checked out, check it out: WM passed in the lock option.
                                if (newDoc.IsCheckedOut == false && lockDoc == IWEnumFileLockOption.IWFileLockIt)
                                {
                                    // Locks afterwards only when the server did not already leave
                                    // the document checked out, using the path recorded on the
                                    // virtual document.
                                    _oUtil.LockDocument(this, _server, newDoc, csvdoc.FilePath);
                                }
                                CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteCompleted;

                                #region Update document profile

                                // The profile is written against the real file path resolved from
                                // the temporary file of the virtual document, then restored from
                                // that path.
                                newDoc.FilePath = WDocumentManager.GetActualFilePathFromTempFile(csvdoc);
                                WDocProfileManager.WriteDocumentProfile(newDoc, null);
                                WDocProfileManager.RestoreDocumentProfile(newDoc.FilePath);

                                #endregion
                                uploadStarted = true;
                                action = IWEnumCallbackStatusType.IWCallbackStatusFail;
                                // Publishes the result for the caller and removes the virtual
                                // document so it is not reused by a later save.
                                ContextItems.Add("weldaVo.NewDocument", newDoc);
                                ContextItems.RemoveByName("weldaVo.Save.VirtualDocument");
                                
                                object oDeleteLocalFiles = ContextItems.ObjectByName("weldaVo.Import.DeleteLocalFiles");
                                // The local file is deleted only when
                                // "weldaVo.Import.DeleteLocalFiles" converts to true.
                                if (oDeleteLocalFiles != null && Convert.ToBoolean(Convert.ChangeType(oDeleteLocalFiles, typeof(Boolean))))
                                {
                                    FileUtil.DeleteFile(localfullfileName);
                                }
                                CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteCompleted;
                                Fire_ExecuteSucceeded(ref action);
                                Fire_OnRefresh();
                            }
                        }
                        else
                        {
                            if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                            {
                                using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                                {
                                    // The agent's last HTTP code chooses the message: 403
                                    // (Forbidden) names the read-only destination folder, any
                                    // other code shows the agent's last request exception.
                                    IWRestAgentStatus ras = _server.RestAgency.DocumentAgent as IWRestAgentStatus;
                                    if (ras != null)
                                    {
                                        // for Error 403 permission denied scenario, report the read-only destination folder.
                                        if (ras.LastReturnCode == (int)HttpStatusCode.Forbidden)
                                        {
                                            iwMessageBox.Show(string.Format(LocalizableResources.SaveToReadOnlyFolder, destFolder.DisplayPath), LocalizableResources.weldaVoLabel, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                        else
                                        {
                                            iwErrorBox.Show(LocalizableResources.E_UPLOAD_DOCUMENT, ras.LastRequestException, Name);
                                        }
                                    }
                                    else
                                    {
                                        iwErrorBox.Show(LocalizableResources.E_UPLOAD_DOCUMENT, Name);
                                    }
                                    // The Failed status is set only inside the non-unit-test
                                    // branch, so under "weldaVo.UnitTest" the status stays
                                    // InProgress.
                                    CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteFailed;
                                }
                            }

                            //missing property keeping lead to 400 bad request
                            //clean-up memory if 400 bad request
                            if (((_server.RestAgency.DocumentAgent as IWRestAgentStatus).LastReturnCode) == (int)HttpStatusCode.BadRequest)
                            {
                                csvdoc.FilePath = WDocumentManager.GetActualFilePathFromTempFile(csvdoc);
                                WDocumentManager.ClearnMetaDataInCache(csvdoc);
                            }
                            Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                            return -1L;
                        }
                        #endregion
                        Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                        return 0L;
                    }
                    catch (WebException webExc)
                    {
                        #region Error handling

                        IWEnumCallbackStatusType errAction = IWEnumCallbackStatusType.IWCallbackStatusFail;
                        Utilities.CheckWebException(webExc, this, ref errAction, LocalizableResources.E_UPLOAD_DOCUMENT, true);

                        // A Retry before any document was created breaks to the outer loop and
                        // restarts from file resolution; otherwise the method returns -1.
                        if (uploadStarted == false && errAction == IWEnumCallbackStatusType.IWCallbackStatusRetry)
                            break;

                        Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                        return -1L;
                        #endregion
                    }
                    catch (Exception uploadEx)
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.IWCommandExecuteFailed;
                        WProdCloudLog.PublishException(ExceptionType.ET_COMMAND, uploadEx, this.ToString());
                        IWEnumCallbackStatusType retVal = IWEnumCallbackStatusType.IWCallbackStatusFail;
                        object param = null;
                        Fire_ExecuteFailed(uploadEx, ref param, ref retVal);
                        // Retry before upload restarts the outer loop, Remote repeats the inner
                        // loop with the UI visible, and any other answer shows an error and
                        // returns -1.
                        if (uploadStarted == false && retVal == IWEnumCallbackStatusType.IWCallbackStatusRetry)
                            break;

                        if (retVal == IWEnumCallbackStatusType.IWCallbackStatusRemote)
                        {
                            IsUIVisible = true;
                            continue;
                        }

                        if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                        {
                            using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                            {
                                iwErrorBox.Show(LocalizableResources.E_UPLOAD_DOCUMENT, uploadEx, this.ToString());
                            }
                        }
                        Log.TraceExit(LogTraceFlags.LOG_TRACEFLAGS_IWORKMANAGER);
                        return -1L;
                    }
                    finally
                    {
                        // Runs on return, break and continue alike, so a cursor shown before the
                        // upload is always hidden.
                        Utilities.HideWaitCursor();
                    }
                }

            } while (true);
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Runs the footer command on the uploaded document and its local file. Only when that
        /// command returns 0 with status Completed does it refresh the document's file path, modify
        /// date and size from disk, check the file in again, and replace wDoc with the document the
        /// server returns, if it returns one.
        /// </summary>
        private void UpdateFooter(ref IWDocument wDoc, string localFilePath, IWEnumFileLockOption lockOption)
        {
            if (wDoc == null)
                return;
            // A fresh context item collection keeps the footer command from seeing this command's
            // items; only the selected document and the local path are passed.
            IWCommand wUpdateFooterCmd = new WUpdateFooterCmd();
            IWContextItems newContextItems = new WContextItems();

            // Options and UI visibility are copied so the footer command behaves as this command
            // does, and the items are added to the collection after Initialize has received it.
            wUpdateFooterCmd.Options = Options;

            wUpdateFooterCmd.IsUIVisible = this.IsUIVisible;
            wUpdateFooterCmd.Initialize(newContextItems);

            newContextItems.Add("weldaVo.SelectedWObject", wDoc);
            newContextItems.Add("weldaVo.Local.FileFullName", localFilePath);
            if (wUpdateFooterCmd.Execute() == 0 && wUpdateFooterCmd.CommandExecuteStatus == IWCommandExecuteStatus.IWCommandExecuteCompleted)
            {
                FileInfo fileinfo = new System.IO.FileInfo(localFilePath);
                wDoc.FilePath = localFilePath;
                wDoc.FileModifyDate = fileinfo.LastWriteTimeUtc;
                wDoc.Size = fileinfo.Length;
                // The null-coalescing keeps the current document when check-in returns null, so
                // the caller's reference never becomes null here.
                wDoc = _server.RestAgency.DocumentAgent.CheckinDocument(wDoc, localFilePath, lockOption == IWEnumFileLockOption.IWFileLockIt) ?? wDoc;
            }
        }
        #endregion

        #region Context Items

        /// <summary>
        /// Declares the context item names this command takes and returns; Execute also reads names
        /// not listed here, such as "weldaVo.Save.SaveAsOption" and "weldaVo.UnitTest", and of the
        /// returned names it adds only "weldaVo.NewDocument".
        /// </summary>
        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add("weldaVo.Local.FileFullName");
            _acceptedContextItems.Add("weldaVo.OriginalDocument");
            _acceptedContextItems.Add("weldaVo.Save.VirtualDocument");
            _acceptedContextItems.Add("weldaVo.Browse.Caption");
            _acceptedContextItems.Add("DestinationObject");

            _acceptedContextItems.Add("weldaVo.Import.DocDescription");
            _acceptedContextItems.Add("weldaVo.Import.DocExtion");
            _acceptedContextItems.Add("weldaVo.Import.DocAuthor");
            _acceptedContextItems.Add("weldaVo.Import.DocClass");
            _acceptedContextItems.Add("weldaVo.Import.DocType");
            _acceptedContextItems.Add("weldaVo.Import.DocSubclass");

            _returnedContextItems.Add("weldaVo.NewDocument");
            _returnedContextItems.Add("weldaVo.SelectedWObjects");
            _returnedContextItems.Add("weldaVo.SelectedWObject");
            _returnedContextItems.Add("DestinationObject");
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Shared server manager used to connect to or look up the server for a document and to
        /// supply the preferred server.
        /// </summary>
        protected IWServerMgr _serverMgr;
        private Utilities _oUtil;
        private ArrayList _acceptedContextItems;
        private ArrayList _returnedContextItems;
        private Image _picture = null;
        /// <summary>
        /// Target server for the upload; Execute resolves it afresh on each pass of the inner loop,
        /// and UpdateFooter checks documents in through it.
        /// </summary>
        private IWWeldaVoServer _server = null;

        #endregion

    }
}
