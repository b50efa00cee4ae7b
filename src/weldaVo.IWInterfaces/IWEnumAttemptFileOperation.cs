namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// What a command attempts to do with a document's file. The names of one operation share its
    /// value. A few names only qualify the operation they are joined with (`|`) and add nothing to
    /// it: they share the value of no operation (iwFileOperationOpenNoCheckout,
    /// WELDAVO_NOOP_OVERWRITE, WELDAVO_CHECKDESTINATION, iwSmartOpenOrView). IW_FILEOP_CLOSE is a
    /// bit of its own: joined with an operation, the file is fetched or saved back and then
    /// released, not left checked out.
    /// </summary>
    public enum IWEnumAttemptFileOperation
    {
        // none set yet
        mimDefaultOperation = 0,
        IW_FOP_NULL = 0,
        opNotConfigured = 0,
        iwUnknownFileSaveOption = 0,
        iwFileOperationOpenNoCheckout = 0,
        WELDAVO_NOOP_OVERWRITE = 0,
        WELDAVO_CHECKDESTINATION = 0,
        iwSmartOpenOrView = 0,
        // open for editing, checking the document out where allowed
        mimOpen = 1,
        opOpenFile = 1,
        IW_FOP_OPEN = 1,
        IW_FILEOP_OPEN = 1,
        kAttemptOpenFile = 1,
        IW_EAFO_OPEN_EDIT = 1,
        imAttemptFileOpenForEdit = 1,
        // edit the file at hand
        mimEdit = 2,
        IW_FOP_EDIT = 2,
        iwEditFile = 2,
        // view (open read-only, without a checkout)
        mimViewLatestVer = 3,
        IW_FOP_LATESTVIEW = 3,
        imAttemptFileOpenForViewL = 3,
        IW_EAFO_OPEN_READ_ONLY = 3,
        WSDM_ATTEMPT_READ_ONLY = 3,
        iwFileOperationOpenReadOnly = 3,
        imAttemptFileOpenForView = 3,
        IW_FOP_VIEW = 3,
        // download a copy
        mimDownload = 5,
        IW_FOP_DOWNLOAD = 5,
        iwViewOrOpen = 5,
        WELDAVO_NOOP_OPEN = 5,
        // check out
        mimCheckOut = 6,
        IW_FOP_CHECKOUT = 6,
        IW_EAFO_CHECK_OUT = 6,
        // save as a new version
        mimNewVersion = 7,
        iwAttemptFileSaveAsNewVersion = 7,
        kAttemptSaveAsNewVersion = 7,
        IW_EAFO_SAVE_AS_VERSION = 7,
        WSDM_ATTEMPT_CHECKOUT_AS_NEW_VERSION = 7,
        mimOpenEmbedWith = 8,
        mimEditWith = 9,
        mimOleEdit = 10,
        mimProperties = 11,
        mimOleLink = 12,
        mimOleEmbed = 13,
        mimNew = 14,
        mimLink = 15,
        mimEmbedWith = 16,
        mimOling = 17,
        // cancelled, or nothing to do
        IW_FOP_CANCEL = 18,
        WSDM_ATTEMPT_CANCELLED = 18,
        IW_EAFO_OPEN_CANCEL = 18,
        opNoAction = 18,
        iwFileProcessFailed = 18,
        // save back
        kSaveAttempt = 19,
        WeldaVo_Save = 19,
        IW_FILEOP_SAVEBACK = 19,
        kAttemptSaveAs = 20,
        iwAttemptFileSaveAs = 20,
        IW_EAFO_SAVE_AS_OUT = 20,
        kAttemptSaveAsNewDoc = 21,
        IW_EAFO_SAVE_AS_NEW_DOC = 21,
        kAttemptUnlock = 22,
        iwAttemptFileOperationUnlock = 22,
        kAttemptCheckOutSave = 23,
        IW_EAFO_OPEN_PROTECTED = 24,
        IW_EAFO_OPEN_COAUTHORED = 25,
        IW_EAFO_OPEN_EMAIL_ATTACHMENT_EDIT = 26,
        IW_EAFO_OPEN_EMAIL_ATTACHMENT_READ_ONLY = 27,
        IW_EAFO_OPEN_PROTECTED_VIEWONLY = 28,
        IW_EAFO_OPEN_FROM_DOC_DETAILS = 29,
        IW_EAFO_LINK_BODY = 30,
        IW_EAFO_LINK_EMAILS = 31,
        IW_EAFO_LINK_ATTACHMENTS = 32,
        IW_EAFO_LINK_OFFICE = 33,
        IW_EAFO_SAVE_CLI_AS_VERSION = 34,
        IW_EAFO_SAVE_AS_AUTO_ARCHIVE = 35,
        IW_EAFO_SAVE_AS_REPLACEMENT = 36,
        IW_EAFO_COMPARE_LOCAL = 37,
        IW_EAFO_COMPARE_LOCAL_UNLINK = 38,
        IW_EAFO_COMPARE_WITH_NEW_CLIENT = 39,
        IW_EAFO_COMPARE_EARLIER_VERSION = 40,
        IW_EAFO_COMPARE_LASTEST_VERSION = 41,
        IW_EAFO_COMPARE_UNLINK_LATEST_VERSION = 42,
        IW_EAFO_INSERT_FILE = 43,
        IW_EAFO_INSERT_AS_ATTACHMENT = 44,
        IW_EAFO_INSERT_AS_SHORTCUT = 45,
        IW_EAFO_INSERT_AS_SHORTCUT_GROUP = 46,
        IW_EAFO_SAVE_COPY_INTO = 47,
        IW_EAFO_REPLY_WITH_ATTACH = 48,
        IW_EAFO_PRINT_TO_EMAIL_ATTACH = 49,
        IW_FOP_PRINT = 50,
        IW_FOP_NGA_PRINT = 51,
        IW_FOP_EXPORT = 52,
        IW_FOP_UPLOAD = 53,
        IW_FOP_CHECKIN = 54,
        IW_FOP_ACROBAT = 55,
        IW_FOP_LATEST_EDIT = 56,
        IW_FOP_LATEST_FINAL_OPEN = 57,
        IW_FOP_LATEST_PRINT = 58,
        IW_FOP_LATEST_DOWNLOAD = 59,
        IW_FOP_LATEST_CHECKOUT = 60,
        IW_FOP_LATEST_CHECKIN = 61,
        imAttemptFileOverwrite = 62,
        imAttemptFileOpenForUploadCurrent = 63,
        iwIgnoreSave = 64,
        opSyncFile = 65,
        iwLocalFileProcess = 66,
        // an e-mail's file, for a reply or forward
        iEAF_Mail = 67,
        AttEmail = 67,
        // set on purpose to no operation the open knows: the file is fetched as it is
        iwUnkown = 68,
        IW_FILEOP_CLOSE = 0x100,
    }
}

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The file filters of the pickers, by the kind of document they show.
    /// </summary>
    public enum IWEnumFileFilterType
    {
        iwAllFiles,
        iwAllWordDocFiles,
    }

    /// <summary>
    /// The actions of the open dialog that applications show: open a document of the server, or
    /// a local file.
    /// </summary>
    public enum MenuOption
    {
        File_Open = 1,
        File_OpenLocal = 2,
    }

    /// <summary>
    /// Where a document's file is kept; the drive's files are marked in their additional
    /// properties (WConstants.AdditionalProperty_FileType).
    /// </summary>
    public enum EnumFileType
    {
        imEnumFileTypeLocal,
        imEnumFileTypeDrive,
    }

    /// <summary>
    /// What FileUtil.FileExists answers.
    /// </summary>
    public enum WEnumFileState
    {
        Invalid = -1,
        NotExist = 0,
        Normal = 1,
    }

    /// <summary>
    /// What FileUtil.FileExists answers, as the document helpers name it.
    /// </summary>
    public enum IWEnumFileStatus
    {
        IWE_FILE_STATUS_FALSE = 0,
        IWE_FILE_STATUS_TRUE = 1,
    }

    /// <summary>
    /// The names of the additional properties the client sets on documents.
    /// </summary>
    public static class WConstants
    {
        public const string AdditionalProperty_FileType = "FileType";
        public const string AdditionalProperty_weldaVoLink = "weldaVoLink";
    }

    /// <summary>
    /// The dialog that asks what to do with a file that is already where a document is to be
    /// downloaded: its two choices are radio buttons, SelectedIdx the one picked.
    /// </summary>
    public interface IfrmExistingFile
    {
        string DisplayText { get; set; }

        string ToDoText { get; set; }

        string rbButton1Text { get; set; }

        string rbButton2Text { get; set; }

        int SelectedIdx { get; }

        System.Windows.Forms.DialogResult ShowDialog();
    }
}
