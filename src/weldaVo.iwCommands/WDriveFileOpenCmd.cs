/*
 * Opens a Drive file by picking which version of the selected document to use and returning a
 * local path for it, downloading it when needed. Execute checks that a Drive document is available
 * and clears old context entries. It then calls GetFinalFile to choose the version and
 * GetDownloadedDriveFilePath to produce the path. A non-empty path is placed in ContextItems under
 * "weldaVo.Open.DownloadedFileFullNames" and success is fired; an empty path fires cancel or
 * failure, depending on CommandExecuteStatus. FileOperation, CommandExecuteStatus, _server and the
 * IgnoreInUseFile context item are state that these helpers read and change as they run.
 */
using System;
using System.Collections;
using System.Net;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /* 
        *  This CMD class is invoked when the user tries to open a Drive file.
        * At times, there are multiple versions for the same Drive file and this
        * command class takes care of deciding which of these versions need to be
        * opened.
        */
    public class WDriveFileOpenCmd : WFileOpenCmd
    {
        public WDriveFileOpenCmd() : base()
        {
            Name = "weldaVo.iwCommands.WDriveFileOpenCmd";
            SelectionType = weldaVo.IWInterfaces.IWEnumSelectionType.imSELECTION_TYPE_FILE;
        }

        /// <summary>
        /// Set by the caller, or filled in by GetValidDriveDocument from the SelectedWObject
        /// context item when it is still null at Execute.
        /// </summary>
        public IWDriveDocument DriveDocument { get; set; }

        public override long Execute()
        {
            Log.TraceEnter();

            long result = RESULT_FAIL;
            try
            {
                // This must run before InitializeContextItems, because it may read
                // SelectedWObject, which InitializeContextItems then removes.
                if (!GetValidDriveDocument())
                {
                    Log.TraceExit();
                    return RESULT_FAIL;
                }

                InitializeContextItems();

                // An empty result covers both "no version chosen" and "download failed or
                // conflicted"; CommandExecuteStatus is what tells a cancel apart from a failure
                // below.
                string openFullFilePath = ProcessSelectedFile();

                if (string.IsNullOrEmpty(openFullFilePath))
                {

                    // The user-cancel status can be set by GetLatestVersion for an overwrite
                    // attempt, so that case is reported as a cancel rather than a failure.
                    if (CommandExecuteStatus == IWCommandExecuteStatus.imCommandUserCancel)
                    {
                        Fire_OnCancel();
                        result = 1L;
                    }
                    else
                    {

                        IWEnumCallbackStatusType cbCancel = IWEnumCallbackStatusType.imCbNoCancel;
                        object wrkDir = null;
                        Fire_ExecuteFailed(null, ref wrkDir, ref cbCancel);
                        result = RESULT_FAIL;
                    }
                }
                else
                {
                    // The path is always stored as a one-element list under this key;
                    // InitializeContextItems removed any earlier entry before this Add.
                    ArrayList selFilePaths = new ArrayList { openFullFilePath };
                    ContextItems.Add("weldaVo.Open.DownloadedFileFullNames", selFilePaths);

                    IWEnumCallbackStatusType cbCancel = IWEnumCallbackStatusType.imCbNoCancel;
                    CommandExecuteStatus = IWCommandExecuteStatus.imCommandSuccess;
                    Fire_ExecuteSucceeded(ref cbCancel);
                    result = RESULT_SUCCESS;
                }
            }
            catch (WebException wex)
            {
                // Network errors get their own handling; any other exception is passed to
                // CheckCommonException, and both paths return RESULT_FAIL.
                CheckWebException(wex);
                Log.TraceExit();
                return RESULT_FAIL;
            }
            catch (Exception e)
            {
                CheckCommonException(e);
                Log.TraceExit();
                return RESULT_FAIL;
            }

            Log.TraceExit();
            return result;
        }

        /* return: the full file path of the file to be opened or "" if no file to be opened */
        private string ProcessSelectedFile()
        {
            // A null document means no version was chosen, and Execute then treats the result as a
            // cancel or a failure.
            IWDocument finalWDoc = GetFinalFile();
            if (finalWDoc == null)
            {
                return string.Empty;
            }

            return GetDownloadedDriveFilePath(finalWDoc);
        }

        /* (0) final selected file determination */
        protected IWDocument GetFinalFile()
        {
            // Tries a series of rules in a fixed order and stops at the first one that gives an
            // answer. These are: a copy checked out by me on this device, then a version picked
            // for view or edit, then the utility's checks, and last the utility's working-version
            // selection. FileOperation is written back only by the last two steps.
            Log.TraceEnter();

            IWDocument wSelDoc = DriveDocument.DriveProfile;
            if (wSelDoc == null)
            {
                Log.TraceExit();
                return null;
            }

            // This force each attempt to downloadd the drive item.
            wSelDoc.Hash = "";
            // The Drive file-type marker added here is what GetDownloadedDriveFilePath later
            // checks to choose the Drive download path over the generic one.
            wSelDoc.AdditionalProperties.AddItem(WConstants.AdditionalProperty_FileType, EnumFileType.imEnumFileTypeDrive.ToString());

            // A local copy is passed by ref to the utility calls, and only their result is stored
            // back into FileOperation.
            IWEnumAttemptFileOperation attemptedFileOp = FileOperation;
            // Start DRIVE cmd only
            IWDocument wLatestDoc = GetLatestVersion(ref wSelDoc, FileOperation);

            // The path returned through the out parameter is not used here; only the yes or no
            // answer decides whether the selected profile is returned as is.
            string checkedoutFullFilePath;
            if (HandleCheckedoutFile(wSelDoc, out checkedoutFullFilePath))
            {
                Log.TraceExit();
                return wSelDoc;
            }

            IWDocument returnedDoc;
            // A true result with a null document, for example a view attempt after
            // GetLatestVersion set wSelDoc to null, does not return and goes on to the later
            // checks.
            if (HandleVersionSpecific(wLatestDoc, wSelDoc, FileOperation, out returnedDoc))
            {
                if (returnedDoc != null)
                {
                    Log.TraceExit();
                    return returnedDoc;
                }
            }

            // When the utility declines the operation, null is returned and Execute then reports a
            // cancel or a failure.
            if (!_oUtil.ShouldHandleFileOperation(this, wLatestDoc, wSelDoc, FileOperation))
            {
                Log.TraceExit();
                return null;
            }

            IWDocument wCoDoc;
            // When this step handles the open, it may also change the attempted operation, so
            // FileOperation is updated before the checked-out copy is returned.
            if (_oUtil.HandleFileOpen4CheckedoutByMeAtThisDevice(this, wLatestDoc, wSelDoc, ref attemptedFileOp, out wCoDoc))
            {
                FileOperation = attemptedFileOp;
                // Start DRIVE cmd only
                Log.TraceExit();
                return wCoDoc;
            }

            // The last fallback, in which the utility picks between the selected and latest
            // versions and may adjust the operation.
            IWDocument finalWDoc = _oUtil.SelectWorkingVersion(this, wSelDoc, wLatestDoc, ref attemptedFileOp, false);
            FileOperation = attemptedFileOp;

            Log.TraceExit();
            return finalWDoc;
        }

        /// <summary>
        /// Only documents carrying the Drive file-type marker take the Drive route; others go to
        /// the generic GetDownloadedFilePath. For a Drive document, the order is: compute the ideal
        /// local path, return it at once if it is in use or current, check local conflicts, and ask
        /// whether an existing file must be re-downloaded. Only a document with the same ID as the
        /// Drive profile is downloaded through DriveDocument; other versions go to the generic
        /// download.
        /// </summary>
        private string GetDownloadedDriveFilePath(IWDocument wServerDoc)
        {
            if (wServerDoc == null)
            {
                return string.Empty;
            }

            // A document with no additional properties, or one whose file-type value is not the
            // Drive value, is handled as an ordinary server document.
            if (wServerDoc.AdditionalProperties?.Count == 0 ||
                wServerDoc.AdditionalProperties.ItemByName(WConstants.AdditionalProperty_FileType)?.Value != EnumFileType.imEnumFileTypeDrive.ToString())
            {
                return GetDownloadedFilePath(wServerDoc, true);
            }

            Log.TraceEnter();

            // An empty ideal path means no local location can be worked out, so nothing is opened.
            string idealFilePath = WDocumentManager.GetDocumentFullPath(wServerDoc, Options, false, true);
            if (string.IsNullOrEmpty(idealFilePath))
            {
                Log.TraceExit();
                return string.Empty;
            }

            if (string.IsNullOrEmpty(wServerDoc.FilePath))
            {
                wServerDoc.FilePath = idealFilePath;
            }

            // Return the idealfilepath if the current file is in use.
            if (Utilities.IsFileInUse(idealFilePath))
            {
                // A file that is already open is returned as is, without any download or conflict
                // check.
                Log.Info($"{idealFilePath} is in use.");
                Log.TraceExit();
                return idealFilePath;
            }

            // Need2DownloadFile is called only when the file exists, and its out value replaces
            // idealFilePath, so the path returned here comes from that call.
            if (FileUtil.FileExists(idealFilePath) == (int)(WEnumFileState.Normal) && !Need2DownloadFile(wServerDoc, out idealFilePath))
            {
                Log.TraceExit();
                return idealFilePath;
            }

            string usingLocalFilePath = idealFilePath;
            // This flag stays set through the conflict and existing-file checks. It is removed on
            // the conflict path and just before DownloadDriveFile, and the other early returns
            // leave it in ContextItems.
            ContextItems.Add(WCommandContextItemNames.IgnoreInUseFile, true);
            IWDocument localProfile;
            string localFileMsg;
            // usingLocalFilePath is passed as the ref path, which ValidateTargetPath may redirect,
            // while localFileMsg receives that method's out argument.
            if (DetectConflict4LocalFile(wServerDoc, ref usingLocalFilePath, out localProfile, out localFileMsg))
            {
                ContextItems.RemoveByName(WCommandContextItemNames.IgnoreInUseFile);
                Log.Info(string.Format("Unable to download file, detected conflict for file '{0}'. ", usingLocalFilePath));
                Log.TraceExit();
                return string.Empty;
            };

            bool bDownloadDoc = true;
            string downloadedFilePath;
            // A false answer with a non-empty out path returns that path; a false answer with an
            // empty one still goes on to the existence check below.
            if (!ShouldDownloadExistingFile(wServerDoc, idealFilePath, out downloadedFilePath))
            {
                bDownloadDoc = false;
                if (!string.IsNullOrEmpty(downloadedFilePath))
                {
                    Log.TraceExit();
                    return downloadedFilePath;
                }
            }

            if (string.IsNullOrEmpty(wServerDoc.FilePath))
            {
                wServerDoc.FilePath = idealFilePath;
            }

            if (!bDownloadDoc)
            {
                // A decision not to download is overturned when the possibly redirected local path
                // is empty or no file is there, so there is always something to open.
                if (string.IsNullOrEmpty(usingLocalFilePath) || FileUtil.FileExists(usingLocalFilePath) != (int)(WEnumFileState.Normal))
                {
                    bDownloadDoc = true;
                }
            }

            if (!bDownloadDoc)
            {
                Log.TraceExit();
                return idealFilePath;
            }

            // DownloadDriveFile downloads DriveDocument itself, so it is used only when the chosen
            // version is the Drive profile; a different version, for example one picked by
            // SelectWorkingVersion, uses the generic download.
            if (!DriveDocument.DriveProfile.HasSameID(wServerDoc))
            {
                string downloadedFilePath1 = GetDownloadedFilePath(wServerDoc, true);
                Log.TraceExit();
                return downloadedFilePath1;
            }

            ContextItems.RemoveByName(WCommandContextItemNames.IgnoreInUseFile);
            // The success path returns usingLocalFilePath, or idealFilePath when that is empty,
            // and a failed download gives an empty string.
            if (DownloadDriveFile(wServerDoc, usingLocalFilePath))
            {
                HandlePostDownloadedFile(wServerDoc.Server, wServerDoc, usingLocalFilePath);
                // The path the download went to is returned, which may be a redirected
                // usingLocalFilePath.
                return string.IsNullOrEmpty(usingLocalFilePath) ? idealFilePath : usingLocalFilePath;
            }

            return string.Empty;

        }

        /// <summary>
        /// When the path already holds a profile for a different document ID, it is replaced with a
        /// path computed from the Drive profile using a different final flag. When there is no
        /// profile or the ID matches, the path is returned unchanged.
        /// </summary>
        private string ValidateTargetPath(string idealFilePath, out IWDocument localProfile)
        {
            localProfile = WDocProfileManager.GetWDocumentFromPath(idealFilePath);
            if (localProfile != null)
            {
                if (string.Compare(localProfile.ID, DriveDocument.DriveProfile.ID, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    idealFilePath = WDocumentManager.GetDocumentFullPath(DriveDocument?.DriveProfile, Options, false, false);
                }
            }
            return idealFilePath;
        }

        /// <summary>
        /// Returns false when no file exists at the path. Otherwise the conflict check depends on
        /// the local profile: none, one matching wDocument's ID, or one for another document. The
        /// ref path may come back redirected by ValidateTargetPath.
        /// </summary>
        private bool DetectConflict4LocalFile(IWDocument wDocument, ref string idealFilePath, out IWDocument localProfile, out string usingLocalFilePath)
        {
            usingLocalFilePath = string.Empty;

            localProfile = null;

            if (FileUtil.FileExists(idealFilePath) != (int)WEnumFileState.Normal)
            {
                Log.TraceExit($"'{idealFilePath}' does not exist.");
                return false;
            }

            // localProfile still describes the file at the original path, even when the returned
            // path has been redirected.
            idealFilePath = ValidateTargetPath(idealFilePath, out localProfile);
            if (localProfile == null)
            {
                return DoesLocalFileHaveConflict(idealFilePath, wDocument, out usingLocalFilePath);
            }

            // On a matching ID, the server document takes on the local profile's link data and, if
            // it has no path, the local path before the conflict check.
            if (string.Compare(localProfile.ID, wDocument.ID, StringComparison.OrdinalIgnoreCase) == 0)
            {
                wDocument.InheritiMangeLink(localProfile);
                if (string.IsNullOrEmpty(wDocument.FilePath))
                {
                    wDocument.FilePath = idealFilePath;
                }

                bool allowDownload = true;
                return IsConflictweldaVoFile(wDocument.Server, wDocument, localProfile, out usingLocalFilePath, ref allowDownload);
            }

            // The local file belongs to a different document, so the general conflict check
            // decides.
            return IsConflictAtAll(wDocument.Server, wDocument, localProfile, out usingLocalFilePath);

        }

        /// <summary>
        /// An empty filePath falls back to driveDoc.FilePath. After a successful download, the
        /// document profile and timestamp are written for that path. A failed download writes
        /// nothing and returns false.
        /// </summary>
        private bool DownloadDriveFile(IWDocument driveDoc, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = driveDoc.FilePath;
            }

            // Write the workspace profile if this item is in a workspace
            if (driveDoc.Workspace != null && FileUtil.FileExists(filePath) == (int)(WEnumFileState.NotExist))
            {
                // The workspace profile is written only when the target file does not exist yet.
                WWorkspaceProfileManager.WriteWorkspaceProfile(driveDoc.Workspace);
            }

            // Get the drive file
            if (DriveDocument.DownloadFile(filePath, true))
            {
                // The update linke manager will actually update the link table of excel
                // So, we need to get it right after downloading the file
                if (driveDoc.content_type == "5" && !FileUtil.IsReadOnly(filePath))
                {
                    // Links are read from the file only for content_type "5" when the file is
                    // writable, and are stored on the document's additional properties.
                    WOLELinkManager updateLinkManager = new WOLELinkManager(driveDoc, filePath);
                    var links = updateLinkManager.GetLinksFromFile();

                    updateLinkManager.WDocument.AdditionalProperties.AddItem(WConstants.AdditionalProperty_weldaVoLink, links);
                }

                // The profile is written after the link properties are added, so the profile
                // includes them.
                WDocProfileManager.WriteDocumentProfile(driveDoc, filePath);
                _oUtil.SetFileTimeStamp(driveDoc, filePath, Utilities.imCreateTimeType.imCTNone);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Succeeds only when a Drive document is set, or can be cast from the SelectedWObject
        /// context item, and has a non-null DriveProfile; an object that is not an IWDriveDocument
        /// gives false.
        /// </summary>
        private bool GetValidDriveDocument()
        {
            if (DriveDocument == null)
            {
                DriveDocument = ContextItems.ObjectByName(WCommandContextItemNames.SelectedWObject) as IWDriveDocument;
            }
            var tempDriveDocument = DriveDocument;
            if (tempDriveDocument == null)
            {
                return false;
            }

            var driveProfile = tempDriveDocument.DriveProfile;
            if (driveProfile == null)
            {
                return false;
            }

            // The DocNum value is read and then discarded.
            _ = driveProfile.DocNum;
            return true;
        }

        /// <summary>
        /// Returns wSelDoc unchanged when it is already the latest, when no server is set, or when
        /// connecting fails or leaves the server online. Otherwise it fetches the latest version by
        /// ID, and that call also replaces the caller's wSelDoc through ref. It returns null if
        /// either result is null. For an overwrite attempt it returns the selected document and
        /// sets the user-cancel status.
        /// </summary>
        private IWDocument GetLatestVersion(ref IWDocument wSelDoc, IWEnumAttemptFileOperation op)
        {
            if (wSelDoc.IsLatest == 1)
            {
                return wSelDoc;
            }

            _server = DriveDocument.DriveProfile.Server;
            if (_server == null)
            {
                return wSelDoc;
            }

            // The snap-connect step is tried only when the server is reachable and not offline; an
            // unreachable or offline server goes straight to the lookup by ID.
            if (_server.IsReachable && _server.IsConnected != IWEnumConnectionMode.imOFFLINE)
            {
                // When Online, drive file can only be open offline.
                if (Utilities.HandleSnapConnect(this, ref _server) != RESULT_SUCCESS ||
                     _server == null || _server.IsConnected == IWEnumConnectionMode.imONLINE)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.imCommandWarning;
                    Log.TraceExit("return : null, reason : no connection.");
                    return wSelDoc;
                }
            }

            // The out argument overwrites wSelDoc, so GetFinalFile continues with the document
            // returned here, which may be null.
            IWDocument latestWDoc = Utilities.GetLatestVersionById(this, _server, DriveDocument.DriveProfile, out wSelDoc);
            if (latestWDoc == null || wSelDoc == null)
            {
                return null;
            }

            if (op == IWEnumAttemptFileOperation.imAttemptFileOverwrite)
            {
                // Start DRIVE cmd only
                CommandExecuteStatus = IWCommandExecuteStatus.imCommandUserCancel;
                return wSelDoc;
            }
            return latestWDoc;
        }

        /// <summary>
        /// Returns true only for a profile checked out by me on this device, reached through a
        /// reachable server, with checkout info filled in first if it is missing.
        /// </summary>
        private bool HandleCheckedoutFile(IWDocument wProfile, out string outPath)
        {
            bool handled = false;
            outPath = string.Empty;

            if (wProfile != null && wProfile.IsCheckedOut)
            {
                // _server is replaced here and used right after for the reachability test.
                _server = _serverMgr.Connect2DocServer(wProfile, ContextItems);

                if (Utilities.IsDocumentCheckedOutByMe(wProfile) && _server.IsReachable)
                {
                    GetMissedCheckoutInfo(ref wProfile);

                    if (Utilities.IsDocumentCheckedOutByMeAtThisDevice(wProfile))
                    {
                        // A new checkout path is preferred over the older checkout_path when both
                        // exist.
                        outPath = wProfile.New_CheckoutPath ?? wProfile.checkout_path;
                        handled = true;
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// View attempts get the selected version and edit or upload-current attempts get the
        /// latest. Any other operation returns false, leaving the choice to the later steps in
        /// GetFinalFile.
        /// </summary>
        private bool HandleVersionSpecific(IWDocument vLatestDoc, IWDocument wSelDoc,
                                              IWEnumAttemptFileOperation op,
                                              out IWDocument returnedDoc)
        {
            returnedDoc = null;
            if (op == IWEnumAttemptFileOperation.imAttemptFileOpenForView || op == IWEnumAttemptFileOperation.imAttemptFileOpenForViewL)
            {
                // Open specific version for view
                returnedDoc = wSelDoc;
                return true;
            }
            else if (op == IWEnumAttemptFileOperation.imAttemptFileOpenForEdit || op == IWEnumAttemptFileOperation.imAttemptFileOpenForUploadCurrent)
            {
                returnedDoc = vLatestDoc;
                return true;
            }

            return false;
        }

        /*  Handle the case where the file wasn't
         *  properly checked out in the profile:
         *  get the check out info from the server.
         */

        private void GetMissedCheckoutInfo(ref IWDocument wDoc)
        {
            // A null document falls back to the Drive profile. Because wDoc is passed by ref, the
            // caller's variable then points to that profile.
            if (wDoc == null)
            {
                wDoc = DriveDocument.DriveProfile;
            }

            if (wDoc == null)
            {
                return;
            }
            if (wDoc.IsCheckedOut)
            {
                // The server is queried only when a checked-out document lacks its checkout path
                // or location, and only if the connection ends up online; otherwise the document
                // is left as it is.
                if (string.IsNullOrEmpty(wDoc.checkout_path) || string.IsNullOrEmpty(wDoc.checkout_location))
                {
                    _server = wDoc.Server;
                    if (SnapConnect(ref _server) == RESULT_FAIL ||
                        _server.IsConnected != IWEnumConnectionMode.imONLINE)
                    {
                        return;
                    }

                    _server.RestAgency.DocumentAgent.UpdateDocumentCheckoutInfo(wDoc);
                }
            }
        }

        /// <summary>
        /// Creates ContextItems when missing and clears the selection and the previous result list,
        /// so the Add in Execute starts with no entry under that key.
        /// </summary>
        private void InitializeContextItems()
        {
            if (ContextItems == null)
            {
                ContextItems = new weldaVo.iwObjects.WContextItems();
            }

            ContextItems.RemoveByName(WCommandContextItemNames.SelectedWObject);
            ContextItems.RemoveByName("weldaVo.Open.DownloadedFileFullNames");
        }
    }
}
