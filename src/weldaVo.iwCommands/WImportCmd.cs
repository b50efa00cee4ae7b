/*
 * Imports a local file into the document server as a new document. Execute first checks that the
 * file exists. InitializeCmd then fills in defaults and stores a local document record in the
 * shared context items, and IsweldaVoServerConnected makes sure a connected server is available.
 * When a reference document and a project-type target folder are both set, the silent path copies
 * the reference profile; otherwise the Save As form path (ProcessNewVirtualDocument) runs. Both
 * paths end in ImportDocument, which uploads the file, can update the footer and check it in
 * again, can lock the document and delete the local file, and fires success or failure events.
 * Context items carry data between this command, the form and the footer command, so InitializeCmd
 * must run before any step reads them.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using Util = weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Exposed to COM with a fixed Guid and ProgId and no generated class interface, so COM clients
    /// reach it through its implemented interfaces; changing the Guid or ProgId breaks existing
    /// registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("8BEA8840-60CB-48C2-AD95-E2370DCA43B4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WImportCmd")]
    [DefaultMember("Name")]
    public class WImportCmd : WBaseCommand, IWImportFile, IWRequestServer
    {
        /// <summary>
        /// Helper used for the Save As selection form, the integrated-executable check and locking
        /// after import.
        /// </summary>
        protected Utilities _oUtil;

        /// <summary>
        /// ContextItems is left null here; InitializeCmd creates an empty set at Execute time if
        /// the caller has not supplied one.
        /// </summary>
        public WImportCmd()
        {
            Name = "weldaVo.iwCommands.WImportCmd";
            MenuText = LocalizableResources.S_WSAVECMD_MENUTEXT;
            Label = LocalizableResources.S_WSAVECMD_LABEL;
            Screentip = LocalizableResources.S_WSAVECMD_SCREENTIP;
            // The resource text holds literal backslash-n pairs, which are turned into real line
            // breaks for the tooltip.
            Supertip = LocalizableResources.S_WSAVECMD_SUPERTIP.Replace(@"\n", "\n");
            SelectionType = IWEnumSelectionType.iwSelectObject;
            ContextItems = null;

            _oUtil = new Utilities();
        }

        /// <summary>
        /// If still null when Execute runs, InitializeCmd takes the preferred server, and
        /// IsweldaVoServerConnected connects by document if that is also null.
        /// </summary>
        public virtual IWWeldaVoServer weldaVoServer { get; set; }

        public string FileFullName { get; set; }

        /// <summary>
        /// Only iwEnumFileLockCheckout has an effect: it requests checkout on upload, locks
        /// afterwards if needed and keeps the checkout on the footer check-in.
        /// </summary>
        public IWEnumFileLockOption LockOption { get; set; }

        /// <summary>
        /// Placed into the context items for the Save As form; defaults to a single
        /// "label@formtype" save entry.
        /// </summary>
        public ArrayList CommandList { get; set; }

        /// <summary>
        /// Upload destination; on the form path it is overwritten with the folder resolved from the
        /// user's selection, and its WSType decides whether the form can be skipped.
        /// </summary>
        public IWFolder TargetFolder { get; set; }

        /// <summary>
        /// Source of profile data on the silent path; when it is null the form is always shown.
        /// </summary>
        public IWDocument ReferenceDocument { get; set; }

        public bool SwitchServer { get; set; }

        /// <summary>
        /// Reset to null by InitializeCmd on every Execute, and replaced by the check-in result
        /// when the footer is updated.
        /// </summary>
        public IWDocument ImportedDocument { get; private set; } // after a successful import, indicates the backend document information, null otherwise .

        private IWDocument VirtualDocument { get; set; }   // local document information, null if the file path is pointed to a physical file

        /// <summary>
        /// Returns 0 on success, 1 when the user cancelled and -1 on any failure, including a
        /// missing or invalid file.
        /// </summary>
        public override long Execute()
        {
            Util.Log.TraceEnter();
            base.Execute();

            // Runs before InitializeCmd, so a missing file fails before any context item or server
            // is touched.
            if (!CanExecuteCommand())
            {
                Log.TraceExit();
                return -1;
            }

            var timer = new Stopwatch();
            timer.Start();
            try
            {
                InitializeCmd();

                // Must follow InitializeCmd, because connecting by document uses the
                // VirtualDocument and ContextItems it prepares.
                if (!IsweldaVoServerConnected())
                {
                    timer.Stop();
                    DisplayMessage(String.Format(LocalizableResources.IDS_CANNOT_SAVE_OFFLINE, weldaVoServer?.Display_name));

                    Util.Log.TraceExit($"Unable to import file '{FileFullName}' due to server is not connected. ");
                    // A cancelled login maps to 1; a disconnected or failed server maps to -1.
                    return (CommandExecuteStatus == IWCommandExecuteStatus.iwCmdStatusCancelled) ? 1 : -1;
                }

                // The silent path needs both values; for example, with a ReferenceDocument but a
                // null TargetFolder, the null WSType differs from PROJECT and the form is forced.
                // A caller's IsUIVisible = true is never turned off here.
                if (ReferenceDocument == null || TargetFolder?.WSType != WSTypes.wsType_PROJECT)
                {  // always show the Save As form
                    IsUIVisible = true;
                }

                long ret = 0;
                if (IsUIVisible)
                {
                    ret = ImportFileWithUI();
                }
                else
                {
                    ret = ImportFileWithoutUI();
                }
                // Reached only on a normal return; after an exception the form-related context
                // items stay in place.
                CleanupContextItems();

                timer.Stop();
                Util.Log.TraceExit($"The local file '{FileFullName}' was completed in {timer.ElapsedMilliseconds} ms.");
                return ret;
            }
            catch (Exception e)
            {
                timer.Stop();

                // Exceptions are only published and mapped to -1; no failure event is fired at
                // this level.
                WProdCloudLog.PublishException(ExceptionType.TypeError, e, "");
                return -1;
            }
        }

        /// <summary>
        /// Maps the outcome to the Execute codes: a cancel in the form gives 1, a failed form gives
        /// -1, and a failed import gives 1 only if the status was set to cancelled.
        /// </summary>
        private long ImportFileWithUI()
        {
            IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwSuccess;
            object selectedObjectIDs = HandleSaveAsWithUI(ref statusType);
            if (statusType == IWEnumCallbackStatusType.iwCancel)
            {
                Util.Log.Debug("Saving file has been Canceled.");
                return 1;
            }

            // HandleSaveAsWithUI returns null on iwFail, which ends up here.
            if (selectedObjectIDs == null)
            {
                Util.Log.Debug("Missing selected object from the save form.");
                return -1;
            }


            if (!ProcessNewVirtualDocument(selectedObjectIDs, ref statusType))
            {
                return (CommandExecuteStatus == IWCommandExecuteStatus.iwCmdStatusCancelled) ? 1 : -1;
            }
            return 0;
        }

        /// <summary>
        /// Puts the command list and file name into the context items before GetSelectedObjects
        /// shows the Save As form. The form receives this command by reference, so it can reach
        /// those items. A cancel fires OnCancel and returns null.
        /// </summary>
        protected virtual object HandleSaveAsWithUI(ref IWEnumCallbackStatusType statusType)
        {
            Util.Log.TraceEnter();

            CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusExecuting;

            AddCommandList2CI();
            AddFileName2CI();

            object selectedObjOut = null;
            IWCommand command = this;
            // The selection is stored under the name "DestinationObject";
            // ProcessNewVirtualDocument later reads it back from WIDManager under the same name.
            object selectedObjectIDs = _oUtil.GetSelectedObjects(ref command, "DestinationObject", false, IWEnumFormType.iwEnumFormTypeSaveAs, IWEnumObjectSelectionType.iwEnumSelectionUnknown, ref selectedObjOut, ref statusType);
            if (statusType == IWEnumCallbackStatusType.iwCancel)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusCancelled;

                Fire_OnCancel();

                Util.Log.TraceExit("status: IWEnumCallbackStatusType.iwCancel");
                return null;
            }

            if (statusType == IWEnumCallbackStatusType.iwFail)
            {
                // A failed form leaves the command in UI mode and returns null without firing a
                // cancel event.
                IsUIVisible = true;

                Util.Log.TraceExit();
                return null;
            }

            Util.Log.TraceExit();
            return selectedObjectIDs;
        }

        /// <summary>
        /// imports the local file as a new document, using the profile and destination chosen in the Save As form
        /// </summary>
        /// <param name="wSelectedObjectIDs"></param>
        /// <param name="statusType"></param>
        /// <returns></returns>
        protected bool ProcessNewVirtualDocument(object wSelectedObjectIDs, ref IWEnumCallbackStatusType statusType)
        {
            Util.Log.TraceEnter();

            if (wSelectedObjectIDs == null)
            {
                Util.Log.TraceExit();
                return false;
            }

            // The form's new-profile JSON is required only in UI mode; a missing profile there
            // fails the command and fires ExecuteFailed.
            var jsonDocumentProfile = ContextItems?.ObjectByName("weldaVo.Save.NewProfile") as string;
            if (IsUIVisible && string.IsNullOrEmpty(jsonDocumentProfile))
            {
                DisplayMessage(LocalizableResources.E_MISSING_NEW_PROFILE_INFO, MessageBoxIcon.Error);

                object obj = null;
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusFailed;
                Fire_ExecuteFailed(new Exception(LocalizableResources.E_MISSING_NEW_PROFILE_INFO), ref obj, ref statusType);
                Util.Log.TraceExit("Unable to save the file to weldaVo, due to missing new profile from the form.");

                return false;
            }

            // Only the first selected destination is used.
            var wDestObj = Com.weldaVo.iwCommandUtilities.WIDManager.GetSelectedObjects(this, "DestinationObject")?.Item(0);
            if (wDestObj == null)
            {
                Util.Log.TraceExit("No destination information");
                return false;
            }

            // resolve the destination folder from the given wDestObj or the new profile
            var DestinationFolder = GetDestinationFolder(jsonDocumentProfile, wDestObj);
            if (DestinationFolder == null)
            {
                Util.Log.TraceExit("No destination information");
                return false;
            }

            // Overwritten so that ImportDocument uploads into the chosen folder.
            TargetFolder = DestinationFolder;
            // Builds the document from the profile JSON for this server. If that fails, it builds
            // an enhanced object from the attribute JSON returned in the out value, or from the
            // raw profile JSON when that value is empty.
            var virtualWDoc = Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetWDocumentFromOutputDataJson(jsonDocumentProfile, weldaVoServer.Display_name, out var setProfileAttritubes);
            if (virtualWDoc == null)
            {
                if (!string.IsNullOrEmpty(setProfileAttritubes))
                {
                    virtualWDoc = Com.weldaVo.iwCommandUtilities.WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(setProfileAttritubes);
                }
                else
                {
                    virtualWDoc = Com.weldaVo.iwCommandUtilities.WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(jsonDocumentProfile);
                }
            }

            // prepare the docprofile with given virtual document
            if (virtualWDoc == null)
            {
                Util.Log.Error("missing document profile, abort");
                Util.Log.TraceExit();
                return false;
            }
            if (VirtualDocument == null)
            {
                Util.Log.Error("null local document object, abort");
                Util.Log.TraceExit();
                return false;
            }
            // Merges the local file record and path into virtualWDoc; it is passed by ref, so the
            // prepared document may be a different instance.
            Utilities.PrepareWDocument(this, VirtualDocument, ref virtualWDoc, FileFullName, string.Empty);

            var retVal = ImportDocument(virtualWDoc);
            Util.Log.TraceExit();

            // ImportDocument returns 0 exactly when ImportedDocument is non-null.
            return (retVal == 0);
        }

        /// <summary>
        /// Silent path: the local file record is merged with the reference document's profile, then
        /// uploaded directly into TargetFolder.
        /// </summary>
        private long ImportFileWithoutUI()
        {
            Util.Log.TraceEnter();

            CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusExecuting;

            IWDocument importFileFrom = VirtualDocument;
            Utilities.PrepareWDocument(this, ReferenceDocument, ref importFileFrom, FileFullName, string.Empty);

            var retValue = ImportDocument(importFileFrom);

            Util.Log.TraceExit();

            return retValue;
        }

        /// <summary>
        /// this API needs to deal with simple cases and non-simple cases
        /// </summary>
        /// <param name="virtualDoc"></param>
        /// <returns></returns>
        protected virtual long ImportDocument(IWDocument virtualDoc)
        {
            Util.Log.TraceEnter();

            // validFilePath is what gets uploaded; virtualDoc.FilePath keeps the original path for
            // locking, path recovery and deletion.
            bool hasTempDocument = false;
            string validFilePath = virtualDoc.FilePath;
            string keepTempcopy = string.Empty;

            try
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusExecuting;
                // For an in-use file an importable copy is taken; it is a temporary file only if
                // its path differs from the original (case-insensitive), and only then is it
                // deleted at the end.
                if (FileUtil.IsInUse(virtualDoc.FilePath))
                {
                    keepTempcopy = FileUtil.GetValidImportableFile(virtualDoc.FilePath, true);
                    hasTempDocument = string.Compare(keepTempcopy, virtualDoc.FilePath, StringComparison.OrdinalIgnoreCase) != 0;
                    validFilePath = keepTempcopy;
                }

                // prepare virtual document
                var pAuditComments = Utilities.GetAuditCommentsFromWDocument(virtualDoc, IWEnumSaveDisposition.iwEnumSaveDisposition_HIDE_USER_COMMENTS);
                var processName = IWorkProcess.GetCurrentProcess().TryGetProcessFileName();
                // The wait cursor appears only inside an integrated host and for files over 1 MiB
                // (1048576 bytes); for example, a 2 MB file in such a host shows it. The finally
                // block always hides it.
                if (_oUtil.IsIntegratedExecutable(processName) && new FileInfo(validFilePath).Length > 1048576L)
                {
                    Utilities.ShowWaitCursor(null);
                }

                // Actual upload access
                ImportedDocument = weldaVoServer.RestAgency.DocumentAgent.CreateNewDocument(TargetFolder, virtualDoc, validFilePath, pAuditComments, LockOption == IWEnumFileLockOption.iwEnumFileLockCheckout);
                // Success requires a returned document with a non-empty ID; anything else takes
                // the error branch.
                if (ImportedDocument != null && !string.IsNullOrEmpty(ImportedDocument.ID))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusSucceeded;

                    ImportedDocument.InheritiMangeLink(virtualDoc);

                    // update cab file footer if the updateeFooter property is set
                    object objVal = ContextItems.ObjectByName("weldaVo.Footer.UpdateBeforeUpload");
                    // Convert.ChangeType accepts a bool or a string such as "True"; a value it
                    // cannot convert throws and is handled by the catch below.
                    if (objVal != null && (bool)Convert.ChangeType(objVal, typeof(bool)))
                    { // apply footer to the file
                        UpdateFooter(validFilePath);
                    }

                    // lock doc if option set and document isnt locked
                    if (!ImportedDocument.IsCheckedOut && LockOption == IWEnumFileLockOption.iwEnumFileLockCheckout)
                    {
                        // The lock failure does not require the adapater to retry the import
                        _oUtil.LockDocument(this, weldaVoServer, ImportedDocument, virtualDoc.FilePath);
                    }

                    // Records the real file path behind virtualDoc, which may point at a temporary
                    // file, on the imported document.
                    ImportedDocument.FilePath = WDocumentManager.GetActualFilePathFromTempFile(virtualDoc);

                    // the virtual disk or redirected disk will cleanup the documents, otherwise, the client will delete the files
                    object sharedDiskObj = ContextItems.ObjectByName("weldaVo.Import.DeleteLocalFiles");
                    // The local file is deleted only when the caller sets this flag; otherwise it
                    // stays on disk.
                    if (sharedDiskObj != null && (bool)Convert.ChangeType(sharedDiskObj, typeof(bool)))
                    {
                        FileUtil.DeleteFile(virtualDoc.FilePath);
                    }

                    // return iwSuccess, client is responsible for setting the badge and such
                    IWEnumCallbackStatusType dontcare = IWEnumCallbackStatusType.iwSuccess;
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusSucceeded;
                    Fire_ExecuteSucceeded(ref dontcare);
                }
                else
                { // report error
                    using (var theming = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(LocalizableResources.E_UPLOAD_DOCUMENT, ((IWRestAgentStatus)weldaVoServer.RestAgency.DocumentAgent).LastRequestException, Name);
                    }

                    // On a 400 response the real path is restored on virtualDoc so the caller sees
                    // the original file.
                    if ((int)((IWRestAgentStatus)weldaVoServer.RestAgency.DocumentAgent).LastReturnCode == (int)HttpStatusCode.BadRequest)
                    {
                        virtualDoc.FilePath = WDocumentManager.GetActualFilePathFromTempFile(virtualDoc);
                    }
                }

            }
            catch (Exception e)
            {
                // If the exception happens after the upload succeeded, ImportedDocument is already
                // set and the method still returns 0.
                WProdCloudLog.PublishException(ExceptionType.TypeError, e, string.Format("ImportDocument: {0}", FileFullName));

                IWEnumCallbackStatusType dontcare = IWEnumCallbackStatusType.iwSuccess;
                object dontcare2 = null;
                Fire_ExecuteFailed(e, ref dontcare2, ref dontcare);

                using (var theming = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(e, this.ToString());
                }
            }
            finally
            {
                // Runs whether or not the cursor was shown.
                Utilities.HideWaitCursor();
            }

            // delete the temporary copy of an in-use file
            if (hasTempDocument)
            {
                 FileUtil.DeleteFile(keepTempcopy);
            }

            Util.Log.TraceExit("return : " + ImportedDocument?.ID);
            return (ImportedDocument != null) ? 0 : -1;
        }

        /// <summary>
        /// get destination folder
        /// </summary>
        /// <param name="jsonDocumentProfile">in case the destination is project and not set to selection</param>
        /// <param name="wDestObj">selected destinaton object</param>
        /// <returns></returns>
        private IWFolder GetDestinationFolder(string jsonDocumentProfile, IWObject wDestObj)
        {
            // if the destination object is a folder & the workspace is not null, can use the object direclty
            IWFolder DestinationFolder = wDestObj as IWFolder;
            // A folder is used directly only when it has a workspace; otherwise the folder is
            // looked up from the profile JSON, then from the server by the selected object.
            if (DestinationFolder == null || DestinationFolder.Workspace == null)
            {
                IWWorkspace workspace;
                // if the destination object is not a folder, try to get the folder from jsonDocumentProfile first
                DestinationFolder = Utilities.GetWFolderFromJson(jsonDocumentProfile, wDestObj.ServerName, out workspace);
                if (DestinationFolder == null || DestinationFolder.Workspace == null)
                {
                    // pass as existing folder, use it
                    string message = string.Empty;
                    // A nonzero result means the lookup failed; the error is shown, and the caller
                    // treats a null folder as having no destination.
                    if (weldaVoServer.RestService.GetDmsFolder(wDestObj, "IWC.008", out DestinationFolder, ref message) != 0)
                    {
                        using (var theming = new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(weldaVoServer.RestService.LastError, "GetFolder", true);
                        }

                    }
                }
            }

            return DestinationFolder;
        }

        /// <summary>
        /// Runs WUpdateFooterCmd on the uploaded document with its own context items. Items added
        /// after Initialize are still seen, because it holds the same object. If the footer changed
        /// the local file, the file's size, write date and path are copied onto ImportedDocument
        /// and it is checked in again.
        /// </summary>
        private void UpdateFooter(string localFilePath)
        {
            // Execute context action to update footer information
            if (ImportedDocument == null)
            { // not a valid server object
                return;
            }

            IWCommand command = new WUpdateFooterCmd();
            IWContextItems cItems = new WContextItems();  // separate context items for the footer command
            command.Options = Options;
            command.IsUIVisible = IsUIVisible;
            command.Initialize(cItems);

            cItems.Add("weldaVo.SelectedWObject", ImportedDocument);
            cItems.Add("weldaVo.Local.FileFullName", localFilePath);

            // Both a 0 result and a Succeeded status are required before the changed file is
            // checked in.
            if (command.Execute() == 0 && command.CommandExecuteStatus == IWCommandExecuteStatus.iwCmdStatusSucceeded)
            {
                FileInfo fi = new FileInfo(localFilePath);
                ImportedDocument.FilePath = localFilePath;
                ImportedDocument.FileModifyDate = fi.LastWriteTimeUtc;
                ImportedDocument.Size = fi.Length;
                // ImportedDocument is replaced by what the check-in returns, unless that result
                // is null.
                var checkedInDocument = weldaVoServer.RestAgency.DocumentAgent.CheckinDocument(ImportedDocument, localFilePath, LockOption == IWEnumFileLockOption.iwEnumFileLockCheckout);
                if (checkedInDocument != null)
                {
                    ImportedDocument = checkedInDocument;
                }
            }
        }

        private bool CanExecuteCommand()  // check missing information
        {
            // An empty name fails without a message; a file that does not exist shows one.
            if (string.IsNullOrEmpty(FileFullName))                // must have value
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusInvalid;
                return false;
            }

            // FileExists returns 1 for an existing file; any other value counts as missing.
            if (FileUtil.FileExists(FileFullName) != 1)            // local file must exist
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusInvalid;
                DisplayMessage(String.Format(LocalizableResources.IDS_NO_SAVE_NOT_EXIST, FileFullName));
                return false;
            }
            return true;
        }

        // initialize the command AND CI for basic processing, especially saveFrom from other command
        private void InitializeCmd()
        {
            if (CommandList == null)
            {
                // The default entry joins the save label and the numeric Save form type with '@'.
                CommandList = new ArrayList { string.Format("{0}@{1}", LocalizableResources.IDS_ACTION_SAVE, (int)IWEnumFormType.iwEnumFormTypeSave) };
            }

            if (weldaVoServer == null)
            {
                weldaVoServer = WServerMgr.InstanceEx.PreferredServer;
            }
            if (ContextItems == null)
            {
                ContextItems = new WContextItems();
            }

            // Cleared so a result from an earlier Execute cannot be mistaken for this run.
            ImportedDocument = null;

            // Must follow the ContextItems creation above, because it writes into them.
            SetLocalDocumentFileInfo();
        }

        /// <summary>
        /// fill document file info with local file properties, which would be overwrited by the calculated value after the selection stage
        /// </summary>
        private void SetLocalDocumentFileInfo()
        {
            // Removed first, so a missing file leaves no stale pre-import profile behind.
            ContextItems.RemoveByName("weldaVo.PreImport.DocProf");

            if (FileUtil.FileExists(FileFullName) != 1)
            {
                return;
            }

            if (VirtualDocument != null)
            { // refuse to override or outdate document
                VirtualDocument = null;
            }

            // For "report.docx" the extension is stored as "docx" and, below, the description as
            // "report".
            var virtualWDoc = new WDocument { FilePath = FileFullName, DocExtension = Path.GetExtension(FileFullName)?.TrimStart(new char[] { '.' }) };
            VirtualDocument = virtualWDoc;

            var fi = new FileInfo(FileFullName);
            VirtualDocument.Size = fi.Length;

            //set CreateDate and ModifiedDate on the local document
            virtualWDoc.SetAttributeByID(WSProfileAttributeID.iwAttrCreationDate, fi.CreationTimeUtc);
            virtualWDoc.SetAttributeByID(WSProfileAttributeID.iwAttrModifyDate, fi.LastWriteTimeUtc);
            virtualWDoc.Description = Path.GetFileNameWithoutExtension(fi.Name);
            ContextItems.Add("weldaVo.PreImport.DocProf", VirtualDocument);
        }

        private bool IsweldaVoServerConnected()
        {
            // Only when no server is set: connect by the local document, then SnapConnect may
            // replace that server; a result of 1 means the user cancelled.
            if (weldaVoServer == null)
            {
                weldaVoServer = WServerMgr.InstanceEx.Connect2DocServer(VirtualDocument, ContextItems);

                IWWeldaVoServer newserver = weldaVoServer;
                if (WServerMgr.InstanceEx.SnapConnect(null, ref newserver, ContextItems) == 1)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusCancelled;
                    return false;
                }

                weldaVoServer = newserver;
            }

            // Gives 0 when connected, 1 when the login was cancelled, and -1 otherwise. For
            // example, a server that is not connected and not cancelled gives -1 and NotConnected,
            // while a null server gives -1 and Failed.
            int iStatus = ((weldaVoServer?.LoginCanceled == true) ? 1 : -1);
            int iConnected = (weldaVoServer?.Connected == true) ? 0 : iStatus;
            if (iConnected != 0)
            {
                if (iConnected == 1)
                { // failed or cancelled
                    Fire_OnCancel();
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusCancelled;
                }
                else if (weldaVoServer != null && !weldaVoServer.Connected)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusNotConnected;
                }
                else
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusFailed;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add Command list
        /// </summary>
        private void AddCommandList2CI()
        {
            // Clears any earlier command choice before the form runs.
            ContextItems.RemoveByName("weldaVo.SelectedCommand");
            ContextItems.Add("weldaVo.CommandList", CommandList);
        }

        /// <summary>
        /// Add file name of local file
        /// </summary>
        private void AddFileName2CI()
        {
            // The description is the file name without its extension, set in
            // SetLocalDocumentFileInfo.
            ContextItems.Add("weldaVo.Save.FileName", VirtualDocument?.Description);
        }

        /// <summary>
        /// cleanup context items
        /// </summary>
        private void CleanupContextItems()
        {
            // CommandList and the new-profile entry are not removed here.
            ContextItems.RemoveByName("weldaVo.Browse.TypesIndex");
            ContextItems.RemoveByName("weldaVo.Save.FileName");
        }

        /// <summary>
        /// Helper function to display message using iwMessegeBox producing a dialog with single ok button.
        /// </summary>
        /// <param name="messageID"> string representation of id IDA, from common resource</param>
        private static void DisplayMessage(string messageID)
        {
            // Defaults to a warning icon; the argument is shown as the message text, and callers
            // pass already formatted strings.
            DisplayMessage(messageID, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Helper function to display message using iwMessegeBox producing a dialog with single ok button.
        /// </summary>
        /// <param name="messageID"> string representation of id IDA, from common resource</param>
        private static void DisplayMessage(string messageID, MessageBoxIcon icon)
        {
            DisplayMessage(messageID, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Helper function to display message using iwMessegeBox producing a dialog with single ok button.
        /// </summary>
        /// <param name="messageID"> string representation of id IDA, from common resource</param>
        /// <param name="button"> MessageBoxButtons enum</param>
        /// <param name="icon"> MessageBoxIcon enum</param>
        private static DialogResult DisplayMessage(string messageID, MessageBoxButtons button, MessageBoxIcon icon)
        {
            // The message box is shown inside a theming scope, and its result is returned to the
            // caller.
            using (var theming = new EnableThemingInScope(true))
            {
                return iwMessageBox.Show(messageID, LocalizableResources._WELDAVO_NORMAL, button, icon);
            }
        }
    }
}
