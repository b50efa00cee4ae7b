/*
 * Synchronizes checked-out documents back to the server one at a time through the inherited save
 * command, keeping each document open and checked out. Execute takes the selection from
 * GetSelectedObjects, then for every document resets the status and selection context items, lets
 * SyncDocument pick the version through PickFile and run the base save, and records the outcome by
 * document ID. Between documents of a multi-selection it calls InternalReset and restores the
 * original context items. When the run came from a CALLED_FROM_IWLNRL request, successes and
 * failures are then reported to the agent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.Common.Properties;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    public class WFileSyncCmd : WFileSaveCmd
    {
        #region " Public Interface Suppport Functionality "

        /// <summary>
        /// Sets identity and a multi-file selection, then applies the sync defaults through
        /// InternalReset so they hold before the first Execute.
        /// </summary>
        public WFileSyncCmd()
        {
            // Crosscheck Result 59262
            Name = "weldaVo.iwCommands.WFileSyncCmd";
            // Crosscheck Result 55792
            // Crosscheck Result 59263
            CommandType = IWCommandType.iwCommand;

            _oUtil = new Utilities();
            _fileUtil = new FileUtil();
            AcceptedContextItems = new ArrayList();
            ReturnedContextItems = new ArrayList();
            SelectionType = IWEnumSelectionType.iwManyFiles;
            InternalReset();
        }

        /// <summary>
        /// InternalReset
        /// </summary>
        protected void InternalReset()
        {
            // Restores the base defaults first, then overrides them: documents stay open and
            // checked out after saving, and the file lock is read-only. Execute calls this between
            // documents, so these two settings are applied again each time.
            base.InternalReset();
            SaveDisposition = IWEnumSaveDisposition.iwKeepOpenKeepCheckout;
            LockOption = IWEnumFileLockOption.iwReadOnly;
        }

        /// <summary>
        /// Execute
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            try
            {
                object ctx = null;
                // Copy of the incoming context items, taken before anything is added or removed;
                // after each document of a multi-selection the context is replaced with it, so
                // every document starts from the caller's items.
                WContextItems retainedCIs = new WContextItems();
                retainedCIs.Append(this.ContextItems);

                // Returns 1 for a user abort and -1 for an empty selection, which Execute passes
                // straight back without raising events.
                long lRetCode = GetSelectedObjects(out IWWeldaVoServer selectedServer, out IWObjects selDocIDs);
                if (lRetCode != 0)
                {
                    return lRetCode;
                }
                weldaVoServer = selectedServer;

                //Cross check 58228
                ContextItems.ObjectByName(Constants.ContextItemNames.CALLED_FROM_IWLNRL).ToBoolean(out bool bCalledFromIwlnrl);

                // When the flag read into bCalledFromIwlnrl is true, the base save is told through
                // the context not to show a wait cursor.
                if (bCalledFromIwlnrl)
                {
                    ContextItems.Add(Constants.ContextItemNames.SHOW_WAIT_CURSOR, false);
                }

                //Commit documents one by one, and report success ones.
                Dictionary<string, IWDocument> succeededOnes = new Dictionary<string, IWDocument>();
                // Both maps are keyed by object ID, so an ID that appears twice in the selection
                // makes Dictionary.Add throw and ends in the general catch. Succeeded entries hold
                // the document to report; failed ones pair it, possibly null, with the reason
                // text.
                Dictionary<string, Tuple<IWDocument, string>> failedOnes = new Dictionary<string, Tuple<IWDocument, string>>();
                for (int i = 0; i < selDocIDs.Count; i++)
                {
                    // Each pass starts from a pending status because the status left by the
                    // previous document would otherwise steer the base save and the checks that
                    // follow.
                    IWObject wObj = selDocIDs.Item(i);
                    //Resetting IWCommandExecuteStatus to initial state, as the returned status of previous document's may have impact on current.
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandPending;
                    //ProcessObject() call will eventually check SelectedWObjects and SelectedWObject contexts: reset them before invoke for each item.
                    ContextItems.RemoveByName(Constants.ContextItemNames.REANDER_SELECTED_WOBJ);
                    ContextItems.RemoveByName(Constants.ContextItemNames.REANDER_SELECTED_WOBJS);
                    ContextItems.RemoveByName(Constants.ContextItemNames.REANDER_UPDATED_DOCUMENT);
                    // The current object is published as the single selected object, after the
                    // stale selection and updated-document items are removed; SyncDocument falls
                    // back to it when no updated document comes back.
                    ContextItems.Add(Constants.ContextItemNames.REANDER_SELECTED_WOBJ, wObj);

                    lRetCode = SyncDocument(wObj, bCalledFromIwlnrl, out IWDocument wdoc, out string errorReason);
                    if (lRetCode == 0)
                    {
                        succeededOnes.Add(wObj.ID, wdoc);
                    }
                    else
                    {
                        failedOnes.Add(wObj.ID, new Tuple<IWDocument, string>(wdoc, errorReason));
                        // An offline server stops the loop, so the remaining documents are neither
                        // synced nor reported.
                        if (CommandExecuteStatus == IWCommandExecuteStatus.iwServerOffline)
                        {
                            break;
                        }
                    }
                    // Cross check 95642
                    if (selDocIDs.Count > 1)
                    {
                        //Clear up basic command context items.
                        InternalReset();
                        //Recover other context items from parameter.
                        ContextItems.Replace(retainedCIs); //Cross check 95589
                    }
                }
                // Agent reporting happens only for CALLED_FROM_IWLNRL requests; other callers only
                // get the events raised below.
                if (bCalledFromIwlnrl)
                {
                    if (succeededOnes.Count > 0)
                    {
                        List<WIPCActivityResultDetail> results = new List<WIPCActivityResultDetail>();
                        foreach (var doc in succeededOnes)
                        {
                            WIPCActivityResultDetail result = new WIPCActivityResultDetail() { ItemId = doc.Key };
                            // A null document means the fallback in SyncDocument found no
                            // IWDocument; the entry is then described from partial info fetched by
                            // ID, such as "#123v2<DB>", and has no link.
                            if (doc.Value != null)
                            {
                                result.ItemDescription = string.Format("{0}.{1}", doc.Value.Description, doc.Value.DocExtension);
                                result.ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(doc.Value, false);
                                result.ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, doc.Value.workspace_name);
                            }
                            else
                            {
                                IWDocument wdocPart = WDocumentManager.GetPartialDocumentInfoFromID(doc.Key);
                                result.ItemDescription = string.Format("#{0}v{1}<{2}>", wdocPart.DocNum, wdocPart.VersionNumber, wdocPart.Database);
                            }
                            results.Add(result);
                        }
                        // Successes are reported under SaveCloseDocument, with the single-item
                        // text for one and the counted text for more.
                        WAgentCommunicator.ActivityEnd(WIPCActivityType.SaveCloseDocument,
                            succeededOnes.Count == 1 ?
                            LocalizableResources.IDS_ACTIVITY_SYNC_COMPLETE_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_SYNC_COMPLETE, succeededOnes.Count),
                            results.ToArray());
                    }
                    if (failedOnes.Count > 0)
                    {
                        List<WIPCActivityErrorDetail> errors = new List<WIPCActivityErrorDetail>();
                        foreach (var doc in failedOnes)
                        {
                            WIPCActivityErrorDetail error = new WIPCActivityErrorDetail() { ItemId = doc.Key, ErrorDescription = doc.Value.Item2 };
                            // A failure before a document with a checkout path was picked carries
                            // a null document, so it also gets the "#number v version <database>"
                            // description from its ID.
                            if (doc.Value.Item1 != null)
                            {
                                error.ItemDescription = string.Format("{0}.{1}", doc.Value.Item1.Description, doc.Value.Item1.DocExtension);
                                error.ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(doc.Value.Item1, false);
                                error.ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, doc.Value.Item1.workspace_name);
                            }
                            else
                            {
                                IWDocument wdocPart = WDocumentManager.GetPartialDocumentInfoFromID(doc.Key); 
                                error.ItemDescription = string.Format("#{0}v{1}<{2}>", wdocPart.DocNum, wdocPart.VersionNumber, wdocPart.Database);
                            }
                            errors.Add(error);
                        }
                        // Failures are sent together under SaveCloseAllDocuments, each with its
                        // own reason; that reason is empty for failures other than those
                        // SyncDocument names.
                        WAgentCommunicator.ActivityError(WIPCActivityType.SaveCloseAllDocuments,
                            failedOnes.Count == 1 ?
                            LocalizableResources.IDS_ACTIVITY_SYNC_FAILED_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_SYNC_FAILED, failedOnes.Count),
                            errors.ToArray());
                    }
                }

                // An offline outcome raises ExecuteSucceeded and still returns -1.
                if (CommandExecuteStatus == IWCommandExecuteStatus.iwServerOffline)
                {
                    IWEnumCallbackStatusType outCallbackStatus = IWEnumCallbackStatusType.iwFalse;
                    Fire_ExecuteSucceeded(ref ctx, ref outCallbackStatus);
                    Log.TraceExit("return -1: reason : no connection.");
                    return -1;
                }
                else //Old behavior to keep.
                {
                    // Otherwise the status left after the loop decides whether ExecuteSucceeded is
                    // raised, and 0 is returned even when some documents failed.
                    if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandSucceeded)
                    {
                        IWEnumCallbackStatusType outCallbackStatus = IWEnumCallbackStatusType.iwFalse;
                        Fire_ExecuteSucceeded(ref ctx, ref outCallbackStatus);
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwFalse;
                // Web errors are handed to the shared handler and return -1 without raising
                // ExecuteFailed.
                Utilities.CheckWebException(ex, this, ref enumStatus);
                Log.TraceExit();
                return -1;
            }
            catch (Exception ex)
            {
                // Other exceptions are logged, mark the command failed, raise ExecuteFailed and
                // show an error box only when UI is visible and no UNIT_TEST item is present.
                WProdCloudLog.PublishException(ExceptionType.ExceptionContext, ex, ToString());
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandFailed;
                IWEnumCallbackStatusType outCallbackStatus = IWEnumCallbackStatusType.iwFalse;
                object outCtx = null;
                Fire_ExecuteFailed(ex, ref outCtx, ref outCallbackStatus);
                if (IsUIVisible && ContextItems.ObjectByName(Constants.ContextItemNames.UNIT_TEST) == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, this.ToString());
                    }
                }
                Log.TraceExit();
                return -1;
            }
            Log.TraceExit();
            return 0;
        }

        //Cross check result 58216
        private long GetSelectedObjects(out IWWeldaVoServer server, out IWObjects selDocIDs)
        {
            Log.TraceEnter();
            // Cross check result 58232
            selDocIDs = Utilities.GetSelectedWObjects(this, out server);
            // An abort raises OnCancel and returns 1; an empty selection only sets
            // iwMissingContent and returns -1.
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwUserAborted)
            {
                Fire_OnCancel();
                Log.TraceExit("return 1, reason: login canceled.");
                return 1;
            }
            if (selDocIDs == null || selDocIDs.Count == 0)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                Log.TraceExit("return -1, reason: no document to check in");
                return -1;
            }
            Log.TraceExit();
            return 0;
        }

        //Cross check result 58220
        private long SyncDocument(IWObject docIDObj, bool backgroundMode, out IWDocument wdoc, out string errorDescription)
        {
            // Returns -1 with a named reason when no picked version has a checkout path or the
            // file is not checked out by this user on this device; otherwise returns the base
            // save's code. wdoc stays null only in the first of these cases.
            errorDescription = string.Empty;
            wdoc = null;

            IWEnumAttemptFileOperation op = IWEnumAttemptFileOperation.opSyncFile;
            IWDocument wRefDoc = PickFile(docIDObj, ref op);
            // A null pick and an empty checkout path are treated alike.
            if (string.IsNullOrEmpty(wRefDoc?.checkout_path))
            {
                errorDescription = LocalizableResources.IDS_ACTIVITY_ERROR_EMPTYCHECKOUTPATH;
                Log.TraceExit(errorDescription);
                return -1;
            }

            // The checkout path becomes the base command's FileFullName; the picked document
            // becomes its ServerDocument only after the checkout check passes.
            FileFullName = wRefDoc.checkout_path;
            wdoc = wRefDoc;
            if (!wRefDoc.IsDocumentCheckedOutByMeAtThisDevice)
            {
                errorDescription = LocalizableResources.IDS_ACTIVITY_ERROR_NOTCHECKOUTBYMEONTHISDEVICE;
                Log.TraceExit(errorDescription);
                return -1;
            }
            ServerDocument = wdoc;

            // Conflicts are ignored during sync, and the flag stays in the context afterwards
            // unless Execute restores the retained items.
            ContextItems.Add(Constants.ContextItemNames.IGNORE_DOC_CONFLICT, true);
            // In background mode the CALLED_FROM_IWLNRL item is removed only around base.Execute
            // and added back as true afterwards, so the base save runs without it while Execute's
            // own reporting still sees the request as one from IWLNRL.
            if (backgroundMode)
            {
                // Cross check result 99414
                ContextItems.RemoveByName(Constants.ContextItemNames.CALLED_FROM_IWLNRL);
            }
            long lRetCode = base.Execute();
            if (backgroundMode)
            {
                ContextItems.Add(Constants.ContextItemNames.CALLED_FROM_IWLNRL, true);
            }

            // Success needs both a zero code and a succeeded status; the updated document produced
            // by the base save is preferred for reporting.
            if (lRetCode == 0 && CommandExecuteStatus == IWCommandExecuteStatus.iwCommandSucceeded)
            {
                wdoc = ContextItems.ObjectByName(Constants.ContextItemNames.REANDER_UPDATED_DOCUMENT) as IWDocument;
                // The fallback uses the object Execute put in the context for this pass; both
                // paths return the same lRetCode.
                if (wdoc == null)
                {   //Use the document initiating the synchronization in case a new version has not been created on the server. Cross check 99405
                    wdoc = ContextItems.ObjectByName(Constants.ContextItemNames.REANDER_SELECTED_WOBJ) as IWDocument;
                    return lRetCode;
                }
            }
            else if (this.CommandExecuteStatus == IWCommandExecuteStatus.iwServerOffline)
            {
                // Only an offline server gets a reason here; other failures return with an empty
                // description.
                errorDescription = LocalizableResources.IDS_ACTIVITY_ERROR_SERVEROFFLINE;
            }
            return lRetCode;
        }

        /// <summary>
        /// PickFile
        /// </summary>
        //Cross check result 60565
        private IWDocument PickFile(IWObject wObj, ref IWEnumAttemptFileOperation op)
        {
            // The picker is set not to force the latest version and to skip version prompts; the
            // application name and integrated application come from context items, and a null
            // context yields nulls for both.
            IWPickFile fp = new InternalPickOnlineFile(this, wObj)
            {
                FileOperation = op,
                ApplicationName = ContextItems?.ObjectByName("ApplicationName") as string,
                IntegratedApplication = ContextItems?.ObjectByName("IntegratedApplication") as IWIntegratedApplication,
                AlwaysLatest = false,
                NoVersionPrompts = true,
                NoUITest = Utilities.GetCtx(ContextItems, "weldaVo.UnitTest"),
            };
            // Crosscheck Result 60572
            // Crosscheck Result 60573
            IWDocument wdoc = fp.GetPreferredVersion;
            // The picker may change the operation; the new value is passed back through the ref
            // parameter, and opNoAction marks the command as aborted by the user.
            op = fp.FileOperation;
            if (op == IWEnumAttemptFileOperation.opNoAction)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwUserAborted;
            }
            return wdoc;
        }
        #endregion " Public Interface Suppport Functionality "
    }
}
