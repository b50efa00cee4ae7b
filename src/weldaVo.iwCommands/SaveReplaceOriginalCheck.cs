/*
 * Decides what a replace-original save should do, by comparing a local copy of a document with its
 * server counterpart. It looks at modification state, checkout ownership, version numbers and edit
 * dates. CanSkipSave is a quick test for an unchanged local file that can be saved by replacing
 * the original. CanReplaceOriginal walks a full decision tree and can rewrite SaveDisposition, set
 * CommandExecuteStatus to cancelled, and ask the user through message boxes when UIVisible is set.
 * GetLatest caches the server's latest version in ServerLatestVer, using helpers from
 * BaseSaveFileCheck.
 */
using System;
using System.Net.NetworkInformation;
using System.Web.UI.WebControls;
using IWInterfaces = weldaVo.IWInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using iwObjects = weldaVo.iwObjects;
using weldaVo.Common.Properties;
using Com.weldaVo.iwCommandUtilities;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    public class SaveReplaceOriginalCheck: BaseSaveFileCheck, IWInterfaces.ISaveReplaceOriginalCheck
    {
        public SaveReplaceOriginalCheck()
        {
            // New instances default to replace-original, whereas CanReplaceOriginal also accepts
            // an undefined disposition as its starting point.
            SaveDisposition = IWEnumSaveDisposition.iwSaveReplaceOriginal;
        }

        public weldaVo.IWInterfaces.IWEnumSaveDisposition SaveDisposition { get; set; }
        public weldaVo.IWInterfaces.IWEnumFileLockOption LockOption { get; set;}
        public weldaVo.IWInterfaces.IWDocument LocalDocument { get; set; }
        public weldaVo.IWInterfaces.IWDocument ServerDocument { get; set; }
        public IWInterfaces.IWCommandExecuteStatus CommandExecuteStatus { get; protected set; }
        public bool? LocalFileModified { get; set; }
        /// <summary>
        /// With UIVisible false, both conflict prompts are skipped and their default answer No
        /// cancels the save.
        /// </summary>
        public bool UIVisible { get; set; } = false;
        /// <summary>
        /// Filled by GetLatest and passed back into GetLatestVersion on the next call.
        /// </summary>
        public weldaVo.IWInterfaces.IWDocument ServerLatestVer { get; set; }

        /// <summary>
        /// Returns true only when both documents are set, the local file is unmodified, the lock
        /// option is not unlock, the disposition is undefined or replace-original, and a file
        /// exists at FilePath, checkout_path or New_CheckoutPath. Unlike CanReplaceOriginal, it
        /// never changes SaveDisposition.
        /// </summary>
        public bool CanSkipSave()
        {
            if (LocalDocument == null || ServerDocument == null)
            {
                 return false;
            }
            if (IsLocalFileModified( LocalDocument, LocalFileModified ))
            {
                 return false;
            }
            if (LockOption == IWEnumFileLockOption.iwFileLockOptionUnlock)
            {
                 return false;
            }

            if (((SaveDisposition == IWEnumSaveDisposition.iwSaveDispositionUndefined) || (SaveDisposition == IWEnumSaveDisposition.iwSaveReplaceOriginal)))
            {
                if ( FileUtil.FileExists(LocalDocument.FilePath) == IWEnumBoolean.iwBoolTrue ||
                     FileUtil.FileExists(LocalDocument.checkout_path) == IWEnumBoolean.iwBoolTrue || 
                     FileUtil.FileExists(LocalDocument.New_CheckoutPath) == IWEnumBoolean.iwBoolTrue
                   )
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns true when the save should replace the original on the server, and in that case
        /// it usually forces SaveDisposition to replace-original. The exception is the branch that
        /// switches to a new version because check-in is not allowed. A false return can come with
        /// a new disposition (declared record) or with CommandExecuteStatus cancelled (user
        /// declined). Any disposition other than undefined, replace-original or
        /// replace-original-with-retention returns false straight away.
        /// </summary>
        public bool CanReplaceOriginal()
        {
            Log.TraceEnter();
            if (LocalDocument == null || ServerDocument == null)
            {
                Log.Warn("missing document object.");
                Log.TraceExit();
                return false;
            }

            if (SaveDisposition != IWEnumSaveDisposition.iwSaveDispositionUndefined
                && SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginal
                && SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginalCurrentFolderWithRetention)
            {
                Log.TraceExit(string.Format("Can't replace original {0}", ServerDocument.ID));
                return false;
            }

            // Set only on the branch for an unmodified local file, and it becomes the return value
            // at the end.
            bool shouldSkipSave = false;

            if (IsLocalFileModified(LocalDocument, LocalFileModified))
            {
                if (ServerDocument.IsDocumentCheckedOutByMe)
                {
                    // A declared document is not overwritten. An undefined disposition becomes
                    // new-version when the server allows that operation, and new-document
                    // otherwise, and the method returns false.
                    if (ServerDocument.Is_Declared)
                    {
                        if (SaveDisposition == IWEnumSaveDisposition.iwSaveDispositionUndefined)
                        {
                            if (ServerDocument.IsOperationAllowed(IWEnumFileOperation.iwFileOpNewVersion))
                                SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;
                            else
                                SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;
                        }

                        Log.TraceExit("ShouldSaveReplaceOriginal: return false, Is_Declared : true");
                        return false;
                    }
                    else
                    {
                        if (SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginal)
                        {
                            SaveDisposition = IWEnumSaveDisposition.iwSaveReplaceOriginal;
                        }
                        Log.TraceExit("ShouldSaveReplaceOriginal: return true, saveDisposition : iwSaveReplaceOriginal");
                        return true;
                    }
                }
                else
                {
                    // check if local copy is up to date if not, prompt to user
                    if (GetLatest() != null
                        && ServerLatestVer.VersionNumber != LocalDocument.VersionNumber)
                    {
                        // Reached when the local file changed but the document is not checked out
                        // by this user. If GetLatest finds a latest version whose number differs
                        // from the local one, the user is asked whether to save over the older
                        // version. A No answer, or no UI, cancels the save.
                        var userAction = System.Windows.Forms.DialogResult.No;
                        if (UIVisible)
                        {
                            userAction = iwObjects.iwMessageBox.Show(string.Format(LocalizableResources.W_SAVE_TO_OLDER_VERSION, ServerLatestVer.VersionNumber, LocalDocument.VersionNumber).Replace("\\n", "\n"), LocalizableResources._WELDAVO_NORMAL,
                                                                     System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                        }
                        // A Yes answer continues to the edit-date checks below rather than
                        // returning.
                        if (userAction == System.Windows.Forms.DialogResult.No)
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwIsCancelled;
                            Log.TraceExit("ShouldSaveReplaceOriginal: return : false, there is a latest version: " + ServerLatestVer.ID);
                            return false;
                        }
                    }

                    // ServerDocument is read again here because GetLatest can reassign it through
                    // its ref argument.
                    if (ServerDocument == null)
                    {
                        Log.TraceExit();
                        return false;
                    }
                    // The server copy is not checked out and its edit date matches the local one, so
                    // the save replaces it without asking.
                    if (!ServerDocument.IsCheckedOut && MiscUtility.IsSameTime(ServerDocument.EditDate, LocalDocument.EditDate) == 0)
                    {
                        if (SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginal)
                        {
                            SaveDisposition = IWEnumSaveDisposition.iwSaveReplaceOriginal;
                        }
                        Log.TraceExit("ShouldSaveReplaceOriginal: return true, no conflict. iwSaveReplaceOrigina. ");
                        return true;
                    }
                    else if (MiscUtility.IsSameTime(ServerDocument.EditDate, LocalDocument.EditDate) == 1)
                    {
                        // CurrentDocument has been changed. Prompt for Override ?
                        var userAction = System.Windows.Forms.DialogResult.No;
                        // A later server edit date is a conflict and the user is asked; with no UI
                        // the save is cancelled.
                        if (UIVisible)
                        {
                            userAction = iwObjects.iwMessageBox.Show(string.Format(LocalizableResources.W_SAVE_SERVER_NEWER_CONTENT, WDocumentManager.GetFormattedFileName(LocalDocument, iwObjects.WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionDescriptionEditVersion)).Replace("\\n", "\n"), LocalizableResources._WELDAVO_NORMAL,
                                                                 System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                        }
                        // IsSameTime results other than 0 and 1 (and a result of 0 while the
                        // document is checked out) skip both branches. The code then reaches the
                        // end with shouldSkipSave false and returns false.
                        if (userAction == System.Windows.Forms.DialogResult.No)
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwIsCancelled;                           
                            Log.TraceExit("ShouldSaveReplaceOriginal: return false, saveDisposition : " + SaveDisposition);
                            return false;
                        }
                        else
                        {
                            if (SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginal)
                            {
                                SaveDisposition = IWEnumSaveDisposition.iwSaveReplaceOriginal;
                            }
                            Log.TraceExit("ShouldSaveReplaceOriginal: return true, saveDisposition : iwSaveReplaceOriginal");
                            return true;
                        }
                    }
                }
            }
            else
            {
                // An unmodified local file with the lock kept on a document that is not checked
                // out needs no content save, so the check returns true as a replace-original.
                if (!ServerDocument.IsCheckedOut && LockOption == IWEnumFileLockOption.iwFileLockOptionKeep)
                {
                    shouldSkipSave = true;
                }
                else if (ServerDocument.IsDocumentCheckedOutByMeAtThisDevice && LockOption == IWEnumFileLockOption.iwFileLockOptionUnlock)
                {
                    // This branch covers a checkout held by this user on this device that is being
                    // released, and it applies only when a local file exists at one of the three
                    // paths.
                    if (FileUtil.FileExists(LocalDocument.FilePath) == IWEnumBoolean.iwBoolTrue ||
                      FileUtil.FileExists(LocalDocument.checkout_path) == IWEnumBoolean.iwBoolTrue || 
                      FileUtil.FileExists(LocalDocument.New_CheckoutPath) == IWEnumBoolean.iwBoolTrue)
                    {
                        //for checkin in by a LaunchBar command case, work does not check if local file is same with server docs or not.
                        // The local file is diff with the server file, also no prompt to let user select checkin options.
                        //In this case, we want to set the saveDisp be iwSaveAsNewVersion if get_IsOperationAllowed(iwFileOpCheckin) is false
                        if (!ServerDocument.IsOperationAllowed(IWEnumFileOperation.iwFileOpCheckin)
                            && SaveDisposition != IWEnumSaveDisposition.iwSaveAsNewVersion)
                        {
                            SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;
                            Log.TraceExit("return : false, saveDisposition : iwSaveAsNewVersion");
                            return true;
                        }

                        // We dont need to update the shouldSkipSave flag in case we dont allow checkin. 
                        shouldSkipSave = true;
                    }
                }
            } // if IsLocalFileModified

            // Every true result that reaches this point leaves with SaveDisposition set to
            // replace-original.
            if (SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginal
                    && shouldSkipSave)
            {
                SaveDisposition = IWEnumSaveDisposition.iwSaveReplaceOriginal;
            }

            Log.TraceExit(string.Format("ShouldSaveReplaceOriginal: return : {0}, saveDisposition : {1}", shouldSkipSave, SaveDisposition));
            return shouldSkipSave;
        }

        /// <summary>
        /// Passes the current ServerDocument by reference to GetLatestVersion, stores the result in
        /// ServerLatestVer, and writes any replacement document back into ServerDocument.
        /// </summary>
        private IWDocument GetLatest()
        {
            var tmpDoc = ServerDocument;
            ServerLatestVer = GetLatestVersion( ref tmpDoc, ServerLatestVer);

            ServerDocument = tmpDoc;
            return ServerLatestVer;
        }
    }
}
