using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The helpers of the open path: the selection a command was given, who holds a document's
    /// checkout, and getting a document's file (downloaded, locked, stamped).
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// What the time stamp of a reused or downloaded file becomes besides its write time, which
        /// is the profile's file edit date: imCTCurrentTime also makes its creation time now.
        /// </summary>
        public enum imCreateTimeType
        {
            imCTNone,
            imCTCurrentTime,
        }

        private static readonly string[] IntegratedExecutables = { "winword", "excel", "powerpnt", "outlook", "acrobat", "acrord32", "visio", "winproj" };

        /// <summary>
        /// True when the context items hold the item and it is not false ("false" or 0).
        /// </summary>
        internal static bool GetCtx(IWContextItems contextItems, string name)
        {
            object value = contextItems?.ObjectByName(name);
            if (value == null)
                return false;
            if (value is bool flag)
                return flag;
            string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return !string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) && text != "0";
        }

        /// <summary>
        /// The objects the caller gave the command: weldaVo.SelectedWObjects, else
        /// weldaVo.SelectedWObject, else weldaVo.Open.SelectedDocuments (objects, ids or lists of
        /// them). server is the server of the first one, connected; when the user cancelled its
        /// login the command's status is cancelled.
        /// </summary>
        internal static IWObjects GetSelectedWObjects(IWCommand wCmd, out IWWeldaVoServer server)
        {
            Log.TraceEnter();
            server = null;
            IWContextItems items = wCmd?.ContextItems;
            if (items == null)
                return null;
            IWObjects objects = null;
            foreach (string name in new[] { "weldaVo.SelectedWObjects", "weldaVo.SelectedWObject", "weldaVo.Open.SelectedDocuments" })
            {
                if (items.ObjectByName(name) is IWObject single)
                {
                    objects = new WObjects();
                    objects.AddItem(single);
                }
                else if (items.ObjectByName(name) != null)
                {
                    objects = GetWObjectsFromContextItems(items, name, IWEnumSelectionType.MULTIPLE, IWEnumObjectSelectionType.iwUnknownType);
                }
                if (objects != null && objects.Count > 0)
                    break;
            }
            if (objects == null || objects.Count == 0)
            {
                Log.TraceExit("nothing selected");
                return null;
            }
            server = WServerMgr.Instance.Connect2DocServerByWObject(objects.Item(0), items);
            if (server != null && !server.Connected && server.LoginCanceled)
                wCmd.CommandExecuteStatus = IWCommandExecuteStatus.iwUserAborted;
            Log.TraceExit($"count: {objects.Count}");
            return objects;
        }

        /// <summary>
        /// Hands a failed server call to the command (IWCmdException.CheckWebException), which
        /// sets its status and tells the user; the callback status becomes failed.
        /// </summary>
        internal static void CheckWebException(WebException exception, IWCommand wCmd, ref IWEnumCallbackStatusType status)
        {
            Log.Warn($"{wCmd?.Name}: {exception?.Message}");
            (wCmd as IWCmdException)?.CheckWebException(exception);
            status = IWEnumCallbackStatusType.iwFailed;
        }

        internal static bool IsDocumentCheckedOutByMe(IWDocument wDoc) => wDoc != null && wDoc.IsDocumentCheckedOutByMe;

        internal static bool IsDocumentCheckedOutByMeAtThisDevice(IWDocument wDoc) => wDoc != null && wDoc.IsDocumentCheckedOutByMeAtThisDevice;

        internal static bool IsFileInUse(string filePath) => FileUtil.IsInUse(filePath);

        internal static bool IsFileOpenOperation(IWEnumAttemptFileOperation op) => ImFileOps.IsFileOpenOperation(op);

        internal static bool IsFileLinkOperation(IWEnumAttemptFileOperation op) => ImFileOps.IsFileLinkOperation(op);

        /// <summary>
        /// True when the command runs for Acrobat: its context's ApplicationName, else this
        /// process, is Acrobat.
        /// </summary>
        internal static bool IsRunningInAcrobat(IWCommand wCmd)
        {
            string application = wCmd?.ContextItems?.ObjectByName("ApplicationName") as string
                ?? IWorkProcess.GetCurrentProcess.Invoke().ProcessName;
            return application != null && application.StartsWith("acro", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the options ask for the native file picker instead of the web one
        /// ("UseNativeFilePicker" = 1).
        /// </summary>
        internal static bool GetToUseNativeFilePicker() => WOptionsSettings.UseNativeFilePicker;

        /// <summary>
        /// The filter a document type falls in by its extension.
        /// </summary>
        internal static IWEnumFileFilterType GetFilterTypeByExtension(string extension)
        {
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "doc": case "docx": case "docm": case "dot": case "dotx": case "dotm": case "rtf":
                    return IWEnumFileFilterType.iwAllWordDocFiles;
                default:
                    return IWEnumFileFilterType.iwAllFiles;
            }
        }

        /// <summary>
        /// False when the drive keeps the document checked out here or changed, for an open: the
        /// drive's file is opened instead, and its path goes to weldaVo.Open.DriveFiles. True
        /// otherwise: the operation goes on with the document.
        /// </summary>
        internal static bool ShouldIgnoreDriveFile(IWCommand wCmd, IWDocument wDoc, IWEnumAttemptFileOperation op, IWIntegratedApplication integratedApplication)
        {
            if (wDoc == null || string.IsNullOrEmpty(wDoc.ID) || !(IsFileOpenOperation(op) || op == IWEnumAttemptFileOperation.mimOpen))
                return true;
            IWDriveDocument driveDoc = WGlobals.DriveDocumentFactory.CreateDocumentById(wDoc.ID);
            if (driveDoc == null || !driveDoc.Downloaded || !(driveDoc.CheckedOutLocally || driveDoc.Updated) || !driveDoc.DocumentProfile.HasSameID(wDoc))
                return true;
            if (wCmd?.ContextItems != null)
            {
                var driveFiles = wCmd.ContextItems.ObjectByName("weldaVo.Open.DriveFiles") as List<string> ?? new List<string>();
                driveFiles.Add(driveDoc.Paths[0]);
                wCmd.ContextItems.Add("weldaVo.Open.DriveFiles", driveFiles);
            }
            Log.Info($"{wDoc.ID} is opened from the drive: {driveDoc.Paths[0]}");
            return false;
        }

        /// <summary>
        /// True when the program is one the client is integrated with (Word, Excel, PowerPoint,
        /// Outlook, Acrobat, Visio, Project), or, with checkRegistered, one registered as a value
        /// under HKCU Software\weldaVo\Work\IntegratedApplications.
        /// </summary>
        internal bool IsIntegratedExecutable(string executable, bool checkRegistered = true)
        {
            if (string.IsNullOrEmpty(executable))
                return false;
            string name = Path.GetFileNameWithoutExtension(executable);
            if (IntegratedExecutables.Contains(name, StringComparer.OrdinalIgnoreCase))
                return true;
            return checkRegistered && RegistryHandler.GetStringValue(Microsoft.Win32.Registry.CurrentUser,
                @"Software\weldaVo\Work\IntegratedApplications", name, null) != null;
        }

        /// <summary>
        /// Checks the document out to the local file on this machine; the document then shows the
        /// checkout and its profile is written with the file. False when the server refuses.
        /// </summary>
        internal bool LockDocument(IWCommand wCmd, IWWeldaVoServer server, IWDocument wDoc, string localFilePath)
        {
            Log.TraceEnter(wDoc?.ID);
            server = server ?? wDoc?.Server;
            IWDocument locked = server?.RestAgency.DocumentAgent.LockDocument(wDoc, localFilePath);
            if (locked == null)
            {
                Log.TraceExit($"not locked: {(server?.RestAgency.DocumentAgent as IWRestAgentStatus)?.LastRequestError}");
                return false;
            }
            wDoc.SetAttributeByID(WSProfileAttributeID.imProfileIN_CICO, true);
            wDoc.in_use_by = locked.in_use_by;
            wDoc.checkout_path = localFilePath;
            wDoc.checkout_location = locked.checkout_location;
            wDoc.checkout_date = locked.checkout_date;
            wDoc.FilePath = localFilePath;
            if (FileUtil.FileExists(localFilePath) == 1)
            {
                FileUtil.ChangeFileAttribute(localFilePath, FileAttributes.Normal);
                WDocProfileManager.WriteDocumentProfile(wDoc, localFilePath);
            }
            Log.TraceExit();
            return true;
        }

        /// <summary>
        /// Downloads the document to the file and checks it out there; when the checkout is
        /// refused the file stays, read-only. False when the download fails.
        /// </summary>
        internal bool DownloadAndCheckoutFile(IWCommand wCmd, IWWeldaVoServer server, IWDocument wDoc, string localFilePath)
        {
            if (!DownloadFile(wCmd, server, wDoc, localFilePath, IWEnumAttemptFileOperation.mimCheckOut))
                return false;
            if (!LockDocument(wCmd, server, wDoc, localFilePath))
                FileUtil.ChangeFileAttribute(localFilePath, FileAttributes.ReadOnly);
            return true;
        }

        /// <summary>
        /// Downloads the document's file from its server to the path (replacing a file there),
        /// stamps it with the profile's dates and, with writeProfile, writes its profile with it;
        /// an open command records the view in the document's history. False when the server
        /// does not give the file.
        /// </summary>
        internal bool DownloadFile(IWCommand wCmd, IWWeldaVoServer server, IWDocument wDoc, string localFilePath, IWEnumAttemptFileOperation op, bool writeProfile = true)
        {
            Log.TraceEnter($"{wDoc?.ID} -> {localFilePath} ({op})");
            server = server ?? wDoc?.Server;
            if (server == null || string.IsNullOrEmpty(localFilePath))
                return false;
            FileUtil.DeleteFile(localFilePath);
            if (!server.RestAgency.DocumentAgent.DownloadDocument(wDoc, localFilePath, op))
            {
                Log.TraceExit($"not downloaded: {(server.RestAgency.DocumentAgent as IWRestAgentStatus)?.LastRequestError}");
                return false;
            }
            wDoc.FilePath = localFilePath;
            SetFileTimeStamp(wDoc, localFilePath, imCreateTimeType.imCTCurrentTime);
            if (writeProfile)
            {
                wDoc.Hash = FileUtil.GetFileChecksum(localFilePath);
                wDoc.FileModifyDate = File.GetLastWriteTimeUtc(localFilePath);
                WDocProfileManager.WriteDocumentProfile(wDoc, localFilePath);
            }
            (wCmd as WFileOpenCmd)?.LogAuditTrail(wDoc);
            Log.TraceExit();
            return true;
        }

        /// <summary>
        /// Sets the file's write time to the document's file edit date (its edit date when it has
        /// none); imCTCurrentTime also makes its creation time now.
        /// </summary>
        internal void SetFileTimeStamp(IWDocument wDoc, string localFilePath, imCreateTimeType createTimeType)
        {
            if (wDoc == null || FileUtil.FileExists(localFilePath) != 1)
                return;
            bool readOnly = FileUtil.IsReadOnly(localFilePath);
            try
            {
                if (readOnly)
                    File.SetAttributes(localFilePath, FileAttributes.Normal);
                DateTime modified = wDoc.FileModifyDate != DateTime.MinValue ? wDoc.FileModifyDate : wDoc.EditDate;
                if (modified != DateTime.MinValue)
                    File.SetLastWriteTimeUtc(localFilePath, modified.Kind == DateTimeKind.Local ? modified.ToUniversalTime() : modified);
                if (createTimeType == imCreateTimeType.imCTCurrentTime)
                    File.SetCreationTimeUtc(localFilePath, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, localFilePath);
            }
            finally
            {
                if (readOnly)
                    File.SetAttributes(localFilePath, FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// False when the selected document's file is in use and the operation is no open, which
        /// does not wait for it.
        /// </summary>
        internal bool ShouldHandleFileOperation(IWCommand wCmd, IWDocument wLatestDoc, IWDocument wSelDoc, IWEnumAttemptFileOperation op)
        {
            return !IsFileInUse(wSelDoc?.FilePath) || IsFileOpenOperation(op);
        }

        /// <summary>
        /// True when the latest version is checked out by the user to this machine and its file is
        /// there: that file is the one to open (wCoDoc).
        /// </summary>
        internal bool HandleFileOpen4CheckedoutByMeAtThisDevice(IWCommand wCmd, IWDocument wLatestDoc, IWDocument wSelDoc, ref IWEnumAttemptFileOperation op, out IWDocument wCoDoc)
        {
            wCoDoc = null;
            IWDocument latest = wLatestDoc ?? wSelDoc;
            string path = latest?.New_CheckoutPath ?? latest?.checkout_path;
            if (!IsDocumentCheckedOutByMeAtThisDevice(latest) || FileUtil.FileExists(path) != 1)
                return false;
            latest.FilePath = path;
            wCoDoc = latest;
            return true;
        }

        /// <summary>
        /// The version the operation acts on, as the version picker chooses between the selected
        /// and the latest one; op comes back as the picker leaves it.
        /// </summary>
        internal IWDocument SelectWorkingVersion(IWCommand wCmd, IWDocument wSelDoc, IWDocument wLatestDoc, ref IWEnumAttemptFileOperation op, bool noVersionPrompts)
        {
            IWPickFile picker = new InternalPickOnlineFile(wCmd, wSelDoc)
            {
                FileOperation = op,
                NoVersionPrompts = noVersionPrompts,
                NoUITest = GetCtx(wCmd?.ContextItems, "weldaVo.UnitTest"),
            };
            IWDocument doc = picker.GetPreferredVersion;
            op = picker.FileOperation;
            return doc;
        }
    }
}
