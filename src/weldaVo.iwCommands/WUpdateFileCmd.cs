/*
 * Uploads a changed local copy as a new version of its server document and leaves the checkout
 * state matching the requested lock option. UploadFile first checks that the local file exists and
 * is writable. It then resolves the server document, connecting and choosing a version when none
 * was given, sets the server file path and makes sure the user holds the checkout.
 * ReplaceOriginalFile then builds the upload document, checks it in, applies the lock or unlock
 * and writes the local profile. Callers learn the outcome from the returned document, which is
 * null on failure, and from CommandExecuteStatus.
 */
using System;
using System.Diagnostics;

using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.Utilities;

using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    public class WUpdateFileCmd : iwObjects.WBaseCommand, IWInterfaces.IWUpdateFile
    {
        protected Utilities _oUtil;

        /// <summary>
        /// serverDoc may be null, in which case GetServerFile resolves it from localDoc; UploadFile
        /// returns null with INVALID_INPUT when localDoc is null.
        /// </summary>
        public WUpdateFileCmd(
            IWInterfaces.IWDocument serverDoc,
            IWInterfaces.IWDocument localDoc,
            IWInterfaces.IWEnumFileLockOption lockOption):base()
        {
            _oUtil = new Utilities();
            ServerDocument = serverDoc;
            LocalDoc = localDoc;
            LockOption = lockOption;
        }

        IWDocument ServerDocument { get; set; }
        IWDocument LocalDoc { get; set; }
        IWEnumFileLockOption LockOption { get; set; }

        public IWCommandExecuteStatus CommandExecuteStatus { get; protected set; }

        public IWDocument UploadFile()
        {
            Log.TraceEnter();
            // Only a FileExists result of 0 is rejected here; any other value lets the upload go
            // on.
            if (LocalDoc == null || FileUtil.FileExists(LocalDoc.FilePath) == 0)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_INVALID_INPUT;
                Log.TraceExit("return: Original weldaVo file information can't be found.");
                return null;
            }

            // A read-only file is not uploaded, and the status is set to the enum's default value
            // rather than to a failure.
            if (FileUtil.IsReadOnly(LocalDoc.FilePath))
            {
                CommandExecuteStatus = default(IWCommandExecuteStatus);
                Log.Info("Local file " + LocalDoc.FilePath + " is read-only.");
                Log.TraceExit("return: null, will not upload a read-only file.");
                return null;
            }

            if (!GetServerFile())
            {
                Log.TraceExit("return: Unable to get file " + LocalDoc.FilePath + " from server.");
                return null;
            }

            // The cursor is shown before validation, so a lock taken in EnsureCheckedout already
            // runs under it.
            bool showWaitcursor = Need2ShowWaitCursor();
            if (!ValidateServerFile())
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_INVALID_INPUT;
                if (showWaitcursor)
                    Utilities.HideWaitCursor();
                Log.TraceExit("return: file '" + LocalDoc.FilePath + "' does not exist locally.");
                return null;
            }

            // Passed by ref so that the error path can record that it has already hidden the
            // cursor, which keeps it from being hidden twice here.
            var wDoc = ReplaceOriginalFile(ref showWaitcursor);

            if (showWaitcursor)
                Utilities.HideWaitCursor();

            Log.TraceExit();
            return wDoc;
        }

        /// <summary>
        /// Returns true at once when a server document was given. Otherwise it connects from
        /// LocalDoc and derives a code from the login state: Connected gives 0, else LoginCanceled
        /// gives 1, else -1. For example, a cancelled login gives 1, which fires OnCancel and sets
        /// CANCELED; a refused login sets LOGIN_FAILED.
        /// </summary>
        bool GetServerFile()
        {
            if (ServerDocument != null)
                return true;

            IWWeldaVoServer ss = WServerMgr.Instance.Connect2DocServer(LocalDoc, ContextItems);
            // SnapConnect is tried only when the first connect returns null; a result of 1 means
            // cancel, and any other result that still leaves no server returns false with the
            // status unchanged.
            if (ss == null && WServerMgr.Instance.SnapConnect(null, ref ss, ContextItems) == 1L)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_CANCELED;
                Log.TraceExit("return : null, reason : no server.");
                return false;
            }

            if (ss is null)
                return false;

            var loginCanceled = ss.LoginCanceled ? 1 : -1;
            long lRetVal = ss.Connected ? 0 : loginCanceled;
            if (lRetVal == 1L)
            {
                this.Fire_OnCancel();
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_CANCELED;
                return false;
            }
            if (!ss.Connected)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_LOGIN_FAILED;
                return false;
            }
            if (lRetVal != 0L)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_FAILED;
                return false;
            }

            var attemptOperation = IWEnumAttemptFileOperation.iwLocalFileProcess;
            // A null document or a failed operation sets CANCELED and leaves ServerDocument null,
            // so the method returns false.
            IWDocument doc = _oUtil.GetActualDocumentVersionToOpen(this, ss, LocalDoc, ref attemptOperation);

            if (doc is null || attemptOperation == IWEnumAttemptFileOperation.iwFileProcessFailed)
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_CANCELED;
            else
                ServerDocument = doc;

            return ServerDocument != null;
        }

        bool Need2ShowWaitCursor()
        {
            var showWaitCursor = false;
            if (LockOption == IWEnumFileLockOption.iwFILELOCK_OPTION_LOCK)
            {
                var currentProcessName = Process.GetCurrentProcess().ProcessName.ToLowerInvariant();

                // If using modal UI while syncing for check-in, production can crash
                if (!(currentProcessName.Equals("iwlbackground") || currentProcessName.Equals("iwlnrl")))
                {
                    showWaitCursor = true;
                    Utilities.ShowWaitCursor(LocalizableResources.IDS_SAVING);
                }
            }

            return showWaitCursor;
        }
        bool ValidateServerFile()
        {
            SetServerFilePath();
            return EnsureCheckedout();
        }
        /// <summary>
        /// An existing FilePath is kept. Otherwise the checkout path is used, preferring
        /// New_CheckoutPath, when this user holds the checkout on this device; in every other case
        /// the computed local path is used.
        /// </summary>
        void SetServerFilePath()
        {
            if (!string.IsNullOrEmpty(ServerDocument.FilePath))
                return;

            if (ServerDocument.IsCheckedOut
                && !string.IsNullOrEmpty(ServerDocument.checkout_path)
                && Utilities.IsDocumentCheckedOutByMe(ServerDocument)
                && Utilities.IsDocumentCheckedOutByMeAtThisDevice(ServerDocument))
                ServerDocument.FilePath = ServerDocument.New_CheckoutPath ?? ServerDocument.checkout_path;
            else
                ServerDocument.FilePath = WDocumentManager.GetDocumentFullPath(ServerDocument, WServerMgr.Instance.Options, false);
        }
        /// <summary>
        /// An unlocked document that was modified locally is locked now, and the lock result
        /// decides. A document checked out by this user must have a checkout_path. Any other case
        /// returns false without setting a status, and UploadFile then sets INVALID_INPUT.
        /// </summary>
        bool EnsureCheckedout()
        {
            if (!ServerDocument.IsCheckedOut && WDocumentManager.IsWorkSiteFileModified(ServerDocument, Options))
                return _oUtil.LockDocument(this, ServerDocument.Server, ServerDocument, LocalDoc.FilePath);
            if (ServerDocument.IsCheckedOut && Utilities.IsDocumentCheckedOutByMe(ServerDocument))
            {

                if (string.IsNullOrEmpty(ServerDocument.checkout_path))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_INVALID_INPUT;
                    Log.Warn("file " + LocalDoc.FilePath + " cannot be checked out");
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the source file: LocalDoc's new or old checkout path when that file exists, else
        /// LocalDoc.FilePath. GetValidImportableFile may return a different path, which
        /// ReplaceOriginalFile compares against the source. The content type comes from LocalDoc's
        /// additional properties, falling back to LocalDoc.content_type.
        /// </summary>
        IWDocument PrepareChangedLocalFile(out string sFileCheckedoutPath, out string tempUploadPath)
        {
            var checkoutPath = !string.IsNullOrEmpty(LocalDoc.New_CheckoutPath) ? LocalDoc.New_CheckoutPath : LocalDoc.checkout_path;
            sFileCheckedoutPath = !string.IsNullOrEmpty(checkoutPath) && FileUtil.FileExists(checkoutPath) == 1 ? checkoutPath : LocalDoc.FilePath;
            tempUploadPath = FileUtil.GetValidImportableFile(sFileCheckedoutPath);

            IWDocument wDoc = null;
            Utilities.PrepareWDocument(this, ServerDocument, ref wDoc, LocalDoc.FilePath, tempUploadPath);
            wDoc.UpdateEnumFileType(LocalDoc);
            wDoc.content_type = LocalDoc.AdditionalProperties?.ItemByName("content_type")?.Value;
            if (string.IsNullOrEmpty(wDoc.content_type))
                wDoc.content_type = LocalDoc.content_type;

            if (LockOption == IWEnumFileLockOption.iwFILELOCK_OPTION_LOCK)
            {
                // With LOCK, the checkout is recorded against this machine; the path prefers
                // New_CheckoutPath, then checkout_path, then the new document's FilePath.
                var coInfo = new WCheckoutInfo
                {
                    checkout_comment = ServerDocument.checkout_comments,
                    checkout_due_date = ServerDocument.checkout_due_date,
                    checkout_date = ServerDocument.checkout_date,
                    checkout_location = Environment.MachineName,
                    checkout_path = ServerDocument.New_CheckoutPath ?? ServerDocument.checkout_path ?? wDoc.FilePath
                };
                Utilities.ApplyCheckoutInfo(wDoc, coInfo);
            }

            return wDoc;
        }

        IWDocument ReplaceOriginalFile(ref bool showWaitcursor)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_IN_PROGRESS;
            string sFileCheckedoutPath, tempUploadPath;
            var changedLocalFile = PrepareChangedLocalFile(out sFileCheckedoutPath, out tempUploadPath);

            if (changedLocalFile == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_FAILED;
                return null;
            }

            IWDocument updatedSvrDoc = null;
            // True when the upload file differs from the file it was made from, ignoring case, so only a
            // generated temporary copy is deleted.
            var needDeleteInvalidFile = 0 != String.Compare(tempUploadPath, sFileCheckedoutPath, StringComparison.OrdinalIgnoreCase);

            try
            {
                // The last argument keeps the lock through check-in when LockOption is LOCK.
                updatedSvrDoc = ServerDocument.Server.RestAgency.DocumentAgent.CheckinDocument(changedLocalFile, tempUploadPath, LockOption == IWEnumFileLockOption.iwFILELOCK_OPTION_LOCK);
                // A null result with a stored request exception rethrows it into the catch below;
                // a null result without one returns null with the status still IN_PROGRESS.
                if( updatedSvrDoc == null)
                {
                    var restAgency = ServerDocument.Server.RestAgency.DocumentAgent as weldaVo.iwObjects.WRestAgentBase;
                    if (restAgency?.LastRequestException != null)
                        throw restAgency.LastRequestException;
                }
                if (updatedSvrDoc != null)
                {
                    updatedSvrDoc.IsLatest = ServerDocument.IsLatest;
                    updatedSvrDoc.Latest = ServerDocument.Latest;
                    // After check-in there are three cases. If the server dropped the lock but
                    // LOCK was asked, the document is checked out again at the source path. If it
                    // is still locked and UNLOCK was asked, it is unlocked. If it is still locked
                    // otherwise, the user's operations are kept and the checkout paths are
                    // reconciled.
                    if (!updatedSvrDoc.IsCheckedOut && LockOption == IWEnumFileLockOption.iwFILELOCK_OPTION_LOCK)
                    {
                        var coInfo = new WCheckoutInfo
                        {
                            checkout_comment = ServerDocument.checkout_comments,
                            checkout_path = sFileCheckedoutPath,
                            checkout_due_date = ServerDocument.checkout_due_date,
                            checkout_date = ServerDocument.checkout_date
                        };
                        ServerDocument.Server.RestAgency.DocumentAgent.CheckoutDocument(updatedSvrDoc, coInfo);
                    }
                    else if (updatedSvrDoc.IsCheckedOut && LockOption == IWEnumFileLockOption.iwFILELOCK_OPTION_UNLOCK)
                    {
                        ServerDocument.Server.RestAgency.DocumentAgent.UnlockDocument(updatedSvrDoc);
                    }
                    else if (updatedSvrDoc.IsCheckedOut)
                    {
                        // adjust the operation(s) that are attributable to the user
                        updatedSvrDoc.Operations = ServerDocument.Operations;

                        if (0 != string.Compare(updatedSvrDoc.checkout_path, sFileCheckedoutPath, StringComparison.OrdinalIgnoreCase))
                        {
                            // since check out path could be updated by server due to no longer shorter than FILESIZE of SNAP
                            if (!string.IsNullOrEmpty(changedLocalFile.New_CheckoutPath))
                                updatedSvrDoc.New_CheckoutPath = changedLocalFile.New_CheckoutPath;
                            else
                                Log.Warn("file " + updatedSvrDoc.checkout_path + " does not match the " + sFileCheckedoutPath + ".");
                        }
                    }

                    // The profile is written and SUCCEEDED is set only when the returned document
                    // has a FilePath; otherwise the document is returned with the status still
                    // IN_PROGRESS.
                    if (!string.IsNullOrEmpty(updatedSvrDoc.FilePath))
                    {
                        updatedSvrDoc.InheritiMangeLink(changedLocalFile);
                        WDocProfileManager.WriteDocumentProfile(updatedSvrDoc, updatedSvrDoc.FilePath);
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_SUCCEEDED;
                    }
                }
            }
            catch(Exception ex)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_FAILED;
                if (showWaitcursor)
                {
                    // Hidden here and the flag cleared, so UploadFile does not hide the cursor a
                    // second time.
                    Utilities.HideWaitCursor();
                    showWaitcursor = false;
                }
                CheckCommonException(ex, nameof(ReplaceOriginalFile), true);
            }

            // The temporary upload copy is deleted after both success and a caught failure, but
            // only when it differs from the source file.
            if( needDeleteInvalidFile && FileUtil.FileExists(tempUploadPath) == 1 )
                FileUtil.DeleteFile(tempUploadPath);

            return updatedSvrDoc;
        }
    }
}
