/*
 * Fetches one or more selected server documents through the inherited open command, then records
 * which staged documents actually exist on disk. Execute resolves the selection through
 * GetSelectedFiles. When the context holds a true CALLED_FROM_IWLNRL flag, it wraps the base run
 * with agent messages: StartActivityNotification opens the activity and a progress counter,
 * OnSelectedDocumentProcssed advances that counter per processed document, and NotifyResult2Agent
 * sends the successes and errors. Both that report and DownloadedWDocs read the staged list that
 * the base run leaves in the REANDER_SELECTED_WOBJS context item.
 */
using System;

using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Utilities;
using weldaVo.Common.Properties;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Exposed to COM under the ProgId shown; with ClassInterfaceType.None no class interface is
    /// generated, so COM callers reach it only through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("4CFA3FBF-A39B-4425-B28B-FC9862D55097")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WFileDownloadCmd")]
    [DefaultMember("Name")]
    public class WFileDownloadCmd : WFileOpenCmd
    {
        //Crosscheck Result 59218
        #region "private/protected member"
        protected IWObjects _downloadedWDocs = null;

        /// <summary>
        /// Progress counter for the agent activity; only StartActivityNotification creates it, for
        /// CALLED_FROM_IWLNRL requests, and every use checks it for null first.
        /// </summary>
        protected WActivityCounter _aCounter = null;
        #endregion
        
        #region " Public Interface Suppport Functionality "

        /// <summary>
        /// Sets the command's identity, localized UI texts and defaults: many files may be selected
        /// and the default operation is opening the file.
        /// </summary>
        public WFileDownloadCmd()
        {
            // Crosscheck Result 56815
            Name = "weldaVo.iwCommands.WFileDownloadCmd";
            // Crosscheck Result 55839
            CommandType = IWCommandType.iwCommand;

            Description = LocalizableResources.S_WDOWNLOADCMD_DESCRIPTION;
            MenuText = LocalizableResources.S_WDOWNLOADCMD_MENUTEXT;
            Label = LocalizableResources.S_WDOWNLOADCMD_LABEL;
            // Crosscheck Result 73278
            Screentip = LocalizableResources.S_WDOWNLOADCMD_SCREENTIP;
            Supertip = LocalizableResources.S_WDOWNLOADCMD_SCREENTIP;
            iMageSize = IWEnumImageSize.SmallImage;
            _oUtil = new Utilities();
            _fileUtil = new FileUtil();
            SelectionType = IWEnumSelectionType.iwManyFiles;
            AcceptedContextItems = new ArrayList();
            ReturnedContextItems = new ArrayList();
            _downloadedWDocs = null;
            // Execute falls back to this same value when the operation has been set to
            // opNotConfigured.
            FileOperation = IWEnumAttemptFileOperation.opOpenFile;
            _aCounter = null;
        }

        /// <summary>
        /// Null until an Execute reaches the success branch; after that it holds only the staged
        /// documents whose local file exists, which may be none.
        /// </summary>
        public IWObjects DownloadedWDocs { get { return _downloadedWDocs; } }

        //Crosscheck Result 69915
        public override long Execute() // IWCommand interface function
        {
            // Returns 1 when nothing is selected or the user cancelled, -1 on any exception, the
            // base command's code when that code is non-zero or the server is offline, and 0
            // otherwise.
            Log.TraceEnter();
            // Later lookups such as CALLED_FROM_IWLNRL and UNIT_TEST call ObjectByName on this
            // collection, so an empty collection is supplied instead of null.
            if (ContextItems == null)
            {
                ContextItems = new WContextItems();
            }
            try
            {
                //Crosscheck Result 59180
                _downloadedWDocs = null;
                object ctx = null;
                // Status starts as pending; the selection helper and the base Execute move it on,
                // and every branch below reads the value they leave.
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandPending;
                IWEnumCallbackStatusType outCallbackStatus = IWEnumCallbackStatusType.iwFalse;
                //Crosscheck Result 59849
                if (FileOperation == IWEnumAttemptFileOperation.opNotConfigured)
                {
                    FileOperation = IWEnumAttemptFileOperation.opOpenFile;
                }
                // GetSelectedFiles has already set the status and raised OnCancel for an abort or
                // an empty selection, so this branch only has to stop.
                IWObjects selDocs = GetSelectedFiles();
                if (selDocs == null || selDocs.Count == 0)
                {
                    Log.TraceExit();
                    return 1;
                }

                bool bCalledFromIwlnrl = false;
                // The flag is read only when present and converted with Convert.ChangeType, so a
                // stored string "True" also counts as true.
                if (ContextItems.ObjectByName(Constants.ContextItemNames.CALLED_FROM_IWLNRL) != null)
                {
                    bCalledFromIwlnrl = (bool)Convert.ChangeType(ContextItems.ObjectByName(Constants.ContextItemNames.CALLED_FROM_IWLNRL), typeof(bool));
                }
                if (bCalledFromIwlnrl)
                { //Request from active document in use.
                    // Must run before base.Execute so that the counter exists when
                    // OnSelectedDocumentProcssed is called for each document.
                    StartActivityNotification(selDocs);
                }

                //Crosscheck Result 59634
                long retValue = base.Execute();

                // Reporting happens after the base run whatever its return code, so failed and
                // offline runs are reported as well.
                if (bCalledFromIwlnrl)
                { //It also counts the case of open in new location.
                    if (_aCounter != null)
                    {
                        // Completes the progress even when fewer documents were processed than
                        // were selected.
                        _aCounter.CountToEnd();
                    }
                    // Failures other than an offline server are reported with an empty reason.
                    string errorReason = string.Empty;
                    if (CommandExecuteStatus == IWCommandExecuteStatus.iwServerOffline)
                    {
                        errorReason = weldaVo.Common.Properties.LocalizableResources.IDS_ACTIVITY_ERROR_SERVEROFFLINE;
                    }
                    NotifyResult2Agent(errorReason, selDocs);
                }

                // A non-zero base code or an offline status ends here after raising
                // ExecuteSucceeded, and the base code is returned unchanged, so an offline run
                // with code 0 returns 0.
                if (retValue != 0 || CommandExecuteStatus == IWCommandExecuteStatus.iwServerOffline)
                {
                    Fire_ExecuteSucceeded(ref ctx, ref outCallbackStatus);
                    Log.TraceExit("return 0 : reason : no connection.");
                    return retValue;
                }

                // A callback cancel or an abort status left by the base run is normalized to
                // iwUserAborted before OnCancel is raised.
                if (outCallbackStatus == IWEnumCallbackStatusType.iwCancel ||
                    CommandExecuteStatus == IWCommandExecuteStatus.iwUserAborted)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwUserAborted;
                    Fire_OnCancel();
                    Log.TraceExit("status: IWEnumCallbackStatusType.iwCancel");
                    return 1;
                }

                // Any other final status, such as failed, falls through to return 0 without
                // raising ExecuteSucceeded.
                if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandSucceeded)
                {//Should only notify the staged documents in last step.
                    IWObjects SelectedWObjects = ContextItems.ObjectByName(Constants.ContextItemNames.REANDER_SELECTED_WOBJS) as IWObjects;
                    _downloadedWDocs = new WObjects();
                    // The type check looks at item 0 only, and the loop then casts every item to
                    // IWDocument.
                    if (SelectedWObjects != null && SelectedWObjects.Count > 0 && SelectedWObjects.Item(0) is IWDocument)
                    {
                        foreach (IWDocument wDoc in SelectedWObjects) 
                        //Crosscheck Result 59200
                        {
                            // A staged document counts as downloaded only if its FilePath exists;
                            // missing ones are left out here and reported as errors by
                            // NotifyResult2Agent.
                            if (IWorkFile.Exists(wDoc.FilePath))
                            {
                                _downloadedWDocs.AddItem(wDoc); //Should under open command tool window context or under iw task pane.
                                CFixMessage.FixMessageOnOpen(wDoc.FilePath);
                            }
                        }
                    }
                    //Cross check 58712
                    Fire_ExecuteSucceeded(ref ctx, ref outCallbackStatus);
                }
            }
            catch (System.Net.WebException ex)
            {
                IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwFalse;
                // Web errors go to the shared handler and return -1 without raising ExecuteFailed.
                Utilities.CheckWebException(ex, this, ref enumStatus);
                Log.TraceExit();
                return -1;
            }
            catch (Exception ex)
            {
                //Crosscheck Result 70328
                WProdCloudLog.PublishException(ExceptionType.ExceptionContext, ex, ToString());
                // Other exceptions are published to the cloud log, mark the command failed and
                // raise ExecuteFailed.
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandFailed;
                IWEnumCallbackStatusType outCallbackStatus = IWEnumCallbackStatusType.iwFalse;
                object outCtx = null;
                //Crosscheck Result 59446
                Fire_ExecuteFailed(ex, ref outCtx, ref outCallbackStatus);
                // The error box appears only when UI is visible and no UNIT_TEST context item is
                // present, so automated runs are not stopped by a dialog.
                if (IsUIVisible && ContextItems.ObjectByName(Constants.ContextItemNames.UNIT_TEST) == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, this.ToString());
                    }
                }
                //Crosscheck Result 59983
                Log.TraceExit();
                return -1;
            }
            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Builds two lists for the agent: staged documents present on disk become results, staged
        /// documents missing on disk become errors, and selected documents never staged also become
        /// errors. Example: three selected, two staged with only one file present, gives one result
        /// and two errors, so the single-complete and counted-failed texts are sent.
        /// </summary>
        protected virtual void NotifyResult2Agent(string reason, IWObjects originalSelDocs)
        {
            List<WIPCActivityResultDetail> results = new List<WIPCActivityResultDetail>();
            List<WIPCActivityErrorDetail> errors = new List<WIPCActivityErrorDetail>();
            IWObjects stagedDocs = ContextItems.ObjectByName(Constants.ContextItemNames.REANDER_SELECTED_WOBJS) as IWObjects;
            if (stagedDocs != null && stagedDocs.Count > 0 && stagedDocs.Item(0) is IWDocument)
            {
                foreach (IWDocument wDoc in stagedDocs)
                {
                    if (IWorkFile.Exists(wDoc.FilePath))
                    {
                        // The result link is the document's IWL with a verb=WShellFileOpenCmd
                        // parameter appended after a double ampersand.
                        results.Add(new WIPCActivityResultDetail
                        {
                            ItemId = wDoc.ID,
                            ItemDescription = string.Format("{0}.{1}", wDoc.Description, wDoc.DocExtension),
                            ItemLink = string.Format("{0}&&verb=WShellFileOpenCmd", wDoc.IWL),
                            ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wDoc.workspace_name)
                        });
                        // Only documents confirmed on disk get the profile backup check.
                        PatchNonIntegratedDocument(wDoc);
                    }
                    else
                    {
                        // Missing files get an HTTP link built from the document instead of the
                        // IWL link, and carry the reason passed in.
                        errors.Add(new WIPCActivityErrorDetail
                        {
                            ItemId = wDoc.ID,
                            ItemDescription = string.Format("{0}.{1}", wDoc.Description, wDoc.DocExtension),
                            ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wDoc, false),
                            ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wDoc.workspace_name),
                            ErrorDescription = reason
                        });
                    }
                }
            }
            // Second pass finds selected items the base command never staged; originalSelDocs is
            // the non-empty selection Execute got from GetSelectedFiles.
            foreach (IWObject origSelDoc in originalSelDocs)
            {
                IWDocument origSelWDoc = origSelDoc as IWDocument;
                // A plain object that has a database, as a selection from an IWLNRL URL gives, is
                // resolved to partial document info by its ID; objects with neither type nor
                // database are skipped.
                if(origSelWDoc == null && !string.IsNullOrEmpty(origSelDoc.Database)) //Selection from iwnrl url.
                {
                    origSelWDoc = WDocumentManager.GetPartialDocumentInfoFromID(origSelDoc.ID);
                }
                if(origSelWDoc != null)
                {
                    bool bStagedAlready = false;
                    if (stagedDocs != null && stagedDocs.Count > 0 && stagedDocs.Item(0) is IWDocument)
                    {
                        foreach (IWDocument stagedWDoc in stagedDocs)
                        {
                            // A match needs an equal DocNum and a case-insensitively equal
                            // Database; the version number plays no part.
                            if (stagedWDoc.DocNum == origSelWDoc.DocNum && string.Compare(stagedWDoc.Database, origSelWDoc.Database, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                bStagedAlready = true;
                                break;
                            }
                        }
                    }
                    if (!bStagedAlready)
                    {
                        // Unstaged items have no file path or link, so the description is built
                        // from number, version and database, e.g. DocNum 123, version 2 and
                        // database DB give "#123v2<DB>".
                        errors.Add(new WIPCActivityErrorDetail
                        {
                            ItemId = origSelWDoc.ID,
                            ItemDescription = string.Format("#{0}v{1}<{2}>", origSelWDoc.DocNum, origSelWDoc.VersionNumber, origSelWDoc.Database),
                            ErrorDescription = reason
                        });
                    }
                }
            }
            // Each notifier sends nothing for an empty list, so a run where every file arrived
            // sends only ActivityEnd.
            NotifySucceedResults(results);
            NotifyErrors(errors);
        }

        /// <summary>
        /// Looks up the executable registered for the file's extension under the open verb; when
        /// one exists and is not an integrated executable, the document profile for that path is
        /// backed up.
        /// </summary>
        private void PatchNonIntegratedDocument(IWDocument wdoc)
        {
            string exe = FileUtil.GetExecFileAssociatedToExtension(System.IO.Path.GetExtension(wdoc.FilePath), "open", true);
            if (!string.IsNullOrEmpty(exe) && !_oUtil.IsIntegratedExecutable(exe))
            {
                WDocProfileManager.BackupDocumentProfile(wdoc.FilePath);
            }
        }


        /// <summary>
        /// The shared helper returns the selection and writes the server into _server; the status
        /// check right after it catches an abort left by the helper.
        /// </summary>
        protected virtual IWObjects GetSelectedFiles()
        {
            // Crosscheck Result 59229
            IWObjects selObjs = Utilities.GetSelectedWObjects(this, out _server);
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwUserAborted)
            {
                Fire_OnCancel();
                return null;
            }
            // An empty selection sets iwMissingContent and raises OnCancel; both failure cases
            // return null, which Execute turns into a return of 1.
            if (selObjs == null || selObjs.Count == 0)
            {
                // ResultCrosscheck 60169
                CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                Log.TraceExit("status: IWCommandExecuteStatus.iwMissingContent");
                Fire_OnCancel();
                return null;
            }
            return selObjs;
        }

        /// <summary>
        /// Called by the base command for each processed document; it only advances progress when
        /// an activity counter exists.
        /// </summary>
        protected override void OnSelectedDocumentProcssed(IWObject wObj)
        {
            if (_aCounter != null)
            {
                _aCounter.Count();
            }
        }

        protected virtual void StartActivityNotification(IWObjects selDocs)
        {
            // Nothing is started for an empty selection; otherwise the DownloadDocuments activity
            // begins with a message carrying the selected count, and a counter is sized to that
            // same count.
            if (selDocs != null && selDocs.Count > 0)
            {
                //Start
                WAgentCommunicator.ActivityBegin(WIPCActivityType.DownloadDocuments,
                    string.Format(LocalizableResources.IDS_ACTIVITY_DOWNLOAD_REQUEST, selDocs.Count));

                //Progress
                _aCounter = new WActivityCounter(WIPCActivityType.DownloadDocuments, selDocs.Count);
                // Activated right after construction; Execute closes it with CountToEnd after the
                // base run.
                _aCounter.Activate();
            }
        }

        private void NotifySucceedResults(List<WIPCActivityResultDetail> results)
        {
            // One result uses the single-item text and more use the counted text, e.g. four
            // results give the complete message formatted with 4.
            if (results?.Count > 0)
            {
                WAgentCommunicator.ActivityEnd(WIPCActivityType.DownloadDocuments,
                    results.Count == 1 ?
                    LocalizableResources.IDS_ACTIVITY_DOWNLOAD_COMPLETE_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_DOWNLOAD_COMPLETE, results.Count),
                    results.ToArray());
            }
        }

        private void NotifyErrors(List<WIPCActivityErrorDetail> errors)
        {
            // Errors follow the same rule with the failed texts; an empty or null list sends no
            // ActivityError.
            if (errors?.Count > 0)
            {
                WAgentCommunicator.ActivityError(WIPCActivityType.DownloadDocuments,
                    errors.Count == 1 ?
                    LocalizableResources.IDS_ACTIVITY_DOWNLOAD_FAILED_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_DOWNLOAD_FAILED, errors.Count),
                    errors.ToArray());
            }
        }

        #endregion " Public Interface Suppport Functionality "
    }
}
