/*
 * Unlocks one checked-out document on its document server and updates the local copy's profile to
 * match. Execute first resolves the document through GetFileFullNamePreProcess, then connects
 * through the server manager and refreshes the document with GetServerDoc. It then checks that
 * unlocking is allowed, runs the conflict check, and finally calls UnlockDocumentNoConflict. The
 * _wCheckedoutDoc field carries the document between these steps and can be replaced along the
 * way. When the weldaVo.CalledFromIwlnrl context item is true, the outcome is also reported to the
 * agent. Retry statuses from failure callbacks restart the whole sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Log = weldaVo.Utilities.Log;
using Path = System.IO.Path;

namespace weldaVo.iwCommands
{
	[ClassInterface(ClassInterfaceType.None), ComVisible(true), Guid("E7410F3F-0CF0-48C4-8767-3BCD52354249"), ProgId("weldaVo.iwCommands.WUnlockCmd"), System.Reflection.DefaultMember("Name")]
    public class WUnlockCmd : WBaseCommand
    {
        /// <summary>
        /// Helper that finds the checked-out file from the context items and opens the local file
        /// picker when no file can be resolved.
        /// </summary>
        private readonly Utilities _oUtil;
       
        /// <summary>
        /// Both lists are filled once in the constructor by InitContextItemsHelper.
        /// </summary>
        private readonly ArrayList _acceptedContextItems;
        private readonly ArrayList _returnedContextItems;

        /// <summary>
        /// Document being unlocked. GetFileFullNamePreProcess sets it and GetServerDoc may replace
        /// it; every later step reads it.
        /// </summary>
        protected IWDocument _wCheckedoutDoc;
        
        /// <summary>
        /// Connection for the current pass. UnlockDocumentNoConflict calls the REST unlock through
        /// it, so it must be set before that method runs.
        /// </summary>
        private IWWeldaVoServer _server;
        protected IWServerMgr _serverMgr;

        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public WUnlockCmd()
        {
            // Set default name (should match string entry in CommandTable element) 
            Name = "weldaVo.iwCommands.WUnlockCmd";

            // Set supported command types : Http
            CommandType = IWCommandType.iwCmdTpHttp;

            // Utility class
            _oUtil = new Utilities();

            _wCheckedoutDoc = null;

            _acceptedContextItems = new ArrayList();
            _returnedContextItems = new ArrayList();

            _server = null;

            // Init context items
            InitContextItemsHelper();

            _serverMgr = WServerMgr.Instance;
        }

        #endregion

        /// <summary>
        /// Returns 0 after a successful unlock and 1 when preprocessing was canceled. Returns -1
        /// for a missing file, no connection, no server document, a disallowed unlock, a conflict,
        /// a failed unlock or an exception.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            long result;
            // The loop exists only so a retry status from an exception callback can restart the
            // whole sequence with continue; every other path returns or breaks.
            while (true)
            {
                // Clears the previous pass's document and connection so a retried pass starts from
                // nothing.
                _wCheckedoutDoc = null;

                _server = null;

                //Log the input parameters
                base.Execute();

                try
                {
                    // Set execute status
                    CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusRunning;

                    IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwCallBkStatusSuccess;
                    // These flags go into the shared context before connecting, so
                    // Connect2DocServer, which receives ContextItems, sees them.
                    ContextItems.Add("weldaVo.AlwaysLatestVersion", false);
                    ContextItems.Add("weldaVo.NoVersionPrompts", true);

				   result = GetFileFullNamePreProcess();
				   if (result == 1)
                    {
                        // Set execute status
                        CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusCanceled;
                        Log.Warn("Missing checked out document.");
                        Log.TraceExit("return 1 : reason : Canceled.");
                        return 1;
                    }

                    if (result == -1)
                    {
                        // Set execute status
                        CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusError;
                        Log.Warn("Missing checked out document.");
                        Log.TraceExit("return -1 : reason : no file was specified.");
                        return -1;
                    }

					// The connection is picked from the resolved document and the context items; a
					// null result ends the command with -1.
					_server = _serverMgr.Connect2DocServer(_wCheckedoutDoc, ContextItems);
                    if (_server == null)
                    {
                        Log.TraceExit("return : -1, reason : no connection.");
                        return -1;
                    }

                    // GetServerDoc may replace _wCheckedoutDoc with the server's copy and fails
                    // only when no document remains.
                    if (!GetServerDoc())
                    {
                        Log.TraceExit("-1");
                        return -1;
                    }

                    var calledFromIwlnrl = false;
                    if (ContextItems.ObjectByName("weldaVo.CalledFromIwlnrl") != null)
                    {
                        // Any non-null value goes through Convert.ChangeType, so a string such as
                        // "True" also counts. An unconvertible value throws and ends up in the
                        // general catch below.
                        calledFromIwlnrl = (bool)Convert.ChangeType(ContextItems.ObjectByName("weldaVo.CalledFromIwlnrl"), typeof(bool));
                    }
                    
                    // A disallowed unlock returns -1 after the optional failure report, without
                    // running the conflict check or contacting the unlock endpoint.
                    if (!_wCheckedoutDoc.IsOperationAllowed(IWEnumFileOperation.iwOperationUnlock))
                    {
                        if (calledFromIwlnrl)
                            NotifyUnlockFailure(_wCheckedoutDoc);

                        Log.Info($"Unlock is not allowed for {_wCheckedoutDoc.ID} ({_wCheckedoutDoc.FilePath})");

						Log.TraceExit("-1");
                        return -1;
                    }

					// Copies link data from the local profile stored at the document's file path
					// onto the document before conflict checking and unlocking use it.
					_wCheckedoutDoc.InheritiMangeLink(WDocProfileManager.GetWDocumentFromPath(_wCheckedoutDoc.FilePath));

					result = CheckConflictResolution(ref statusType);
                    // A conflict returns -1, so the unlock is skipped and that -1 flows into the
                    // notification and the final return.
                    if (result == 0)
                    {
						result = UnlockDocumentNoConflict(ref statusType);
                    }

                    if (calledFromIwlnrl)
                    {
                        if (result == 0)
                        {
                            // On success UnlockDocumentNoConflict has stored the unlocked clone
                            // under weldaVo.UpdatedDocument, and that clone is what gets reported.
                            NotifyUnlockSucceeded(ContextItems.ObjectByName("weldaVo.UpdatedDocument") as IWDocument);
                        }
                        else
                        {
                            NotifyUnlockFailure(_wCheckedoutDoc);
                        }

                        // The offline listing request is sent after both success and failure.
                        WAgentCommunicator.SendOfflineListingRequest();
                    }
                }
                catch (System.Net.WebException ex)
                {
                    IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwCallBkStatusSuccess;
                    // CheckWebException decides the status; a retry status restarts the loop from
                    // the top, and any other status ends with -1.
                    Utilities.CheckWebException(ex, this, ref statusType, null, true);
                    // If call from within an appdomin, sets status to retry
                    if (statusType == IWEnumCallbackStatusType.iwCallBkStatusRetry)
                        continue;

                    Log.TraceExit("-1");
                    return -1;
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(WUnlockCmd));

					// Set execute status
					CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusFailed;

                    IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwCallBkStatusSuccess;
                    object context = null;
                    // The failure callback may answer with a retry status, which restarts the loop
                    // before any error box is shown.
                    Fire_ExecuteFailed(ex, ref context, ref statusType);
                    // If call from within an appdomin, sets status to retry
                    if (statusType == IWEnumCallbackStatusType.iwCallBkStatusRetry)
                        continue;

                    // The error box is suppressed whenever a weldaVo.UnitTest context item is
                    // present.
                    if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                    {
                        using (new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(ex, ToString(), null, true);
                        }
                    }
                    Log.TraceExit("-1");
                    return -1;
                }

                // Leaves the loop with the result of the last step run.
                break;
            }

            Log.TraceExit($"{result}");
            return result;
        }

        /// <summary>
        /// Reports one completed stable-unlock activity. The description joins description and
        /// extension, so "Memo" and "docx" give "Memo.docx". wdoc must not be null, since its
        /// fields are read directly.
        /// </summary>
        private static void NotifyUnlockSucceeded(IWDocument wdoc)
        {
            var resultDetails = new List<WIPCActivityResultDetail>();
            var detailItem = new WIPCActivityResultDetail
            {
                ItemId = wdoc.ID,
                ItemDescription = $"{wdoc.Description}.{wdoc.DocExtension}",
                ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wdoc, false),
                ItemAdditionalInfo = string.Format(Common.Properties.LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wdoc.workspace_name)
            };
            resultDetails.Add(detailItem);
            WAgentCommunicator.ActivityEnd(WIPCActivityType.eWActivityTypeStableUnlock,
                Common.Properties.LocalizableResources.IDS_ACTIVITY_UNLOCK_COMPLETE_SINGLE,
                resultDetails.ToArray());
        }

        /// <summary>
        /// Same detail shape as the success report, but sent as an activity error. errorDescription
        /// defaults to empty, and no caller in this file passes one.
        /// </summary>
        private static void NotifyUnlockFailure(IWDocument wdoc, string errorDescription = "")
        {
            var resultDetails = new List<WIPCActivityErrorDetail>();
            var detailItem = new WIPCActivityErrorDetail
            {
                ItemId = wdoc.ID,
                ItemDescription = $"{wdoc.Description}.{wdoc.DocExtension}",
                ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wdoc, false),
                ItemAdditionalInfo = string.Format(Common.Properties.LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wdoc.workspace_name),
                ErrorDescription = errorDescription
            };
            resultDetails.Add(detailItem);
            WAgentCommunicator.ActivityError(WIPCActivityType.eWActivityTypeStableUnlock,
                Common.Properties.LocalizableResources.IDS_ACTIVITY_UNLOCK_FAILED_SINGLE,
                resultDetails.ToArray());
        }

        private void InitContextItemsHelper()
        {
            // Preset accepted context items in the collection
            _acceptedContextItems.Add("weldaVo.SelectedWObject");

            // Preset returned context items in the collection
            _returnedContextItems.Add("weldaVo.UpdatedDocument");
        }

        /// <summary>
        /// Resolves the document from whatever the context yields. If neither a path nor a document
        /// came back, it falls back to weldaVo.OriginalDocument. A document alone supplies its
        /// FilePath, and a path alone loads the document from its profile. Returns 1 when canceled,
        /// -1 when neither a document nor a path is found, and otherwise 0.
        /// </summary>
        protected virtual long GetFileFullNamePreProcess()
        {

			Log.TraceEnter();

            // Method is polymorphic so that derived classes can override the default behaviour
            string getFileFullName = _oUtil.GetCheckedoutFileFromContextitems(this, out _wCheckedoutDoc, IWEnumAttemptFileOperation.iwAttemptFileOperationUnlock);

            if (string.IsNullOrEmpty(getFileFullName) && _wCheckedoutDoc == null)
            {
                _wCheckedoutDoc = ContextItems.ObjectByName("weldaVo.OriginalDocument") as WDocument;
            }
            else if (string.IsNullOrEmpty(getFileFullName) && _wCheckedoutDoc != null)
            {
                getFileFullName = _wCheckedoutDoc.FilePath;
            }
            else if (_wCheckedoutDoc == null && !string.IsNullOrEmpty(getFileFullName))
            {
                _wCheckedoutDoc = WDocProfileManager.GetWDocumentFromPath(getFileFullName);
            }

            if (_wCheckedoutDoc == null)
            {
                // The picker opens only when there is no path, or when the path has a directory
                // part and the file is missing. A bare name such as "report.docx" has an empty
                // directory name, so it skips the picker without an existence check.
                if (string.IsNullOrEmpty(getFileFullName) || (!string.IsNullOrEmpty(Path.GetDirectoryName(getFileFullName)) && !System.IO.File.Exists(getFileFullName)))
                {
                    getFileFullName = _oUtil.SelectLocalFile(this, SelectionType);
                }
            }

            // A canceled status, however it was set during the steps above, returns 1 before the
            // missing-file check.
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwXStatusCanceled)
            {
				Log.TraceExit("1");
				return 1;
            }

            if ((_wCheckedoutDoc == null && string.IsNullOrEmpty(getFileFullName)) || CommandExecuteStatus == IWCommandExecuteStatus.iwXStatusCanceled)
            {
                // The message needs visible UI and no weldaVo.UnitTest item; the error status and
                // -1 result apply either way.
                if ((IsUIVisible && CommandExecuteStatus != IWCommandExecuteStatus.iwXStatusCanceled && (ContextItems.ObjectByName("weldaVo.UnitTest") == null)))
                {
                    iwMessageBox.Show(string.Format(Common.Properties.LocalizableResources.E_MISSING_CONTEXTITEMS, "weldaVo.Local.FileFullName"));
                }

                // Set execute status
                CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusError;
                // Error: missing contextitems
                Log.Warn($"Missing context items: {"weldaVo.Local.FileFullName"}");
                Log.TraceExit($"-1");
                return -1;
            }

			// Returns 0 when a path was found even if no document was; GetServerDoc then fetches
			// the document from the server.
			Log.TraceExit($"0");
			return 0;
		}

        protected virtual bool GetServerDoc()
        {
            // Fetches from the server when there is no document or when IsLatest is -1; otherwise
            // the local document is kept as is.
            if (_wCheckedoutDoc == null || _wCheckedoutDoc.IsLatest == -1)
            {
                _wCheckedoutDoc = Utilities.GetWDocumentInfoFromServer(this, _wCheckedoutDoc);
            }

            if (_wCheckedoutDoc != null)
                return true;

            Log.Error("return : false, reason : unable to find checked out file.");
            return false;
        }

        /// <summary>
        /// This method checks if there are any conflicts between the local file and server file state
        /// </summary>
        /// <param name="statusType"></param>
        /// <returns></returns>
        protected virtual long CheckConflictResolution(ref IWEnumCallbackStatusType statusType)
        {
            // Skipped entirely when IgnoreDocumentConflict is true. Otherwise it runs
            // WConflictResolutionCmd on the document for the Unlock operation. Any resolution
            // other than NoConflict cancels with -1. A non-zero sub-command result or a missing
            // resolution item counts as no conflict.
            Log.TraceEnter();
            if (!IgnoreDocumentConflict())
            {
	            // module call
	            IWCommand conflictResolutionCmd = new WConflictResolutionCmd();
                // A fresh context, so the sub-command sees only the items added below and not this
                // command's context.
                WContextItems contextItems = new WContextItems();
                conflictResolutionCmd.Options = Options;
                conflictResolutionCmd.IsUIVisible = IsUIVisible;
                // The items are added after Initialize but to the same object, so they are in
                // place when Execute runs.
                conflictResolutionCmd.Initialize(contextItems);

                ((conflictResolutionCmd as WConflictResolutionCmd)).ServerDocument = _wCheckedoutDoc;
                contextItems.Add("weldaVo.SelectedWObject", _wCheckedoutDoc);
                contextItems.Add("weldaVo.SelectedCommand", IWEnumAttemptFileOperation.iwAttemptFileOperationUnlock);

                IEnumConflictResolution resolution = IEnumConflictResolution.NoConflict;

                if (conflictResolutionCmd.Execute() == 0)
                {
                    object resultObj = contextItems.ObjectByName("weldaVo.ConflictResolution");
                    if (resultObj != null)
                    {
                        resolution = (IEnumConflictResolution)Convert.ChangeType(resultObj, typeof(IEnumConflictResolution));
                    }
                }

                if (resolution != IEnumConflictResolution.NoConflict)
                {
                    string conflictReason = contextItems.ObjectByName("weldaVo.ConflictReason") as string;

					// Sets both the caller's status and the command status to cancel, which tells
					// the caller the unlock stopped on a conflict rather than failing.
					statusType = IWEnumCallbackStatusType.iwCallBkStatusCancel;
                    CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusCanceled;
                    Log.TraceExit($"-1; unlocking operation cancelled due to conflict: {resolution}, reason: {conflictReason}");
                    return -1;
                }
            }
            Log.TraceExit($"0");
            return 0;
        }

        protected virtual long UnlockDocumentNoConflict(ref IWEnumCallbackStatusType statusType)
        {
            Log.TraceEnter();
            // Works on a clone, so _wCheckedoutDoc stays unchanged; the clone is what gets
            // unlocked, saved and published.
            var newWdoc = _wCheckedoutDoc.Clone(); // new wDoc that will report it is locked before saving
            // Prefers New_CheckoutPath and falls back to checkout_path when it is null or empty.
            var destinationPath = !string.IsNullOrEmpty(_wCheckedoutDoc.New_CheckoutPath) ? _wCheckedoutDoc.New_CheckoutPath : _wCheckedoutDoc.checkout_path;
            // FileExists reports presence as 1; profile updates happen only when the local file
            // exists.
            if (FileUtil.FileExists(destinationPath) == 1)
            {
                // mark the document as having it's checkout in process, no need to update document server, done along with successfully unlocking
                newWdoc.InheritiMangeLink(WDocProfileManager.GetWDocumentFromPath(destinationPath));
                // The DocumentLocked mark is written to the local profile before the server call
                // and removed again once the unlock succeeds.
                newWdoc.AdditionalProperties.AddItem("DocumentLocked", "Y");
                WDocProfileManager.WriteDocumentProfile(newWdoc, destinationPath);
            }

            var result = -1;
            // The && short-circuits, so the server is contacted only when the clone reports it is
            // checked out; otherwise the result stays -1.
            if(newWdoc.IsCheckedOut && _server.RestAgency.DocumentAgent.UnlockDocument(newWdoc)) // unlock the document
            {
                if (FileUtil.FileExists(destinationPath) == 1)
                {
                    // remove the mark of the document as having been explicitly checked out
                    newWdoc.AdditionalProperties?.RemoveByName("ExplicitCheckout");
                    // remove the mark the document as having its checkout in process, no need to update document server, done with unlock itself
                    newWdoc.AdditionalProperties?.RemoveByName("DocumentLocked");
                    WDocProfileManager.WriteDocumentProfile(newWdoc, destinationPath);
                    // Rewrites the profile without the two marks and then restores it at the
                    // destination path.
                    WDocProfileManager.RestoreDocumentProfile(destinationPath, true);
					// The creation time is reset to now only when the file is not in use by
					// another process.
					if (!Utilities.IsFileInUse(destinationPath))
					{
						System.IO.File.SetCreationTimeUtc(destinationPath, System.DateTime.UtcNow);
					}
				}
                Log.Debug($"Unlock file {newWdoc.ID} successfully. ");
                object temp = null;
                // This returned item is what Execute reads for the success notification.
                ContextItems.Add("weldaVo.UpdatedDocument", newWdoc);
                statusType = IWEnumCallbackStatusType.iwCallBkStatusSuccess;
                CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusSucceded;
                Fire_ExecuteSucceeded(ref temp, ref statusType);

                result = 0;
            }
            else
            {
                // A server refusal or a document that is not checked out sets Failed and returns
                // -1.
                CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusFailed;
            }
            Log.TraceExit($"{result}");
            return result;
        }

        /// <summary>
        /// A missing weldaVo.IgnoreDocumentConflict item means false; otherwise the result is
        /// whatever the ToBoolean extension yields.
        /// </summary>
        private bool IgnoreDocumentConflict()
        {
            bool ignoreDocumentConflict = false;
            object ignoreDocumentConflictObj = ContextItems.ObjectByName("weldaVo.IgnoreDocumentConflict");
            if (ignoreDocumentConflictObj == null)
            {
                return false;
            }
            ignoreDocumentConflictObj.ToBoolean(out ignoreDocumentConflict);
            return ignoreDocumentConflict;
        }
    }
}
