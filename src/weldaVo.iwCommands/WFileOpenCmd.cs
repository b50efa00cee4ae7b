/*
 * Opens documents picked through the inherited browse step. For each selected document it finds or
 * produces a local file path, which may be a checked-out copy, a drive file, an NGC address or a
 * freshly downloaded copy, and writes the results back into ContextItems. Execute runs the base
 * browse, interprets its return code in CheckCommandReturnValue, then passes the selection to
 * ProcessSelectedFiles, which calls GetDownloadedFilePath once per document. That method chooses
 * between reusing and downloading through Need2DownloadFile, DetectConflict4LocalFile,
 * ShouldDownloadExistingFile and HandleFileDownloadAndCheckout, which also mark local files
 * read-only or normal by FileOperation and checkout rights. ContextItems, FileOperation and
 * CommandExecuteStatus are the shared state; ContextItems must be set before Execute runs.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Common.Properties;

using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Microsoft.Win32;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
	/// <summary>
	/// WFileOpenCmd
	/// </summary>
	[ComVisible(true)]
    [Guid("E9716FC6-4043-4C3B-A18C-E1BDF3FE50C2")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("weldaVo.iwCommands.WFileOpenCmd")]
    [System.Reflection.DefaultMember("Name")]
    public class WFileOpenCmd : WFileBrowseCmd
    {
        /// <summary>
        /// Shared helper for locking, downloading, checking out and timestamping files; the
        /// per-document steps below all go through this one instance.
        /// </summary>
        protected Utilities _oUtil;
        protected FileUtil _fileUtil;
        protected IWDocument _openedWDoc;

        /// <summary>
		/// C'tor
		/// </summary>
		public WFileOpenCmd() : base()
        {
            //Set Command Properties
            Name = "weldaVo.iwCommands.WFileOpenCmd";   
			CommandType = IWCommandType.Command;

            //Display Information
            Description = LocalizableResources.S_WOPENCMD_DESCRIPTION;
			MenuText = LocalizableResources.S_WOPENCMD_MENUTEXT;
			Label = LocalizableResources.S_WOPENCMD_LABEL;
			Screentip = LocalizableResources.S_WOPENCMD_SCREENTIP;
			Supertip = LocalizableResources.S_WOPENCMD_SUPERTIP;
			iMageSize = IWEnumImageSize.Small;
			Picture = null;

            // Both helpers are created once per command instance and reused across every Execute
            // call.
            _oUtil = new Utilities();
	        _fileUtil = new FileUtil();

			// The two lists must exist before InitContextItemsHelper runs, because that method
			// only appends names to them.
			AcceptedContextItems = new ArrayList();
			ReturnedContextItems = new ArrayList();
            _openedWDoc = null;

			// Declares which context item names this command reads and which it may write back.
			InitContextItemsHelper();
		}

        /// <summary>
        /// Returns 0 on success, 1 when the user or a step cancelled, and -1 on errors, unreachable
        /// server (via CheckCommandReturnValue) or a WebException. CommandExecuteStatus is set
        /// alongside the return value, and the success, cancel or failure event is fired from here
        /// or from the helpers it calls.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter(0);
            // Every later step reads and writes ContextItems, so running without it is rejected
            // before any state is touched.
            if (ContextItems == null)
            {
                throw new MissingMemberException("ContextItems");
            }

            try {
                // Resets per-run state before the browse so that a default FileOperation has
                // already become mimOpen when the base command runs.
                InitializeMembers();
                long retVal = base.Execute();
                IWEnumCallbackStatusType cbStatus = IWEnumCallbackStatusType.CLBK_STT_NEXT;
                // May rewrite retVal: for example, a non-zero base result with drive files already
                // in ContextItems is turned into 0 with no selection, and an empty selection
                // becomes 1.
                WObjects wSelectedObjects = CheckCommandReturnValue(ref retVal);
                // With retVal 1 the status becomes cancelled; any other non-zero value becomes an
                // error unless the status already reports no connection, which is kept.
                if (retVal != 0)
                {
                    if (retVal == 1)
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCESUserCanceledCommand;
                    }
                    else if (CommandExecuteStatus != IWCommandExecuteStatus.iwCESNoConnection)
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCESError;
                    }

                    Log.TraceExit(0);
                    return retVal;
                }

                // For mimOling the selection is neither stored nor processed; only the success
                // check below runs.
                if (FileOperation != IWEnumAttemptFileOperation.mimOling)
                {
                    ContextItems.Add(WCommandConstString.SelectedWObjects, wSelectedObjects);
                    // Called a second time because the base browse may have changed
                    // CommandExecuteStatus; processing starts again from iwCESPending.
                    InitializeMembers();
                    ProcessSelectedFiles(wSelectedObjects);
                }

                // GetDownloadedFilePath sets this status when it cannot reach the server or finds
                // the Excel file already open, which also stops the loop in ProcessSelectedFiles.
                if (CommandExecuteStatus == IWCommandExecuteStatus.iwCESUserCanceledCommand)
                {
                    Fire_OnCancel();
                    Log.TraceExit(0);
                    return 1;
                }

                // Because && binds tighter than ||, success needs either downloaded file names, or
                // a still-pending or default status together with a file-link operation, or a
                // SelectedWObjects entry. When none hold, no success event fires and the status
                // keeps whatever a helper set, such as iwCESFailed after a conflict.
                if (ContextItems.ObjectByName(WCommandConstString.Open_DownloadedFileFullNames) != null ||
                    ((CommandExecuteStatus == IWCommandExecuteStatus.iwCESPending || CommandExecuteStatus == default(IWCommandExecuteStatus)) &&
                    Utilities.IsFileLinkOperation(FileOperation) || 
                    ContextItems.ObjectByName(WCommandConstString.SelectedWObjects) != null))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCESSucceeded;
                    Fire_ExecuteSucceeded(ref cbStatus);
                }
            }
            catch (WebException webException)
            {
                // WebExceptions are handed to Utilities.CheckWebException with this command; this
                // path does not fire ExecuteFailed or show the error box itself.
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.CLBK_STT_NEXT;
                Utilities.CheckWebException(webException, this, ref status);
                Log.TraceExit(0);
                return -1;
            }
            catch (Exception ex)
            {
                // Any other exception is published, marks the command as an error, fires
                // ExecuteFailed and shows an error box unless the UnitTest item is present.
                WProdCloudLog.PublishException(ExceptionType.CallErrorException, ex, ToString());

                CommandExecuteStatus = IWCommandExecuteStatus.iwCESError;
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.CLBK_STT_NEXT;
                Object extraError = null;
                Fire_ExecuteFailed(ex, ref extraError, ref status);
                // The UnitTest context item suppresses every dialog in this command; here it keeps
                // the error box from appearing.
                if (ContextItems.ObjectByName(WCommandConstString.UnitTest) == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, ToString(), null, true);
                    }
                }
                Log.TraceExit(0);
                return -1;
            }

            Log.TraceExit(0);
            return 0;
        }

        /// <summary>
        /// Protected so that derived commands can rebuild the same lists; it only appends, so
        /// calling it twice produces duplicate names.
        /// </summary>
        protected void InitContextItemsHelper()
        {
            AcceptedContextItems.Add(WCommandConstString.OPEN_SELECTED_DOCUMENTS);
            AcceptedContextItems.Add(WConstString.SelectedCommand);
            AcceptedContextItems.Add(WConstString.CommandList);
            AcceptedContextItems.Add(WConstString.CommandButton);
            AcceptedContextItems.Add(WCommandConstString.Browse_Caption);
            AcceptedContextItems.Add(WCommandConstString.OPEN_ALLOW_DOWNLOAD);
            AcceptedContextItems.Add("weldaVo.Open.OlderVersion.ReadOnly");
            AcceptedContextItems.Add(WCommandConstString.AlwaysLatestVersion);
            AcceptedContextItems.Add(WCommandConstString.Browse_FilterTypes);
            AcceptedContextItems.Add(WCommandConstString.SelectedWObjects);
            AcceptedContextItems.Add(WCommandConstString.SelectedWObject);

            // Output names: downloaded paths, the processed selection, drive files, the last
            // integrated file and documents that must be closed and reopened.
            ReturnedContextItems.Add(WCommandConstString.Open_DownloadedFileFullNames);
            ReturnedContextItems.Add(WCommandConstString.SelectedWObjects);
            ReturnedContextItems.Add(WCommandConstString.SelectedWObject);
            ReturnedContextItems.Add(WConstString.SelectedCommand);
            ReturnedContextItems.Add(WCommandConstString.Open_DriveFiles);
            ReturnedContextItems.Add("weldaVo.LastOpenedIntegratedFile");
            ReturnedContextItems.Add(WCommandConstString.Open_Files2CloseAndReopen);
        }

        /// <summary>
        /// Clears state left by a previous run; only mimDefaultOperation is replaced, so an
        /// operation chosen by the caller is kept.
        /// </summary>
        private void InitializeMembers()
        {
            _openedWDoc = null;
            CommandExecuteStatus = IWCommandExecuteStatus.iwCESPending;

            if (FileOperation == IWEnumAttemptFileOperation.mimDefaultOperation)
            {
                FileOperation = IWEnumAttemptFileOperation.mimOpen;
            }	
        }

        /// <summary>
        /// Maps the base browse result into a selection plus a corrected return code for Execute: 1
        /// for cancel or empty selection, -1 for other failures or no connection, 0 with no
        /// selection when drive files are already available, and 0 with the selection otherwise.
        /// </summary>
        private WObjects CheckCommandReturnValue(ref long ret)
        {
            Log.TraceEnter(0);
            WObjects wSelectedObjects = null;

            // A cancelled status is honoured even when the base returned 0; OnCancel fires here,
            // so Execute does not fire it again on this path.
            if (ret == 1 || CommandExecuteStatus == IWCommandExecuteStatus.iwCESUserCanceledCommand)
            {
                Fire_OnCancel();
                Log.TraceExit("return 1 : reason : canceled.", 0);
                return null;
            }
            //already contain the downloaded file
            List<string> wDriveFiles = ContextItems.ObjectByName(WCommandConstString.Open_DriveFiles) as List<string>;
            // A List<string> stored under Open_DriveFiles is replaced by an array of the same
            // paths, so later readers of that name see a string array.
            if (wDriveFiles != null)
            {
                ContextItems.Add(WCommandConstString.Open_DriveFiles, wDriveFiles.ToArray());
            }

            // A failed browse is still treated as success when a drive file or last opened
            // integrated file is already recorded, for example base result -1 with Open_DriveFiles
            // set gives ret 0.
            if ((ret != 0) && ((ContextItems.ObjectByName(WCommandConstString.Open_DriveFiles) != null) ||
                (ContextItems.ObjectByName("weldaVo.LastOpenedIntegratedFile") != null)))
            {
                Log.TraceExit("Found existing an existing drive file.", 0);
                ret = 0;
                return null;
            }

            // Note that a no-connection status forces -1 even when the base returned 0.
            if ((ret != 0) || (CommandExecuteStatus == IWCommandExecuteStatus.iwCESNoConnection))
            {
                ret = -1;
                Log.TraceExit("return 0 : reason : no connection.", 0);
                return null;
            }

            // A missing entry and an empty collection are treated the same: cancel with code 1,
            // and the empty collection (or null) is returned.
            wSelectedObjects = ContextItems.ObjectByName(WCommandConstString.SelectedWObjects) as WObjects;
            if ((wSelectedObjects == null) || (wSelectedObjects.Count == 0))
            {
                ret = 1;
                Log.TraceExit("status: 1, no object was selected.", 0);
                Fire_OnCancel();
                return wSelectedObjects;
            }

            Log.TraceExit(0);
            return wSelectedObjects;
        }

        /// <summary>
        /// Resolves a path for each selected document and replaces the SelectedWObjects and
        /// Open_DownloadedFileFullNames entries with the results. An empty or null selection leaves
        /// ContextItems unchanged.
        /// </summary>
        private void ProcessSelectedFiles(IWObjects wSelectedObjects)
        {
            if ((wSelectedObjects == null) || (wSelectedObjects.Count == 0))
            {
                return;
            }

            // Drops names from an earlier run so that only paths found in this call are published.
            ContextItems.RemoveByName(WCommandConstString.Open_DownloadedFileFullNames);
            ArrayList wDownloadedFiles = new ArrayList();//with full path
            IWObjects wReturnValues = new WObjects();
            bool downloadAllowed = true;

            //if option is not defined, the flag is set to Allow Download by default
            object allowDownloadObj = ContextItems.ObjectByName(WCommandConstString.OPEN_ALLOW_DOWNLOAD);
            // An absent option means downloads are allowed; Convert.ChangeType accepts values such
            // as the strings "True"/"False" or integers, where 0 gives false.
            if (allowDownloadObj != null)
            {
                downloadAllowed = (bool)Convert.ChangeType(allowDownloadObj, typeof(bool));
            }

            // When downloads are disallowed or the operation is a file link, the loop is skipped
            // and the existing SelectedWObjects entry stays as it was.
            if (downloadAllowed && !Utilities.IsFileLinkOperation(FileOperation))
            {
                // Removed before the loop so that only documents that resolved to a path are
                // published again; if none do, the entry stays absent.
                ContextItems.RemoveByName(WCommandConstString.SelectedWObjects);

                foreach (IWObject wObj in wSelectedObjects)
                {
                    IWDocument wSelectedDoc = wObj as IWDocument;

                    #region ngc
                    // Documents that NGC can open get an NGC address instead of a local download;
                    // otherwise GetDownloadedFilePath finds or downloads a local copy, returning
                    // an empty string on failure.
                    string downloadedFilePath = CanOpenInNgc(wSelectedDoc) ? ConstructNgcFileUrl(wSelectedDoc) : GetDownloadedFilePath(wObj, downloadAllowed);
                    Log.Debug("file downloaded to: " + downloadedFilePath);

                    // A cancel set while resolving this document ends the whole loop, but results
                    // gathered for earlier documents are still published below.
                    if (CommandExecuteStatus == IWCommandExecuteStatus.iwCESUserCanceledCommand)
                    {
                        break;
                    }
                    #endregion ngc

                    // An empty path normally drops the document; only a single non-checked-out
                    // email still contributes its own file, or a temporary copy when the file is
                    // in use, and it is not added to the returned selection.
                    if (String.IsNullOrEmpty(downloadedFilePath))
                    {
                        IWDocument eml = wObj as IWDocument;
                        if (ExtendIWDocument.IsSingleNonCheckedoutEmail(eml))
                        {
                            string fullPath = GetUnlockCopy(eml.FilePath);
                            wDownloadedFiles.Add(fullPath);
                        }
                    }
                    else
                    {
                        // Only paths that exist on disk go into the downloaded-names list, while
                        // any non-empty path is still written to FilePath and returned in the
                        // selection.
                        if (!String.IsNullOrEmpty(downloadedFilePath) && FileUtil.FileExists(downloadedFilePath) > 0)
                        {
                            wDownloadedFiles.Add(downloadedFilePath);
                        }

                        // FilePath is set before the footer update so that the footer command
                        // works on the resolved file.
                        wSelectedDoc.FilePath = downloadedFilePath;

                        // Update the footer for an email after downloading the file
                        if (FileOperation == IWEnumAttemptFileOperation.mimOpenEmbedWith)
                        {
                            UpdateFooter(ref wSelectedDoc, downloadedFilePath);
                        }

                        // UpdateFooter may have replaced wSelectedDoc with the checked-in
                        // document, and that replacement is what gets returned.
                        wReturnValues.AddItem(wSelectedDoc);
                        OnSelectedDocumentProcssed(wObj);

                        //only open one file
                        if (SelectionType == IWEnumSelectionType.iwSelectionRadioButton)
                        {
                            // With a radio-button selection only the first document that resolved
                            // to a path is opened; documents with empty paths do not end the loop.
                            break;
                        }
                    }
                }
            }

            // Lists are published only when non-empty, so Execute's success check sees the entry
            // only if something was resolved.
            if (wDownloadedFiles.Count > 0)
            {
                ContextItems.Add(WCommandConstString.Open_DownloadedFileFullNames, wDownloadedFiles);
            }

            if (wReturnValues.Count > 0)
            {
                ContextItems.Add(WCommandConstString.SelectedWObjects, wReturnValues);
            }
        }

        /// <summary>
        /// Starts from NgcUtility's verdict; when non-empty custom properties exist, it
        /// additionally requires a shell-open origin that is present and is not the zip HTTP
        /// server, so a missing origin also yields false.
        /// </summary>
        private bool CanOpenInNgc(IWDocument doc)
        {
            // Return false if the file is been downloaded from a zip file.
            // NGC does not suppot unzipping yet. weldaVo Work Desktop needs to download the file and open it.
            // For more information, please refer to ZipHttpServer.cs
            //
            bool canOpenInNgc = NgcUtility.CanOpenInNgc(doc, FileOperation, true);
            // get customProperties
            IWContextItems customProperties = ContextItems.ObjectByName(WCommandConstString.Command_CustomProperties) as IWContextItems;
            // Without custom properties, or with an empty set, the origin test is skipped and the
            // utility's answer is returned unchanged.
            if (customProperties != null && customProperties.Count > 0)
            {
                string shellFileOpenCommandOrigin = (string)customProperties.ObjectByName(WCommandConstString.ShellFileOpenCommandOrigin);
                return (shellFileOpenCommandOrigin != null && !shellFileOpenCommandOrigin.Equals(WCommandConstString.CALLED_FROM_ZIP_HTTP_SERVER, StringComparison.OrdinalIgnoreCase)) && canOpenInNgc;
            }
            else
            {
                return canOpenInNgc;
            }
        }

        /// <summary>
        /// Returns the email's own path when no process holds it; otherwise copies it to a new
        /// temporary name with a .msg extension, overwriting any file already there, and returns
        /// the copy.
        /// </summary>
        private string GetUnlockCopy(string filePath)
        {
            if (!FileUtil.IsInUse(filePath))
            {
                return filePath;
            }

            //else, do the work-around
            string tempPath = FileUtil.GetTempEmailFileName();
            tempPath += ".msg";
            File.Copy(filePath, tempPath, true);// overwrite=true
            return tempPath;
        }

        /// <summary>
        /// Runs WUpdateFooterCmd on the local file; on success it refreshes the document's path,
        /// UTC modify date and size from disk and checks it in, replacing the caller's reference
        /// with the returned document. On failure wDoc is left unchanged.
        /// </summary>
        private void UpdateFooter(ref IWDocument wDoc, string localFilePath)
        {
            if (wDoc == null)
            {
                return;
            }

            // The footer command gets its own fresh context and copies this command's options and
            // UI visibility.
            IWCommand footerCommand = new WUpdateFooterCmd();
            IWContextItems contexts = new WContextItems();
            footerCommand.Options = Options;
            footerCommand.IsUIVisible = IsUIVisible;
            footerCommand.Initialize(contexts);

            contexts.Add(WCommandConstString.SelectedWObject, wDoc);
            contexts.Add(WConstString.LocalFileFullName, localFilePath);
            // Both a zero return and a succeeded status are required before the file is treated as
            // updated.
            if (footerCommand.Execute() == 0 && footerCommand.CommandExecuteStatus == IWCommandExecuteStatus.iwCESSucceeded)
            {
                // The metadata comes from disk after the footer edit, so the check-in carries the
                // edited file's date and length.
                FileInfo localFileInfo = new FileInfo(localFilePath);
                wDoc.FilePath = localFilePath;
                wDoc.FileModifyDate = localFileInfo.LastWriteTimeUtc;
                wDoc.Size = localFileInfo.Length;

                // The footer change is checked in over the server version (the updated local file
                // replaces its content), so wDoc is replaced by the returned document.
                wDoc = _server.RestAgency.DocumentAgent.CheckinDocument(wDoc, localFilePath, true);
            }
        }

        /// <summary>
        /// Empty hook called once for each document added to the returned selection; derived
        /// commands can override it.
        /// </summary>
        protected virtual void OnSelectedDocumentProcssed(IWObject wObj)
        {
        }

        /// <summary>
        /// Returns true when the document should be downloaded and false when an existing local
        /// copy can be used, with idealFilePath holding the chosen path. Each helper resets the out
        /// path on entry, so when a helper allows the next step, the next one starts again from an
        /// empty path.
        /// </summary>
        protected bool Need2DownloadFile(IWDocument wDoc, out string idealFilePath)
        {
            idealFilePath = string.Empty;
            if (wDoc == null)
                return false;

            Log.TraceEnter(0);

            // A file checked out to this device that is found locally stops the check here with
            // that path.
            if (!Need2DownloadCheckedoutFileSameDevice(wDoc, out idealFilePath))
            {
                Log.TraceExit(0);
                return false;
            }
            // A coauthored document opened with mimOpen also stops here, with its checkout path if
            // it is in the recent list.
            if (!DownloadOtherCheckedoutFile(wDoc, out idealFilePath))
            {
                Log.TraceExit(0);
                return false;
            }
            // Only this last step decides between reusing and downloading by comparing the current
            // path to the computed one.
            bool ret = ValidLocalFilePath(wDoc, ref idealFilePath);
            Log.TraceExit(string.Format("Need2Download {0} returns = {1}", idealFilePath, ret), 0);
            return ret;
        }

        /// <summary>
        /// Compares the document's current FilePath with the expected path, computing that path
        /// when none was supplied. When they differ and the local file is unmodified, its profile
        /// and file are deleted so that a fresh copy is downloaded; a modified file keeps its old
        /// path. Returns whether a path remains.
        /// </summary>
        private bool ValidLocalFilePath(IWDocument wDoc, ref string idealFilePath)
        {
            string ideal = wDoc.FilePath;
            if (String.IsNullOrEmpty(idealFilePath))
            {
                idealFilePath = WDocumentManager.GetDocumentFullPath(wDoc, Options, false, true);
            }
            // The comparison ignores case; for example, a change of the document description
            // alters the computed name, which makes the paths differ.
            if (String.Compare(ideal, idealFilePath, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (WDocumentManager.IsWorkSiteFileModified(wDoc, Options, false) == false)
                {
                    WDocProfileManager.RemoveDocumentProfile(ideal);
                    FileUtil.DeleteFile(ideal);
                    Log.Debug(ideal + " has not been modified, but its description has been changed. Need to redownload it and update its metadata. ");
                }
                else
                {
                    idealFilePath = ideal;
                    Log.Debug("Found a modified file: " + ideal);
                }
            }

            // An empty result means no path could be determined, which the caller treats as no
            // download needed.
            bool ret = !String.IsNullOrEmpty(idealFilePath);
            if (!ret)
            {
                Log.Debug("return : blank path : reason : unable to get file path for " + wDoc.ID + " file.");
            }

            return ret;
        }

        /// <summary>
        /// Only documents checked out by this user at this device are examined; all others return
        /// true with an empty path. It returns false when a usable local checked-out file was
        /// found, with its path in idealFilePath.
        /// </summary>
        private bool Need2DownloadCheckedoutFileSameDevice(IWDocument wDoc, out string idealFilePath)
        {
            Log.TraceEnter(0);
            bool ret = true;
            idealFilePath = string.Empty;

            // Documents checked out elsewhere skip this block and keep ret true, so the next check
            // runs.
            if (Utilities.IsDocumentCheckedOutByMeAtThisDevice(wDoc))
            {
                // The case where the document's own FilePath still exists: that path is kept, made
                // writable and recorded as the checkout path if none was set.
                if (!String.IsNullOrEmpty(wDoc.FilePath) && (FileUtil.FileExists(wDoc.FilePath) == 1))
                {
                    idealFilePath = wDoc.FilePath;
                    if (FileUtil.IsReadOnly(wDoc.FilePath))
                    {
                        Log.Warn("The checked out file " + wDoc.FilePath + " was marked read-only. ");
                        File.SetAttributes(wDoc.FilePath, FileAttributes.Normal);
                    }

                    if (String.IsNullOrEmpty(wDoc.checkout_path))
                    {
                        wDoc.checkout_path = wDoc.FilePath;
                    }

                    WDocProfileManager.ReplaceLocalProfileIfMissing(wDoc, Options);//to make sure profile exists

                    // Even when the file exists, true is returned when the checkout path is not in
                    // the recent list and the file is modified, so the remaining checks still run.
                    if (!WDocumentManager.IsDocumentInRecent(this, wDoc.checkout_path) && WDocumentManager.IsWorkSiteFileModified(wDoc, Options, false))
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                    Log.TraceExit(String.Format("Need2DownloadCheckedoutFile: '{0}' returns = {1}", idealFilePath, ret), 0);
                    return ret;
                }

                // New_CheckoutPath wins whenever it is non-null; a valid URL (UNC allowed) or an
                // existing local file at that path is accepted.
                string checkoutPath = wDoc.New_CheckoutPath != null ? wDoc.New_CheckoutPath : wDoc.checkout_path;
                if (!String.IsNullOrEmpty(checkoutPath))
                {
                    // Valid UNC path or local file exists.
                    if (UrlUtil.IsValidURL(checkoutPath, true) || (FileUtil.FileExists(checkoutPath) == 1))
                    {
                        // Accepted paths are not tested for read-only here; that attribute is
                        // cleared further down.
                        idealFilePath = checkoutPath;
                    }
                }

                // Fallbacks when neither checkout path was usable: the old checkout path when a
                // new one is pending, otherwise the path built from settings.
                if (String.IsNullOrEmpty(idealFilePath))
                {
                    //test New_CheckoutPath
                    if ((!String.IsNullOrEmpty(wDoc.New_CheckoutPath)) && (FileUtil.FileExists(wDoc.checkout_path) == 1)
                        && !FileUtil.IsReadOnly(wDoc.checkout_path))
                    {
                        idealFilePath = wDoc.checkout_path;
                    }
                    else //compose from weldavo.ini setting (the checkedout file was not registered.)
                    {
                        // A settings-based path is accepted only when it exists and is writable,
                        // and it is then recorded so later runs find it directly.
                        string toTest = WDocumentManager.GetDocumentFullPath(wDoc, Options, false, false);
                        if ((FileUtil.FileExists(toTest) == 1) && (!FileUtil.IsReadOnly(toTest)))
                        {
                            idealFilePath = toTest;
                            // It fills checkout_path when empty; otherwise it becomes
                            // New_CheckoutPath so that the existing registration is kept.
                            if (String.IsNullOrEmpty(wDoc.checkout_path))
                            {
                                wDoc.checkout_path = idealFilePath;
                            }
                            else
                            {
                                wDoc.New_CheckoutPath = idealFilePath;
                            }
                        }
                    }
                }

                //try open other checked out device file
                if (!String.IsNullOrEmpty(idealFilePath))
                {
                    // The found file becomes the document's path and is made writable, since the
                    // user holds the checkout.
                    wDoc.FilePath = idealFilePath;
                    if (FileUtil.IsReadOnly(wDoc.FilePath))
                    {
                        File.SetAttributes(wDoc.FilePath, FileAttributes.Normal);
                    }
                    WDocProfileManager.ReplaceLocalProfileIfMissing(wDoc, Options);//to make sure profile exists
                    // False tells Need2DownloadFile that the local copy is to be used without
                    // downloading.
                    ret = false;
                }
            }

            Log.TraceExit(String.Format("Need2DownloadCheckedoutFile: '{0}' returns = {1}", idealFilePath, ret), 0);
            return ret;
        }

        /// <summary>
        /// Returns false only for a coauthored checkout opened with mimOpen, which ends
        /// Need2DownloadFile with no download. When checked out by this user for anything but
        /// mimViewLatestVer, or in that coauthored case, it proposes the checkout path, kept only
        /// if it is in the recent list.
        /// </summary>
        protected bool DownloadOtherCheckedoutFile(IWDocument wDoc, out string idealFilePath)
        {
            bool ret = true;
            bool check = false;//check _oUtil.CheckDocLastDownloadPath
            idealFilePath = string.Empty;

            // Documents that are not checked out leave check false, so the path stays empty and
            // ret stays true.
            if (wDoc.IsCheckedOut)
            {
                if (Utilities.IsDocumentCheckedOutByMe(wDoc))
                {
                    // edit
                    if (FileOperation != IWEnumAttemptFileOperation.mimViewLatestVer)
                    {
                        check = true;
                    }
                }
                else if (WCoauthoredDocument.IsCoauthoredDocument(wDoc.checkout_path))
                {
                    // open read only
                    if (FileOperation == IWEnumAttemptFileOperation.mimOpen)
                    {
                        check = true;
                        ret = false;
                    }
                }
            }

            // New_CheckoutPath is preferred whenever it is non-null.
            if (check)
            {
                // Check 'checkout_path', if the local file is gone, return false to enforce an overwrite
                idealFilePath = wDoc.New_CheckoutPath != null ? wDoc.New_CheckoutPath : wDoc.checkout_path;
                // A path outside the recent list is dropped, so ValidLocalFilePath recomputes it.
                if (!WDocumentManager.IsDocumentInRecent(this, idealFilePath))
                {
                    idealFilePath = string.Empty;
                }
            }

            return ret;
        }
		//Detect conflict on local machine
		private bool DetectConflict4LocalFile(IWWeldaVoServer server, IWDocument wServerDoc, string filePath, out IWDocument wLocalDoc,
            out string usingLocalFilePath, out bool lockOnly, ref bool allowDownload)
		{
			// Returns true when a conflict means the open must stop for this document, and false
			// to continue. usingLocalFilePath can redirect the caller to another path, lockOnly
			// asks the caller to lock the server document and use the local file, and
			// allowDownload may be turned off.
			Log.TraceEnter(0);
            usingLocalFilePath = string.Empty;
			wLocalDoc = null;
            lockOnly = false;			

            // If the local file doesn't exist
            if (FileUtil.FileExists(filePath) != 1)
			{
				// No local file means nothing can conflict, and all outputs keep their empty
				// defaults.
				Log.TraceExit("'" + filePath + "' does not exist.", 0);
				return false;
			}

            // A file held by another process counts as a conflict unless the user retries after it
            // is released.
            if (IsFileInUse(wServerDoc, filePath))
			{
				Log.TraceExit(string.Format("Unable to perform {0}, due to file '{1}' is in use.", FileOperation, wServerDoc.FilePath), 0);
                return true;
			}

            // get the local document associated with the filePath
			wLocalDoc = WDocumentManager.GetWObjectFromPath(filePath);

			// Found unmanaged local file
			if (wLocalDoc == null)
			{
                // A file with no profile is handled by asking the user to replace it or pick
                // another name.
                bool ret = DoesLocalFileHaveConflict(filePath, wServerDoc, out usingLocalFilePath);
				Log.TraceExit(0);
                return ret;
			}

			// Same document: the local copy's link is inherited and its path filled in when empty
			// before the version check.
			if (wServerDoc.HasSameID(wLocalDoc))
			{
                wServerDoc.InheritiMangeLink(wLocalDoc);
            
                // Filled only when empty, so a path already set on the server document is kept.
                if (String.IsNullOrEmpty(wServerDoc.FilePath))
                    wServerDoc.FilePath = filePath;

				bool ret = IsConflictweldaVoFile(server, wServerDoc, wLocalDoc, out usingLocalFilePath, out lockOnly, ref allowDownload);
				Log.TraceExit(0);
				return ret;
			}
            else
            {
                // A profile for a different document at this path is handled by IsConflictAtAll.
                bool ret = IsConflictAtAll(server, wServerDoc, wLocalDoc, out usingLocalFilePath);
                Log.TraceExit(0);
                return ret;
            }
		}

        /// <summary>
        /// Returns true when the file stays in use and the user (or the operation) gives up.
        /// Skipped when IgnoreInUseFile is set. Non-open operations get a Retry/Cancel prompt and
        /// loop until the file is free or Cancel is chosen; file-open operations and unit-test runs
        /// give up without prompting.
        /// </summary>
        private bool IsFileInUse(IWDocument wServerDoc, string filePath)
        {
            // Any value under IgnoreInUseFile, even false, disables the check.
            if (ContextItems?.ObjectByName(WCommandConstString.IgnoreInUseFile) == null)
            {
                var result = DialogResult.Retry;
                // The loop ends without a conflict as soon as the file is no longer in use, for
                // example after the user closes it and picks Retry.
                while (result == DialogResult.Retry && FileUtil.IsInUse(filePath))
                {
                    // Unit-test runs never show the prompt.
                    if (ContextItems?.ObjectByName(WCommandConstString.UnitTest) != null)
                    {
                        result = DialogResult.Cancel;
                    }
                    // mimOpen means read only!
                    else if (!Utilities.IsFileOpenOperation(FileOperation))
                    {
                        result = iwMessageBox.Show(
                            string.Format(LocalizableResources.W_UNABLE_OP_FILE_IN_USE, WDocumentManager.GetFormattedFileName(wServerDoc, Options, IWEnumCaptionFormatType.FormatTypeID)),
                            LocalizableResources._WELDAVO_NORMAL,
                            MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // Open operations skip the prompt and report the file as in use.
                        result = DialogResult.Cancel;
                    }

                    if (result == DialogResult.Cancel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the path to open for one document, or an empty string on failure, after setting
        /// CommandExecuteStatus to cancelled (server unreachable, Excel already open) or failed
        /// (conflict). Earlier exits return a coauthored checkout path or a drive file path;
        /// otherwise it computes the server path, resolves conflicts with any local file and
        /// downloads or checks out as the operation and rights require.
        /// </summary>
        protected virtual string GetDownloadedFilePath(IWObject objDoc, bool downloadAllowed)
		{
			Log.TraceEnter(0);
			IWDocument wSelectedDoc = objDoc as IWDocument;
			if (wSelectedDoc == null)
			{
				Log.TraceExit(0);
				return string.Empty;
			}
            Log.Info(string.Format("Trying to download {0}, operation is {1}", objDoc.ID, FileOperation));
            // A null server is treated as a cancel, which stops the remaining documents in
            // ProcessSelectedFiles.
            IWWeldaVoServer server = WServerMgr.Instance.Connect2DocServer(wSelectedDoc);
            if (server == null)
            {
                Log.Warn("cannot connect to server, operation aborted");
                CommandExecuteStatus = IWCommandExecuteStatus.iwCESUserCanceledCommand;
                Log.TraceExit(0);
                return string.Empty;
            }

			// Check if the document is on drive for checkedout operation, 
			if ((FileOperation == IWEnumAttemptFileOperation.mimOpen || FileOperation == IWEnumAttemptFileOperation.mimCheckOut) && wSelectedDoc.IsCheckedOut)
			{
				// return checked out path directly since will use the local
				if (WCoauthoredDocument.IsCoauthoredDocument(wSelectedDoc.checkout_path))
				{
                    Log.TraceExit(0);
					return wSelectedDoc.checkout_path;
				}
			}
            //If we have weldavo drive, it will return actual file location!
            IWDriveDocument driveDoc = null;

            // The drive file is consulted for view, open, checkout and OLE/embed operations when
            // the checkout belongs to this user here but the checkout file is missing (FileExists
            // returned 0).
            if (FileOperation == IWEnumAttemptFileOperation.mimViewLatestVer ||
                FileOperation == IWEnumAttemptFileOperation.mimOpen ||
                FileOperation == IWEnumAttemptFileOperation.mimCheckOut ||
                FileOperation == IWEnumAttemptFileOperation.mimEmbedWith ||
                FileOperation == IWEnumAttemptFileOperation.mimOleEmbed ||
                FileOperation == IWEnumAttemptFileOperation.mimOleLink)
            {
                // The drive copy is used only when its profile has the same ID and it is checked
                // out locally or updated; otherwise the normal download continues.
                if (wSelectedDoc.IsDocumentCheckedOutByMe && 
                    wSelectedDoc.IsCheckedout2CurrentLocation && 
                    FileUtil.FileExists(wSelectedDoc.checkout_path) == 0)
                {
                    driveDoc = WDriveDocumentFactory.Instance.CreateDocumentById(wSelectedDoc.ID);
                    if (driveDoc != null && driveDoc.DocumentProfile.HasSameID(wSelectedDoc))
                    {
                        if (driveDoc.CheckedOutLocally || driveDoc.Updated)
                        {
                            Log.TraceExit(string.Format("Drive file '{0}' is either checked out: {1} or updated: {2} ", driveDoc.Paths[0], driveDoc.CheckedOutLocally, driveDoc.Updated), 0);
                            return driveDoc.Paths[0];
                        }//else do the downloading work
                    }
                }
            }

            // For embed and OLE operations with drive linking enabled, the drive copy is used when
            // already downloaded or when TakeOffline succeeds; the drive document from the
            // previous block is reused if one was created.
            if (FileOperation == IWEnumAttemptFileOperation.mimEmbedWith ||
                FileOperation == IWEnumAttemptFileOperation.mimOleEmbed ||
                FileOperation == IWEnumAttemptFileOperation.mimOleLink)
            {
                if (WOptionsSettings.OleLinking.FeatureEnabledOnDrive)
                {
                    if (driveDoc == null)
                    {
                        driveDoc = WDriveDocumentFactory.Instance.CreateDocumentById(wSelectedDoc.ID);
                    }

                    if (driveDoc != null)
                    {
                        if (driveDoc.Downloaded || driveDoc.TakeOffline())
                        {
                            Log.TraceExit(String.Format("{0}'s link source file will be weldavo Drive file at: '{1}'.", FileOperation, driveDoc.Paths[0]), 0);
                            return driveDoc.Paths[0];
                        }
                    }
                }
            }


			// Overwrites FilePath with the computed server path; the comparisons that follow are
			// against this value.
			string filePath = SetServerDocFilePath(wSelectedDoc);
            string idealFilePath = string.Empty;

            // Need2DownloadFile is evaluated only when the computed file exists; when it says no
            // download is needed, its path, which may be empty, is returned.
            if ((FileUtil.FileExists(filePath) == 1) && !Need2DownloadFile(wSelectedDoc, out idealFilePath))
            {
                Log.TraceExit(0);
                return idealFilePath;
            }

            // A differing path found by the checks above replaces the computed path on both the
            // local variable and the document.
            if ((!String.IsNullOrEmpty(idealFilePath)) && String.Compare(idealFilePath, filePath, StringComparison.OrdinalIgnoreCase) != 0)
            {
                filePath = wSelectedDoc.FilePath = idealFilePath;
            }

            // if the excel file was already opened
            if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLowerInvariant() == "iwlbackground")
            {
                // Only in a process named iwlbackground: an Excel file that is already open
                // cancels the command instead of overwriting it.
                if (IsExcelFileAndOpenedAlready(filePath))
                {
                    Log.Info("The file '" + filePath + "' is already opened in Excel.");
                    Log.TraceExit(0);
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCESUserCanceledCommand;
                    return string.Empty;
                }
            }

			IWDocument wLocalDoc;
			string updatedLocalFilePath;
            bool lockOnly;
			// A conflict fails this document and returns an empty path; the loop in
			// ProcessSelectedFiles goes on with the next one.
			if (DetectConflict4LocalFile(server, wSelectedDoc, filePath, out wLocalDoc, out updatedLocalFilePath, out lockOnly, ref downloadAllowed))
			{
				Log.Info("Unable to download file, detected conflict for file '" + filePath + "' localPath: " + updatedLocalFilePath + ".");
				CommandExecuteStatus = IWCommandExecuteStatus.iwCESFailed;
				Log.TraceExit(0);
				return string.Empty;
			}

            // The path chosen while resolving the conflict replaces the computed one. A modified
            // local file that the user kept is opened as it is, not overwritten.
            if (!String.IsNullOrEmpty(updatedLocalFilePath))
            {
                // Must be kept to the order shown: the modification test uses wLocalDoc before
                // FilePath is redirected to the chosen path.
                if (wLocalDoc != null && FileUtil.FileExists(updatedLocalFilePath) == 1 && WDocumentManager.IsWorkSiteFileModified(wLocalDoc, Options, false))
                {
                    downloadAllowed = false;
                }
                filePath = wSelectedDoc.FilePath = updatedLocalFilePath;
            }

			// Writes the workspace profile before any download, so that the profile exists next to
			// the file.
			WriteWorkspaceProfile(wSelectedDoc);
            string returnFilePath = filePath;

            // if the local file is newer
            if (lockOnly)
            {
                // lockOnly is set only when a local document was found, so wLocalDoc is present
                // here; when the lock fails, the code falls through to the normal download path.
                wSelectedDoc.InheritiMangeLink(wLocalDoc);

                if (_oUtil.LockDocument(this, server, wSelectedDoc, wLocalDoc.FilePath))
                {
                    Log.TraceExit(0);
                    return wLocalDoc.FilePath;
                }
            }

            string newLocalCopyPath;
            // Try and resolve the right path
            if (downloadAllowed && !ShouldDownloadExistingFile(wSelectedDoc, filePath, out newLocalCopyPath))
            {
                // The existing file is not downloaded again; with a returned path that file is
                // opened directly, otherwise the no-download branch of
                // HandleFileDownloadAndCheckout runs.
                downloadAllowed = false;

                if (!string.IsNullOrEmpty(newLocalCopyPath))
                {
                    CFixMessage.FixMessageOnOpen(newLocalCopyPath, Options);
                    Log.TraceExit(0);
                    return newLocalCopyPath;
                }
            }

            // Already checked out file, return profile file path
            if (FileUtil.FileExists(filePath) == 0 && wSelectedDoc.IsCheckedOut && String.Compare(filePath, returnFilePath, StringComparison.OrdinalIgnoreCase) != 0)
            {
                returnFilePath = filePath;    
                wSelectedDoc.checkout_path = filePath;
                wSelectedDoc.checkout_location = Environment.MachineName;
            }

            // When no file exists at the target, disabling the download is undone, since there
            // would be nothing to open.
            if ((!downloadAllowed) && ((string.IsNullOrEmpty(returnFilePath) || (FileUtil.FileExists(returnFilePath) != 1))))
            {
                downloadAllowed = true;
            }

            // Download, checkout, lock and read-only handling happen here; a false result drops
            // this document.
            if (!HandleFileDownloadAndCheckout(downloadAllowed, server, wSelectedDoc, returnFilePath))
            {
				Log.Error("Failed to download file " + returnFilePath + ".");
				Log.TraceExit(0);
				return string.Empty;
			}

			//ZIP file in Explorer
			if (SelectionType == IWEnumSelectionType.iwSelectionRadioButton)
			{
				// Update Selected WObject    
				ContextItems.Add(WCommandConstString.SelectedWObject, wSelectedDoc);
			}

			// For a radio-button selection the document was also published above as
			// SelectedWObject.
			Log.TraceExit(0);
			return returnFilePath;
		}

        /// <summary>
        /// Returns true only when the name has an Excel extension and a running Excel instance has
        /// a workbook whose FullName equals it ignoring case. No running Excel, or any COM failure,
        /// gives false through the catch.
        /// </summary>
        internal static bool IsExcelFileAndOpenedAlready(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // The extension is lowered so that for example "Book.XLSX" matches ".xlsx".
            string fileExtension = Path.GetExtension(fileName)?.ToLowerInvariant();
            string[] excelFileExtensions = new string[] { ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx", ".xltm" };
            if (!Array.Exists(excelFileExtensions, ext => ext == fileExtension))
            {
                return false;
            }

            Microsoft.Office.Interop.Excel.Application excelApp = null;
            try
            {
                // GetActiveObject throws when no Excel instance is registered, which the empty
                // catch turns into false.
                excelApp = (Microsoft.Office.Interop.Excel.Application)Marshal.GetActiveObject("Excel.Application");
                if (excelApp == null)
                {
                    return false;
                }

                // Stops at the first matching workbook; the finally block still releases the
                // application reference.
                foreach (object obj in excelApp.Workbooks)
                {
                    if (((Microsoft.Office.Interop.Excel.Workbook)obj).FullName.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch { }
            finally
            {
                if (excelApp != null)
                {
                    Marshal.ReleaseComObject(excelApp);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a workspace profile only when the document names a workspace by id and name and
        /// its FilePath is not an existing directory.
        /// </summary>
        private static void WriteWorkspaceProfile(IWDocument wServerDoc)
        {
            if (!String.IsNullOrEmpty(wServerDoc.workspace_id) && (!String.IsNullOrEmpty(wServerDoc.workspace_name)) && !Directory.Exists(wServerDoc.FilePath))
            {
                IWWorkspace workspace = wServerDoc.Workspace;

                if (workspace != null)
                    WWorkspaceProfileManager.WriteWorkspaceProfile(workspace);
            }
        }

        /// <summary>
        /// Replaces any previous FilePath with the computed one and returns it, so the caller and
        /// the document agree on the path.
        /// </summary>
        private string SetServerDocFilePath(IWDocument wServerDoc)
        {
            wServerDoc.FilePath = WDocumentManager.GetDocumentFullPath(wServerDoc, Options, false, false);
            return wServerDoc.FilePath;
        }
		
        /// <summary>
        /// Returns true when the file should be downloaded over the existing one. False means keep
        /// the local file: with returnPath set the caller opens that path as it is, while an empty
        /// returnPath lets the caller continue without downloading, where the no-download branch
        /// can lock the server document.
        /// </summary>
        protected bool ShouldDownloadExistingFile(IWDocument wServerDoc, string localFilePath,out string returnPath)
		{
            returnPath = string.Empty;

            // Fills FilePath only when empty so that HandleNotChangedExistingFile has a path to
            // work with.
            if (String.IsNullOrEmpty(wServerDoc.FilePath))
            {
                wServerDoc.FilePath = localFilePath;
            }

            // A missing or nonexistent local file always leads to download.
            if (!String.IsNullOrEmpty(localFilePath) && (FileUtil.FileExists(localFilePath) == 1))
            {
                // An unmodified local copy is reused with its timestamp reset to the current time.
                if (HandleNotChangedExistingFile(wServerDoc, localFilePath))
                {
                    _oUtil.SetFileTimeStamp(wServerDoc, localFilePath, Utilities.imCreateTimeType.imCTCurrentTime);
                    returnPath = localFilePath;
                    return false;
                }
                //Document was not checked out.
                if (!wServerDoc.IsCheckedOut)
                {
                    // forceReadOnly collects the cases where the existing copy is opened read-only
                    // instead of downloaded.
                    bool forceReadOnly = false;
                    // For mimEdit, CanCheckout is queried with the extra true argument; with that
                    // right the copy is kept for locking, without it the copy becomes read-only.
                    if (FileOperation == IWEnumAttemptFileOperation.mimEdit)
                    {
                        if (wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout, true))
                        {// Open read only(mimEdit) and has lock right
                            return false;
                        }//Do not have proper right
                        else
                        {
                            forceReadOnly = true;
                        }
                    }

                    // Allow checkout, open for edit/create new version and has checkout right
                    if (wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout))
                    {
                        // With checkout rights, open and edit operations keep the local file and
                        // let the caller lock it.
                        if ((FileOperation == IWEnumAttemptFileOperation.mimOpen) || (FileOperation == IWEnumAttemptFileOperation.mimOpenEmbedWith)
                            || (FileOperation == IWEnumAttemptFileOperation.mimNewVersion) || (FileOperation == IWEnumAttemptFileOperation.mimEditWith)
                            || (FileOperation == IWEnumAttemptFileOperation.mimOleEdit))
                        {
                            return false;
                        }
                    }

                    // Without checkout rights, these operations open the existing copy read-only,
                    // for example mimOpen on a modified local file with no checkout right.
                    if (!forceReadOnly && !wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout))
                    {
                        if (FileOperation == IWEnumAttemptFileOperation.mimOpen || FileOperation == IWEnumAttemptFileOperation.mimOpenEmbedWith
                            || FileOperation == IWEnumAttemptFileOperation.mimNewVersion || FileOperation == IWEnumAttemptFileOperation.mimEditWith
                            || FileOperation == IWEnumAttemptFileOperation.mimOleEdit || FileOperation == IWEnumAttemptFileOperation.mimDownload
                            || FileOperation == IWEnumAttemptFileOperation.mimCheckOut)
                        {
                            // Download if no checkout right and old file is readonly, 
                            // since readonly is not good for ole edit file linking and edit checkin, as well as download readonly
                            forceReadOnly = true;
                        }
                    }

                    // SetAttributes replaces all attributes with ReadOnly and the copy is returned
                    // for direct opening.
                    if (forceReadOnly)
                    {
                        File.SetAttributes(localFilePath, FileAttributes.ReadOnly);
                        Log.Info(String.Format("{0} can't be checked out, it will be marked as readonly for {1}.", localFilePath, FileOperation));
                        returnPath = localFilePath;
                        return false;
                    }

                    //download and overwrite the existing readonly
                    if (FileOperation == IWEnumAttemptFileOperation.mimDownload)
                    {
                        // A download of an unchecked-out document whose existing copy was modified
                        // returns that copy instead of overwriting it.
                        returnPath = localFilePath;
                        return false;
                    }
                }
            }

			return true;
		}

        /// <summary>
        /// Returns true when the server document's local file is reported unmodified. In that case
        /// it records an audit entry, rewrites the local profile and adjusts the read-only
        /// attribute by checkout state and operation; otherwise it does nothing and returns false.
        /// </summary>
        private bool HandleNotChangedExistingFile(IWDocument wServerDoc, string localFilePath)
        {
            Log.TraceEnter(0);
            bool ret = false;
            // Only the unmodified case is handled; a modified file returns false and the caller
            // goes on to the checkout-based decisions.
            if (WDocumentManager.IsWorkSiteFileModified(wServerDoc, Options, false) == false)
            {
                //no need to download file
                ret = true;
                LogAuditTrail(wServerDoc);
                //update profile
                WDocProfileManager.WriteDocumentProfile(wServerDoc, localFilePath);
                // With && binding tighter than ||, the read-only rule covers three states: not
                // checked out and no checkout right, checked out by someone else, or checked out
                // by this user on another device.
                if (!wServerDoc.IsCheckedOut && !wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout) ||
                    (wServerDoc.IsCheckedOut && !Utilities.IsDocumentCheckedOutByMe(wServerDoc)) ||
                    (wServerDoc.IsCheckedOut && Utilities.IsDocumentCheckedOutByMe(wServerDoc)
                    && !Utilities.IsDocumentCheckedOutByMeAtThisDevice(wServerDoc)))
                {
                    // Within those states, open operations, mimEdit without the extended checkout
                    // right, and downloads make the file read-only.
                    if (Utilities.IsFileOpenOperation(FileOperation) || (FileOperation == IWEnumAttemptFileOperation.mimEdit && !wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout, true)) ||
                         FileOperation == IWEnumAttemptFileOperation.mimDownload)
                    {
                        //Set attribute to readOnly for not checked out documents
                        FileUtil.ChangeFileAttribute(localFilePath, FileAttributes.ReadOnly);
                        Log.Info(String.Format("{0} can't be checked out, it will be marked as readonly for {1}.", localFilePath, FileOperation));
                    }
                }

                // A document the user could check out is made writable for checkout, view-latest
                // and download operations.
                if (!wServerDoc.IsCheckedOut && wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout))
                {
                    if (FileOperation == IWEnumAttemptFileOperation.mimCheckOut || FileOperation == IWEnumAttemptFileOperation.mimViewLatestVer || FileOperation == IWEnumAttemptFileOperation.mimDownload)
                    {
                        FileUtil.ChangeFileAttribute(localFilePath, FileAttributes.Normal);
                        Log.Info(String.Format("{0} attribute changed to Normal for {1}.", localFilePath, FileOperation));
                    }
                }
            }
            Log.TraceExit(String.Format("{0}", ret), 0);
            return ret;
        }
        /// <param name="downloadAllowed">whether only profile has been updated or really downloaded.</param>
        protected bool HandleFileDownloadAndCheckout(bool downloadAllowed,IWWeldaVoServer server,IWDocument wServerDoc,string returnFilePath)
        {
            // Returns false only when a download fails. Because && binds tighter than ||, the
            // first branch covers mimOpen on a document that is not checked out plus the listed
            // edit-style operations in any checkout state; for example, mimEdit on a checked-out
            // document also lands there.
            bool ret;

            if (!wServerDoc.IsCheckedOut && (FileOperation == IWEnumAttemptFileOperation.mimOpen)
                || FileOperation == IWEnumAttemptFileOperation.mimOpenEmbedWith || FileOperation == IWEnumAttemptFileOperation.mimNewVersion
                || FileOperation == IWEnumAttemptFileOperation.mimEditWith || FileOperation == IWEnumAttemptFileOperation.mimEdit || FileOperation == IWEnumAttemptFileOperation.mimOleEdit)
            {
                if (downloadAllowed)
                {
                    // With downloads allowed, the download and checkout are done together by the
                    // shared helper.
                    ret = _oUtil.DownloadAndCheckoutFile(this, server, wServerDoc, returnFilePath);
                }
                else //just update profile and mark doc as readonly
                {
                    bool forceReadOnly = false;
                    // The existing file is kept, so its link is taken from the profile stored for
                    // that path before locking.
                    wServerDoc.InheritiMangeLink(WDocProfileManager.GetWDocumentFromPath(returnFilePath));//this doc does not have nrt id, have to inherit from profile doc.

                    // Read-only applies when the rights check for the operation fails (mimEdit
                    // uses the extended check) or when locking fails; in both cases the method
                    // still returns true.
                    if ((FileOperation != IWEnumAttemptFileOperation.mimEdit && !wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout)) || ((FileOperation == IWEnumAttemptFileOperation.mimEdit) && !wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout, true)))
                    {
                        forceReadOnly = true;
                    }
                    else if (!_oUtil.LockDocument(this, server, wServerDoc, returnFilePath))
                    {
                        forceReadOnly = true;
                    }

                    if (forceReadOnly)
                    {
                        FileUtil.ChangeFileAttribute(returnFilePath, FileAttributes.ReadOnly);
                        Log.Debug(string.Format("{0} has been set as readonly due to {1}.", returnFilePath, FileOperation));
                    }

                    ret = true;
                }
            }
            else if (!downloadAllowed || _oUtil.DownloadFile(this, server, wServerDoc, returnFilePath, FileOperation))
            {
                //Make files readonly if needed
                HandlePostDownloadedFile(server, wServerDoc,returnFilePath);

                // The remaining operations either keep the existing file or download it; both then
                // go through the same read-only handling.
                ret = true;
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Sets the file to read-only or normal by checkout state, operation and rights; every case
        /// that does not ask for read-only makes the file writable.
        /// </summary>
        protected void HandlePostDownloadedFile(IWWeldaVoServer server,IWDocument wServerDoc,string returnFilePath)
        {
            Boolean forceReadOnly = false;
            // Opening a document checked out to this user whose file exists leaves forceReadOnly
            // false, so the file ends up normal.
            if ((wServerDoc.IsCheckedOut) && (Utilities.IsDocumentCheckedOutByMe(wServerDoc)) && (FileUtil.FileExists(returnFilePath) == 1) && FileOperation == IWEnumAttemptFileOperation.mimOpen)
            {
                //If document is checked out to current device, do not change read_only flag
                forceReadOnly = false;
            }
            else if (FileOperation == IWEnumAttemptFileOperation.mimNew ||
                FileOperation == IWEnumAttemptFileOperation.mimLink ||//as PPT link
                FileOperation == IWEnumAttemptFileOperation.mimProperties ||
                ((FileOperation == IWEnumAttemptFileOperation.mimDownload ||
                FileOperation == IWEnumAttemptFileOperation.mimEditWith ||
                FileOperation == IWEnumAttemptFileOperation.mimViewLatestVer ||
                FileOperation == IWEnumAttemptFileOperation.mimCheckOut) &&
                !wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout)))
            {
                // New, link and properties operations are read-only in every case; download,
                // edit-with, view-latest and checkout are read-only only without checkout rights.
                forceReadOnly = true;
            }
            else if (!wServerDoc.IsCheckedOut && wServerDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout))
            {
                //Word documents outside an integrated application are readonly.
                if (FileOperation == IWEnumAttemptFileOperation.mimViewLatestVer ||
                    FileOperation == IWEnumAttemptFileOperation.mimCheckOut)
                {
                    // For a Word document that could be checked out, viewing or checking out from
                    // a process that is not an integrated executable also gives a read-only file.
                    string c_proc = IWorkProcess.GetCurrentProcess.Invoke().TryGetProcessFileName();
                    if (!_oUtil.IsIntegratedExecutable(c_proc, false) && (Utilities.GetFilterTypeByExtension(wServerDoc.DocExtension) ==
                        IWEnumFileFilterType.iwAllWordDocFiles))
                    {
                        forceReadOnly = true;
                    }
                }
            }

            if (forceReadOnly)
            {
                FileUtil.ChangeFileAttribute(returnFilePath, FileAttributes.ReadOnly);
                Log.Debug(String.Format("{0} has been set as readonly due to {1}.", returnFilePath, FileOperation));
            }
            else
            {
                FileUtil.ChangeFileAttribute(returnFilePath, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// Records the actions of view, download or create a version of the document to the audit trail for the document. This is typically called when a
        /// user is viewing, downloading or "Saving As" a new version of a document.
        /// </summary>
        /// <returns>
        /// true, if the user options allow this action to be recorded, false otherwise
        /// </returns>
        internal bool LogAuditTrail(IWDocument doc)
        {
            // Audit recording is on unless the LogAuditTrail context item says otherwise; the
            // value is cast directly to bool.
            bool LogAuditTrailFlag = true;
            object LogAuditTrailObj = ContextItems.ObjectByName(WCommandConstString.LogAuditTrail);
            if (LogAuditTrailObj != null)
            {
                LogAuditTrailFlag = (bool)LogAuditTrailObj;
            }

            if (LogAuditTrailFlag)
            {
                // The entry is written through a new WDocAuditCmd, and the action type sent is
                // always iwActionView.
                RecordViewHistory(new WDocAuditCmd(), doc);
            }

            return LogAuditTrailFlag;
        }

        /// <summary>
        /// Handles a local file at the target path that has no profile. Returns true only when the
        /// user cancels; otherwise the file is deleted or updatedLocalFilePath receives a unique
        /// name to download to instead.
        /// </summary>
        protected bool DoesLocalFileHaveConflict(string filePath, IWDocument wServerDoc, out string updatedLocalFilePath)
		{
			updatedLocalFilePath = string.Empty;
			// Found unmanaged local file with same name
            // Because destination folder is a Network drive 'Modify Date' is stored to minutes.

            if (wServerDoc != null && FileUtil.FileExists(filePath) == 1 && MiscUtility.IsSameTime(new FileInfo(filePath).LastWriteTimeUtc, wServerDoc.FileModifyDate) == 0)
			{
				// A file whose UTC write time IsSameTime reports as matching the server modify
				// date (result 0) is deleted without asking and downloaded fresh.
				FileUtil.DeleteFile(filePath);
				return false;
			}

			// Defaults give unit-test runs the replace choice without a dialog.
			DialogResult result = DialogResult.OK;

			int selectedIdx = 0;

            // The dialog offers replace (index 0) and download under a different name (index 1).
            if (ContextItems?.ObjectByName(WCommandConstString.UnitTest) == null)
            {
                using (new EnableThemingInScope(true))
                {
                    IfrmExistingFile existingFileForm = frmExistingFile.CreateInstance();
                    existingFileForm.DisplayText = string.Format(LocalizableResources.Q_OPEN_EXIST_DISPLAY, Path.GetFileName(filePath));
                    existingFileForm.ToDoText = LocalizableResources.Q_OPEN_EXIST_TODO;
                    existingFileForm.rbButton1Text = LocalizableResources.Q_OPEN_EXIST_REPLACE;
                    existingFileForm.rbButton2Text = LocalizableResources.Q_OPEN_EXIST_DIFF_NAME;
                    result = existingFileForm.ShowDialog();
                    selectedIdx = existingFileForm.SelectedIdx;
                }
            }

			if (result == DialogResult.OK)
			{
				if (selectedIdx == 0)
				{
					FileUtil.DeleteFile(filePath);
				}
				else if (selectedIdx == 1)
				{
					// The existing file is kept and the new download goes to a unique name next to
					// it.
					updatedLocalFilePath = FileUtil.GetUniqueFileName(filePath);
					Log.Debug(String.Format("duplicated file {0} has been found, the file will be downloaded to {1}.", filePath, updatedLocalFilePath));
				}
			}
			else
			{
				// Cancel in the dialog is reported as a conflict, so the document is not opened.
				Log.TraceExit(0);
				return true;
			}

		    Log.TraceExit(0);
			return false;
		}
        /// <summary>
        /// Check if server document and local document has conflict. If not, link local file path to server document.
        /// </summary>
        protected bool IsConflictweldaVoFile(IWWeldaVoServer server, IWDocument wServerDoc, IWDocument wLocalDoc,
            out string updatedLocalFilePath, ref bool allowDownLoad)
        {
            // Same check as the overload below, but when the result is to lock, the lock happens
            // here and the local path is returned only if it succeeds.
            bool lockOnly;
            bool blRet = IsConflictweldaVoFile(server, wServerDoc, wLocalDoc, out updatedLocalFilePath, out lockOnly, ref allowDownLoad);
            // If the local file is newer
            if (!blRet && lockOnly)
            {
                // The server document takes the local copy's link before locking so that the lock
                // applies to that file.
                wServerDoc.InheritiMangeLink(wLocalDoc);

                if (_oUtil.LockDocument(this, server, wServerDoc, wLocalDoc.FilePath))
                {
                    updatedLocalFilePath = wLocalDoc.FilePath;
                }
            }

            return blRet;
        }

        /// <summary>
        /// Compares a server document with the local document of the same ID. True means stop for
        /// this document; false lets the caller continue, with updatedLocalFilePath pointing at a
        /// local file to reuse, lockOnly asking for a lock, and allowDownLoad cleared when the
        /// local file carries user changes.
        /// </summary>
        protected bool IsConflictweldaVoFile(IWWeldaVoServer server, IWDocument wDoc, IWDocument wLocalDoc,
            out string updatedLocalFilePath, out bool lockOnly, ref bool allowDownLoad)
		{
            updatedLocalFilePath = string.Empty;
            lockOnly = false;

			// Missing documents or IDs are not treated as a conflict.
			if ((wLocalDoc == null) || (wDoc == null) || 
                String.IsNullOrEmpty(wDoc.ID) || String.IsNullOrEmpty(wLocalDoc.ID))
			{
                return false;
            }

			if (!wDoc.HasSameID(wLocalDoc))
			{
				return false;
			}

            // Unmodified local file: dates and hashes decide between reuse and download.
            if (WDocumentManager.IsWorkSiteFileModified(wLocalDoc, Options, false) == false)
			{
                int isSometime;
                //adjust lockOnly and updateLocalFilePath if fileAttributes is mismatch.
                if (DetectNotChangedLocalFileConflicts(wDoc, wLocalDoc, out isSometime))
                {
                    // True here means the outdated local file could not be removed, because it is
                    // in use or deletion failed.
                    return true; //Conflict detected
                }
                else if (isSometime == 0)// the file is old.
                {
                    // Same-time files of documents that are not checked out are locked instead of
                    // downloaded for edit-style operations when the checkout right allows it.
                    if (!wDoc.IsCheckedOut)
                    {
            	        if ((FileOperation == IWEnumAttemptFileOperation.mimEditWith || FileOperation == IWEnumAttemptFileOperation.mimOpenEmbedWith ||
                            FileOperation == IWEnumAttemptFileOperation.mimOpen || FileOperation == IWEnumAttemptFileOperation.mimNewVersion)
                            && wDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout)
                            || (FileOperation == IWEnumAttemptFileOperation.mimEdit && wDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout, true)))
                        {
                            lockOnly = true;
                        }
                    }

                    // The local file is reused only if it still exists;
                    // DetectNotChangedLocalFileConflicts may have deleted it after a description
                    // change, in which case the path stays empty and the file is downloaded.
                    if(isSometime == 0 && FileUtil.FileExists(wLocalDoc.FilePath) == 1)
                    {
                        // modified from Server
                        updatedLocalFilePath = wLocalDoc.FilePath;
                    }
                }
			}
			else if(MiscUtility.IsSameTime(wDoc.EditDate, wLocalDoc.EditDate) == 0) //Modified from client. The edit date is local file time now
			{
                // Local changes with the same server edit date mean only the client changed, so
                // the local file is opened and never overwritten.
                allowDownLoad = false;

                //If the server doc can be checked out, lock it and open the local file.
                updatedLocalFilePath = wLocalDoc.FilePath;
                if (!wDoc.IsCheckedOut && wDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout))
                {
                	if (FileOperation == IWEnumAttemptFileOperation.mimEditWith || FileOperation == IWEnumAttemptFileOperation.mimOpenEmbedWith ||
        			    FileOperation == IWEnumAttemptFileOperation.mimOpen || FileOperation == IWEnumAttemptFileOperation.mimNewVersion ||
                        FileOperation == IWEnumAttemptFileOperation.mimEdit)
                	{
                        lockOnly = true;
                    }
                }

                Log.TraceExit(string.Format("return : the local file {0} (lastWriteTimeUtc: {1}) has been changed, the command will open the local file.", wLocalDoc.ID, File.GetLastWriteTimeUtc(wLocalDoc.FilePath)), 0);
				return false;
			}
            else //Modified from Server,judge file
			{
				//Download the server copy to fileName + {Doc#}.{#Version} then delete the duplicated file.
                string newFilePath = WDocumentManager.GetDocumentFullPath(wDoc, Options, true, false);

                // A leftover file at the alternate path is removed first, unless it is in use.
                if (!String.IsNullOrEmpty(newFilePath) && FileUtil.FileExists(newFilePath) == 1 && !FileUtil.IsInUse(newFilePath))
				{
					File.SetAttributes(newFilePath, FileAttributes.Normal);
					File.Delete(newFilePath);
				}

                // The download result is not checked; the hash comparison below decides the
                // outcome.
                _oUtil.DownloadFile(this, server, wDoc, newFilePath, FileOperation);

                //Just updating profile matched with the server doc, or different.
				if (wLocalDoc.Hash == wDoc.Hash)
				{
                    // Matching hashes: only the local profile's edited and created dates are
                    // updated and the local file is kept.
                    wLocalDoc.SetAttributeByID(WSProfileAttributeID.iwdmEdited, wDoc.EditDate);
                    wLocalDoc.SetAttributeByID(WSProfileAttributeID.iwdmCreated, wDoc.CreateDate);

                    WDocProfileManager.WriteDocumentProfile(wLocalDoc, string.Empty);

					FileUtil.DeleteFile(newFilePath);
                    updatedLocalFilePath = wLocalDoc.FilePath;
					Log.TraceExit(0);
					return false;
				}

                // Different hashes: the downloaded copy is deleted again and the user chooses what
                // to do.
                FileUtil.DeleteFile(newFilePath);
	        
                DialogResult dialogResult = DialogResult.OK;
	
				// Skip is the default, so unit-test runs open the local file unchanged.
				int selectedIdx = 1;//overwrite is 0, skip is 1
	
				if(ContextItems.ObjectByName(WCommandConstString.UnitTest) == null)
				{
                    string msg = string.Format(LocalizableResources.W_LOCAL_MODIFIED_SERVER_NEWER, WDocumentManager.GetFormattedFileName(wLocalDoc, Options, IWEnumCaptionFormatType.FormatTypeID));

                    using (new EnableThemingInScope(true))
                    {
                        IfrmExistingFile form = frmExistingFile.CreateInstance();
                        form.DisplayText = msg;
                        form.ToDoText = LocalizableResources.Q_OPEN_EXIST_TODO;
                        form.rbButton1Text = LocalizableResources.Q_OPEN_EXIST_REPLACE;
                        form.rbButton2Text = LocalizableResources.C_CONFLICT_FILE_SKIP;
                        dialogResult = form.ShowDialog();
                        selectedIdx = form.SelectedIdx;
                    }
				}
				
				// Replace deletes the local file so that the normal download overwrites it; skip
				// opens the local file.
				if (dialogResult == DialogResult.OK)
				{
					switch(selectedIdx)
					{
						case 0: //replace
							FileUtil.DeleteFile(wLocalDoc.FilePath);
							Log.TraceExit("replace existing file", 0);
							return false;//let server copy overwrite it.
						case 1: //skip: open local file
							updatedLocalFilePath = wLocalDoc.FilePath;
							Log.TraceExit("open local file", 0);
							return false;
			 
					}
				}
				else //Cancel pressed.
				{
					// Cancel leaves both copies unchanged and stops the open.
					Log.TraceExit(0);
					return true;
				}
				
				// Reached only for a dialog index other than 0 or 1, which is treated as a
				// conflict.
				Log.TraceExit(string.Format("return : the server file {0} (lastWriteTimeUtc: {1}) is newer, but local file {2} has been modified.  Please resolve the conflicts before continue.", wDoc.ID, wDoc.EditDate, wLocalDoc.FilePath), 0);
				return true;
			}

			Log.TraceExit(0);
			return false;
		}

        /// <summary>
        /// Check if local(not vaild) document were modified.
        /// </summary>
        private bool DetectNotChangedLocalFileConflicts(IWDocument wDoc, IWDocument wLocalDoc, out int isSameTime)
        {
            // Chooses comparable dates: when the server document carries an edited attribute, both
            // sides' FileModifyDate are compared; otherwise the server's EditDate is compared with
            // the local EditDate.
            DateTime localFileModifyDate = wLocalDoc.FileModifyDate;
            DateTime serverFileModifyDate = wDoc.GetAttributeValueByID(WSProfileAttributeID.iwdmEdited) != null ? wDoc.FileModifyDate : wDoc.EditDate;

            if (wDoc.GetAttributeValueByID(WSProfileAttributeID.iwdmEdited) == null)
            {//no edit date information found in either document profile or nrt, use local file edit date as back up
                localFileModifyDate = wLocalDoc.EditDate;
            }

            // IsSameTime returns 0 for matching times; the out value lets the caller see whether
            // the file was judged current.
            isSameTime = MiscUtility.IsSameTime(serverFileModifyDate, localFileModifyDate);

            // if modification date is same, but content is different - we fail to the download condition 
            if (isSameTime == 0 && !string.IsNullOrEmpty(wDoc.Hash) && !string.IsNullOrEmpty(wLocalDoc.Hash) && string.CompareOrdinal(wDoc.Hash, wLocalDoc.Hash) != 0)
            {
                Log.Debug("Modification dare is the same, but content is different - need to download file");
                // Different non-empty hashes override matching dates, so the file is treated as
                // outdated.
                isSameTime = 1;
            }

            // Current file: returns false and only adjusts attributes, unless a description change
            // removes the file.
            if (isSameTime == 0)
            {
                // Link, new, properties and view-latest on a document not checked out by this user
                // make a free local file read-only.
                bool bCheckedOutByMe = Utilities.IsDocumentCheckedOutByMe(wDoc);

                //Not checked out, set file to read only if needed.
                if (!bCheckedOutByMe && ((FileOperation == IWEnumAttemptFileOperation.mimLink) || (FileOperation == IWEnumAttemptFileOperation.mimNew) ||
                    (FileOperation == IWEnumAttemptFileOperation.mimProperties) || (FileOperation == IWEnumAttemptFileOperation.mimViewLatestVer)))
                {
                    // A file held by another process keeps its attributes.
                    if (!FileUtil.IsInUse(wLocalDoc.FilePath))
                    {
                        File.SetAttributes(wLocalDoc.FilePath, FileAttributes.ReadOnly);
                        Log.Debug(String.Format("WFileOpenCmd1::IsConflictweldaVoFile::{0} is not in use, so it will be marked as readonly for {1}.", wLocalDoc.FilePath, FileOperation));
                    }
                }
                //Document was not checked out and can not be checked out.
                else if (!bCheckedOutByMe && FileOperation == IWEnumAttemptFileOperation.mimDownload)//Download and can not be checked out.
                {
                    // A download of a document not checked out by this user becomes read-only only
                    // when checkout is not permitted.
                    if (!wDoc.IsOperationAllowed(IWEnumFileOperation.CanCheckout))
                    {
                        File.SetAttributes(wLocalDoc.FilePath, FileAttributes.ReadOnly);
                        Log.Info(wLocalDoc.FilePath + " is not checked out by me and can't be checked out (download), it will be marked as readonly.");
                    }
                }
                else if (!wDoc.IsCheckedOut && !FileUtil.IsInUse(wLocalDoc.FilePath))
                {//compare description & attribute
                    // The description in the file name, with the document number and version
                    // suffix handled by the helper, is compared to the current description; a
                    // mismatch deletes the file and clears FilePath so a copy under the new name
                    // is downloaded.
                    string old = FileUtil.GetDescriptionFromFileName(wLocalDoc.FilePath, String.Format("({0}.{1})", wDoc.DocNum, wDoc.VersionNumber));
                    string cur = FileUtil.GetReplacedString(wDoc.Description);
                    if (string.Compare(old, cur, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        File.SetAttributes(wLocalDoc.FilePath, FileAttributes.Normal);
                        FileUtil.DeleteFile(wLocalDoc.FilePath);
                        wLocalDoc.FilePath = string.Empty;
                        return false; //delete local file and download workround.
                    }
                }

                Log.Debug("return : the file " + wLocalDoc.FilePath + " has not been modified don't need to be re-downloaded");
            }
            else if(FileUtil.IsInUse(wLocalDoc.FilePath) || (!FileUtil.DeleteFile(wLocalDoc.FilePath)))//wLocalDoc.FilePath should be lowercase
			{
                // Outdated file: deletion is tried only when the file is not in use; when it is in
                // use or deletion fails, the document is queued in Open_Files2CloseAndReopen and
                // true is returned.
                IWObjects files2CloseAndReopen = ContextItems.ObjectByName(WCommandConstString.Open_Files2CloseAndReopen) as IWObjects;

                if (files2CloseAndReopen == null)
                {
                    files2CloseAndReopen = new WObjects();
                }

                files2CloseAndReopen.AddItem(wLocalDoc);
                // The queue is written back under the same name so that later documents in this
                // run add to it.
                ContextItems.Add(WCommandConstString.Open_Files2CloseAndReopen, files2CloseAndReopen);

                Log.TraceExit(string.Format("return : the server file {0} (lastWriteTimeUtc: {1}) is newer, the local file {2} is in use.", wDoc.ID, serverFileModifyDate, wLocalDoc.FilePath), 0);
                return true;
            }

            return false;//use wLocalDoc.FilePath
        }

        /// <summary>
        /// Handles a local profile for a different document at the target path. Returns true when
        /// the document numbers differ or the user cancels. Otherwise an unmodified file is deleted
        /// for overwrite, or a modified one is kept and updatedLocalFilePath gets a unique name.
        /// </summary>
        protected bool IsConflictAtAll(IWWeldaVoServer server,IWDocument wDoc, IWDocument wLocalDoc, out string updatedLocalFilePath)
        {
            updatedLocalFilePath = string.Empty;

            // Missing documents mean nothing to compare and no conflict.
            if ((wLocalDoc == null) || (wDoc == null))
            {
                return false;
            }

            // Different document numbers always stop the open, with a warning outside unit tests.
            if (wLocalDoc.DocNum != wDoc.DocNum)
            {
                //Search/Recent should not crash due to YL property not found.
                if (ContextItems.ObjectByName(WCommandConstString.UnitTest) == null)
                {
                    iwMessageBox.Show(
                        string.Format(LocalizableResources.W_LOCAL_MODIFIED_SERVER_NEWER, WDocumentManager.GetFormattedFileName(wLocalDoc, Options, IWEnumCaptionFormatType.FormatTypeID)),
                        LocalizableResources._WELDAVO_NORMAL,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                      );
                }

                Log.Error(String.Format("File {0} should not exist locally at {1} as {2}", wDoc.DocNum, wLocalDoc.FilePath, wLocalDoc.DocNum));
                return true;
            }

            // Old database, file is not modified
            if (WDocumentManager.IsWorkSiteFileModified(wLocalDoc, Options, false) == false)
            {
                // An unmodified local file is simply removed so that the download replaces it.
                Log.Debug(String.Format("local file {0} is older and it has not been changed, it will be replaced by the file from server.", wLocalDoc.FilePath));
                FileUtil.DeleteFile(wLocalDoc.FilePath);
            }
            else
            {
                //Search/Recent should not crash due to YL property not found.
                DialogResult result = DialogResult.OK;
                // Unit-test runs take the OK path without asking.
                if (ContextItems.ObjectByName(WCommandConstString.UnitTest) == null)
                {
                    result = iwMessageBox.Show(
                    string.Format(LocalizableResources.Q_OPEN_PREVIOUS_VER_MODIFIED, WDocumentManager.GetFormattedFileName(wLocalDoc, Options, IWEnumCaptionFormatType.FormatTypeID)),
                    LocalizableResources._WELDAVO_NORMAL,
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question
                    );
                }

                // On OK the modified file is kept and the server copy goes to a unique name next
                // to it.
                if (result == DialogResult.OK)
                {
                    //Download the server copy to fileName + {Doc#}.{#Version}
                    string newFilePath = FileUtil.GetUniqueFileName(wLocalDoc.FilePath);

                    Log.Debug(String.Format("local file {0} has been changed, the selected file will be downloaded to {1}.", wLocalDoc.FilePath, newFilePath));
                    updatedLocalFilePath = newFilePath;
                }
                else
                {
                    // Cancel keeps the local file and stops opening this document.
                    Log.TraceExit(0);
                    return true; //not updated
                }
            }

            Log.TraceExit(0);
            return false;
        }

        /// <summary>
        /// Runs the audit command for one document with a context holding the document, the current
        /// process name, the view action type and this command's UnitTest value. Any context the
        /// audit command had before is restored afterwards.
        /// </summary>
        private void RecordViewHistory(IWCommand docAuditCmd, IWDocument document)
        {
            if (docAuditCmd == null)
            {
                throw new ArgumentNullException("docAuditCmd");
            }

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Saved so that reusing the audit command elsewhere still finds its own context after
            // this run.
            IWContextItems backUpContextItems = docAuditCmd.ContextItems;
            object unitTest = ContextItems?.ObjectByName(WCommandConstString.UnitTest);

            // UnitTest is passed on so that the audit command stays silent in unit-test runs.
            WContextItems contextItems = new WContextItems()
            {
                { WCommandConstString.SelectedWObject, document },
                { "ApplicationName", System.Diagnostics.Process.GetCurrentProcess().ProcessName },
                { WCommandConstString.AuditTrailType, IWDocumentHistoryType.iwActionView },
                { WCommandConstString.UnitTest, unitTest}
                
            };

            // The audit command's result is not checked; a failed audit does not stop the open.
            docAuditCmd.IsUIVisible = IsUIVisible;
            docAuditCmd.Initialize(contextItems);
            docAuditCmd.Execute();

            // When there was no earlier context, the audit command keeps the one built here.
            if (backUpContextItems != null)
            {
                docAuditCmd.Initialize(backUpContextItems);
            }
        }

        /// <summary>
        /// Non-documents yield an empty string, which ProcessSelectedFiles treats as a document
        /// without a path.
        /// </summary>
        private static string ConstructNgcFileUrl(IWObject wObject)
        {
            IWDocument wsDoc = wObject as IWDocument;
            if (wsDoc == null) return string.Empty;
            return InternalUtil.ConstructNgcFileUrl(wsDoc);
        }
    }
}
