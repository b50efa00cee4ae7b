namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Where a save puts a local file ("weldaVo.Save.SaveDisposition"). The names of one state
    /// share its value. The last three name no place: they tell
    /// Utilities.GetAuditCommentsFromWDocument which comments an upload's history entry takes.
    /// </summary>
    public enum IWEnumSaveDisposition
    {
        // not decided yet: the save checks decide
        iwSaveUnknown = 0,
        iwSaveDispositionUndefined = 0,
        // back over the version the file came from (a save of the current version, and a save
        // that syncs or closes it)
        iwSaveReplaceOriginal = 1,
        iwSaveCurrentVersion = 1,
        iwKeepOpenKeepCheckout = 1,
        IW_SAVE_MAKETAB = 1,
        iwSaveReplaceOriginalCurrentFolderWithRetention = 2,
        iwSaveMarked = 3,
        iwSaveNew = 4,
        // as the next version of the document (a saved attachment closes as one)
        iwSaveAsNewVersion = 5,
        WeldaVo_Close = 5,
        // as a new document
        iwSaveAsNewDocument = 6,
        SAVEPLACE_NORMAL = 6,
        iwSaveAsNewVersionToLocal = 7,
        iwSaveAsNewDocumentToLocal = 8,
        // nothing to upload: the checkout is released
        iwSaveUnlockDocument = 9,
        // the comments of the profile (the user's)
        iwSave_DocProperties = 10,
        IWSaveDisposition = 10,
        // no user comments: the history entry names the file alone
        iwEnumSaveDisposition_HIDE_USER_COMMENTS = 11,
    }

    /// <summary>
    /// What a save does with the document's lock ("weldaVo.Save.SaveAsOption"). The names of one
    /// option share its value.
    /// </summary>
    public enum IWEnumFileLockOption
    {
        // no lock asked for: a new document or version is not checked out, a checked-out one
        // stays as it is
        iwFileNoLock = 0,
        IWFileNotLocked = 0,
        // keep (or take) the checkout: the server copy stays read-only to others
        iwFileLockOptionKeep = 1,
        iwFILELOCK_OPTION_LOCK = 1,
        IWFileLockIt = 1,
        iwEnumFileLockCheckout = 1,
        iwFileCheckOut = 1,
        WeldaVo_Lock = 1,
        iwReadOnly = 1,
        // release the checkout
        iwFileLockOptionUnlock = 2,
        iwFILELOCK_OPTION_UNLOCK = 2,
        IW_FILELOCK_UNLOCKED = 2,
    }

    /// <summary>
    /// What WConflictResolutionCmd finds, or the user picks, for a file operation on a document
    /// whose local and server copies differ. The names of one state share its value.
    /// </summary>
    public enum IEnumConflictResolution
    {
        // no conflict: go on
        kResolutionOn = 0,
        NoConflict = 0,
        // discard the local copy
        kResolutionOff = 1,
        // the server could not be asked
        kResolutionOffline = 2,
        kResolutionAsNewDocument = 3,
        kResolutionAsNewVersion = 4,
        // stop: leave the document as it is (cancel)
        kResolutionCloseCheckin = 5,
    }

    /// <summary>
    /// The members the save checks share: the local copy, its server document, where the save
    /// goes and what it does with the lock. A check may change SaveDisposition.
    /// </summary>
    public interface ISaveFileCheck
    {
        IWDocument LocalDocument { get; set; }

        IWDocument ServerDocument { get; set; }

        IWEnumSaveDisposition SaveDisposition { get; set; }

        IWEnumFileLockOption LockOption { get; set; }

        /// <summary>
        /// Whether the local file changed since it came from the server; null to have the check
        /// find out.
        /// </summary>
        bool? LocalFileModified { get; set; }

        bool UIVisible { get; set; }

        IWCommandExecuteStatus CommandExecuteStatus { get; }
    }

    /// <summary>
    /// Whether the file goes to a new document (a missing, virtual, archived, read-only or
    /// otherwise locked server copy turns the save into one).
    /// </summary>
    public interface ISaveNewDocCheck : ISaveFileCheck
    {
        bool ShowSaveAsDialog { get; set; }

        bool ShowBothVernNewDocButtons { get; }

        bool CanSaveAsNewDoc();
    }

    /// <summary>
    /// Whether the file may become the next version of its server document.
    /// </summary>
    public interface ISaveNewVersionCheck : ISaveFileCheck
    {
        IWEnumAttemptFileOperation FileOperation { get; set; }

        /// <summary>
        /// The comment a mailed document's new version takes, when the check made one.
        /// </summary>
        string NewVersionComment { get; }

        IWDocument ServerLatestVer { get; set; }

        bool CanSaveAsNewVersion(IWContextItems contextItems = null);
    }

    /// <summary>
    /// Whether the file may replace its server version, or needs no upload at all.
    /// </summary>
    public interface ISaveReplaceOriginalCheck : ISaveFileCheck
    {
        IWDocument ServerLatestVer { get; set; }

        bool CanSkipSave();

        bool CanReplaceOriginal();
    }

    /// <summary>
    /// Whether an unchanged checked-out file needs only its checkout released.
    /// </summary>
    public interface ISaveUnlockDocCheck : ISaveFileCheck
    {
        bool CanUnlockDocument();
    }

    /// <summary>
    /// Checks a changed local copy in over its server version, keeping or releasing the lock.
    /// </summary>
    public interface IWUpdateFile
    {
        /// <summary>
        /// The server version after the check-in, or null.
        /// </summary>
        IWDocument UploadFile();
    }

    /// <summary>
    /// Imports a local file as a new document, with the profile and destination picked in the
    /// save-as form (or given).
    /// </summary>
    public interface IWImportFile
    {
        string FileFullName { get; set; }

        IWEnumFileLockOption LockOption { get; set; }

        IWFolder TargetFolder { get; set; }

        /// <summary>
        /// A document whose profile the new one starts from.
        /// </summary>
        IWDocument ReferenceDocument { get; set; }

        /// <summary>
        /// The new document after a successful import, else null.
        /// </summary>
        IWDocument ImportedDocument { get; }
    }
}

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The answers of FileUtil.FileExists as yes and no: 1 the file exists, 0 it does not.
    /// </summary>
    public static class IWEnumBoolean
    {
        public const int iwBoolFalse = 0;
        public const int iwBoolTrue = 1;
    }
}
