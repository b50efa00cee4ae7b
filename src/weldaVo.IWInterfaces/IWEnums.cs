/*
 * Gives the numbers that a command and its host exchange: the state Execute leaves, how a command
 * is offered, what its event handlers answer, the size of its image, and a server's connection
 * mode and login type. Many enums give one value several names, and the compiler treats those
 * names as the same constant. Code may compare or store any of them, and Enum.Parse accepts each
 * one, but a switch can have only one case label for each value. The enums that set no numbers
 * count their members from 0 in declaration order.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The state a command's Execute leaves it in; a command starts out ready. The names of one
    /// state share its value; the first name of each state is the one reports show.
    /// </summary>
    public enum IWCommandExecuteStatus
    {
        // ready to run
        IW_COMMAND_READY = 0,
        /// <summary>
        /// Each alias equals IW_COMMAND_READY, so status == iwCmdExecutable is true for any command
        /// that is still ready.
        /// </summary>
        iwCmdExecutable = 0,
        iwCmdExecuteStatusReady = 0,
        // running or waiting
        IW_COMMAND_RUNNING = 1,
        iCES_INPROGRESS = 1,
        IW_COMMAND_STATUS_INPROGRESS = 1,
        iwCESPending = 1,
        iwCmdExecuting = 1,
        iwCmdStatusExecuting = 1,
        iwCOMMAND_EXECUTE_IN_PROGRESS = 1,
        iwCommandExecuteInProgress = 1,
        IWCommandExecuteInProgress = 1,
        iwCommandExecutePending = 1,
        iwCommandExecuteStatus_Running = 1,
        iwCommandPending = 1,
        iwExecuteActive = 1,
        iwExecuting = 1,
        iwInProgress = 1,
        iwXStatusRunning = 1,
        kAttempted = 1,
        // ended well
        iwCommandExecuteSucceeded = 2,
        CMDEXESTAT_OK = 2,
        ExecutionSuccess = 2,
        iCES_SUCCEEDED = 2,
        imCommandSuccess = 2,
        /// <summary>
        /// A warning has the success value 2, so the status cannot tell a command that warned from
        /// one that succeeded.
        /// </summary>
        imCommandWarning = 2,
        IW_CMD_STATUS_SUCCEEDED = 2,
        IW_COMMAND_STATUS_FINISH_RETURNING_WOBJECTS = 2,
        IW_COMMAND_SUCCESSED = 2,
        iwCESSucceeded = 2,
        iwCmdExecuteStatusCompleted = 2,
        iwCmdExecuteStatusSuccess = 2,
        iwCmdExecuteSucceeded = 2,
        iwCmdStatusSucceeded = 2,
        iwCOMMAND_EXECUTE_SUCCEEDED = 2,
        IWCommandExecuteCompleted = 2,
        iwCommandExecuteCompleted = 2,
        iwCommandExecuteStatus_ExecSucceeded = 2,
        iwCommandSucceeded = 2,
        iwExecuteComplete = 2,
        iwNoError = 2,
        iwSuccess = 2,
        iwSuccessful = 2,
        iwXStatusSucceded = 2,
        kExecuted = 2,
        Saved = 2,
        Success = 2,
        // cancelled or aborted by the user
        iwCommandExecuteCancelled = 3,
        Cancelled = 3,
        CMDEXESTAT_CANCELLED = 3,
        imCommandUserCancel = 3,
        IW_CMD_STATUS_CANCELED = 3,
        IW_COMMAND_CANCELLED = 3,
        /// <summary>
        /// A user cancellation named as a failure still has the value 3, so it counts as cancelled,
        /// not as failed.
        /// </summary>
        IW_COMMAND_STATUS_FAILURE_USER_CANCELLED = 3,
        iwCanceled = 3,
        iwCancelling = 3,
        iwCESUserCanceledCommand = 3,
        iwCmdExecuteStatusCanceled = 3,
        iwCmdStatusCancelled = 3,
        iwCOMMAND_EXECUTE_CANCELED = 3,
        iwCommandExecuteAborted = 3,
        iwCommandExecuteCancel = 3,
        IWCommandExecuteCancelled = 3,
        iwCommandUserCanceled = 3,
        iwExec_canceled = 3,
        iwExecuteCancelled = 3,
        iwIsCancelled = 3,
        iwUserAborted = 3,
        iwUserCancelled = 3,
        iwXStatusCanceled = 3,
        UserCanceled = 3,
        // no connection to the server
        NotConnected = 4,
        iwCESNoConnection = 4,
        iwCmdStatusNotConnected = 4,
        iwCOMMAND_EXECUTE_LOGIN_FAILED = 4,
        iwCommandExecuteStatus_CannotConnect = 4,
        iwCommandExecuteWithServerOffline = 4,
        iwServerOffline = 4,
        kResolveOffline = 4,
        NoConnectionFailure = 4,
        // missing or invalid context items
        InvalidContextItem = 5,
        iwCmdStatusInvalid = 5,
        iwCOMMAND_EXECUTE_INVALID_INPUT = 5,
        IWCommandExecuteMissingContexts = 5,
        iwMissingContent = 5,
        // not applicable here
        CMDEXESTAT_NOTAPPLICABLE = 6,
        /// <summary>
        /// Not running and MAPI not available share 6 with not executable, so a caller learns only
        /// that the command did not apply.
        /// </summary>
        iwCommandExecuteStatus_NotRunning = 6,
        iwCmdNotExecutable = 6,
        iwCommandExecuteStatus_MAPINotAvailable = 6,
        iwCommandNotAllowed = 6,
        kNotExecuted = 6,
        // failed
        iwCommandExecuteFailed = 7,
        CMDEXESTAT_FAILED = 7,
        CMDEXESTAT_FAILEDINIT = 7,
        Error = 7,
        Exception = 7,
        ExecutionFailure = 7,
        Fail = 7,
        Failed = 7,
        iCES_FAILED = 7,
        IW_CMD_STATUS_ERROR = 7,
        IW_CMD_STATUS_FAILED = 7,
        IW_CMDEX_FAILEDBYEXCEPTION = 7,
        /// <summary>
        /// Failing before the UI appeared and failing after it both give 7, so the status alone
        /// does not say whether the user saw anything.
        /// </summary>
        IW_COMMAND_STATUS_FAILURE_BEFORE_UI_DISPLAYED = 7,
        IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED = 7,
        iwCESError = 7,
        iwCESFailed = 7,
        iwCmdExecuteFailed = 7,
        iwCmdExecuteStatusFailed = 7,
        iwCmdStatusFailed = 7,
        iwCOMMAND_EXECUTE_FAILED = 7,
        iwCommandExecuteFail = 7,
        IWCommandExecuteFailed = 7,
        iwCommandExecuteStatus_ExecFailed = 7,
        iwCommandFailed = 7,
        iwErrors = 7,
        iwExec_failed = 7,
        iwExecuteError = 7,
        iwExecuteFailed = 7,
        iwExecutionFailed = 7,
        iwFailed = 7,
        iwXStatusError = 7,
        iwXStatusFailed = 7,
        OtherApplicationError = 7,
        PluginFailed = 7,
    }

    /// <summary>
    /// How a command is offered to the host.
    /// </summary>
    public enum IWCommandType
    {
        /// <summary>
        /// These members set no numbers: Command is 0 (the default) and WApplicationCommand is 19.
        /// Putting a new member above another renumbers every member after it, which changes any
        /// number that was stored or cast.
        /// </summary>
        Command,
        IW_CMD_INSERTDOCUMENT,
        iwAPICommand,
        iwChangeProfile,
        iwCmdTpHttp,
        iwCmdTypeDocumentCmd,
        iwCommand,
        iwCommandMacro,
        iwCommandOutOfProc,
        iwCommandRegular,
        iwCommandType_Transfer,
        IWCommandTypeMenuNew,
        iwFileSystemCommand,
        iWInternal,
        iwSynchronous,
        iwSystemCommand,
        OnDemand,
        OpenWindow,
        USER_COMMAND,
        WApplicationCommand,
    }

    /// <summary>
    /// What a command's event handlers answer.
    /// </summary>
    public enum IWEnumCallbackStatusType
    {
        // go on
        iwSuccess = 0,
        /// <summary>
        /// A callback's success is 0, but IWCommandExecuteStatus.iwSuccess is 2. A value cast from
        /// one enum to the other, or parsed by the name they share, means something else.
        /// </summary>
        CLBK_OK = 0,
        CLBK_STT_NEXT = 0,
        ErrorCallbackLevelsDone = 0,
        IW_CALLBACK_CONTINUE = 0,
        iwCallbackCallSucceeded = 0,
        iwCallbackContinue = 0,
        iwCallbackYes = 0,
        iwCallBkStatusSuccess = 0,
        IWCB_SUCCESS = 0,
        iwOKCommand = 0,
        iwSucceeded = 0,
        kContinue = 0,
        // no action
        iCS_NoAction = 1,
        imCbNoCancel = 1,
        iwCALLBACK_NONE = 1,
        iwCallbackStatus_None = 1,
        iwUnknown = 1,
        iwUnknownType = 1,
        statusTypeNoAction = 1,
        // cancel
        IW_COMMAND_CALLBACK_STATUS_CANCEL = 2,
        iwCallbackCancel = 2,
        iwCallbackStatus_Abort = 2,
        IWCallbackStatusAbort = 2,
        iwCallBkStatusCancel = 2,
        iwCancel = 2,
        // try again
        iwCALLBACK_RETRY = 3,
        iwCallbackStatus_Retry = 3,
        IWCallbackStatusRetry = 3,
        iwCallBkStatusRetry = 3,
        // reconnect to the server
        iwReconnect = 8,
        // failed
        IWCallbackStatusFail = 4,
        /// <summary>
        /// The values run from 0 to 6, plus 8 for iwReconnect. No name has 7, so a 7 cast to this
        /// enum prints as the number "7".
        /// </summary>
        iwFail = 4,
        /// <summary>
        /// iwFailed is 4 here but 7 in IWCommandExecuteStatus, so failures cannot be carried from
        /// one enum to the other by name or by number.
        /// </summary>
        iwFailed = 4,
        iwFalse = 4,
        /// <summary>
        /// iwMissingContent counts as failed (4) here, while in IWCommandExecuteStatus it means
        /// invalid context items (5).
        /// </summary>
        iwMissingContent = 4,
        // notify the user
        iwNotify = 5,
        // handled remotely
        IWCallbackStatusRemote = 6,
    }

    /// <summary>
    /// The size of a command's image.
    /// </summary>
    public enum IWEnumImageSize
    {
        /// <summary>
        /// These members are numbered 0 to 6 in declaration order, so an unset size is
        /// IMAGE_SHEET_SIZE_32.
        /// </summary>
        IMAGE_SHEET_SIZE_32,
        iMageSize_24,
        IW_IMG_MEDIUM,
        IW_MEDIUM_IMAGE,
        iwImageSmall,
        Small,
        SmallImage,
    }

    /// <summary>
    /// A server's connection state; a server starts out not connected.
    /// </summary>
    public enum IWEnumConnectionMode
    {
        // not connected
        IW_MODE_NULL = 0,
        // connected
        ConnectionOnline = 1,
        /// <summary>
        /// Each alias equals ConnectionOnline (1), so a check for any one of them matches a server
        /// marked online under any other name.
        /// </summary>
        imONLINE = 1,
        IW_CONNECTED_TO_SERVER = 1,
        IW_MODE_ONLINE = 1,
        iwConnectConnected = 1,
        iwConnectionModeActive = 1,
        iwConnectionModeOnline = 1,
        iwConnectionNormal = 1,
        iwLoginSucceeded = 1,
        iwOnlineMode = 1,
        IWWeldaVoServerConnectionModeDirect = 1,
        kOnline = 1,
        ONLINE = 1,
        // working offline
        imOFFLINE = 2,
        /// <summary>
        /// Offline (2), local (3) and suspended (4) are separate from not connected (0). A test for
        /// IW_MODE_NULL alone therefore misses those servers, while comparing with ConnectionOnline
        /// covers every mode that is not online.
        /// </summary>
        IW_MODE_OFFLINE = 2,
        iwOffline = 2,
        // local mode, without the server
        iwLocalMode = 3,
        // connection suspended
        iwConnectionModeSuspended = 4,
    }

    /// <summary>
    /// How the user logs in to a server.
    /// </summary>
    public enum IWEnumLoginType
    {
        /// <summary>
        /// none is 0, the value of an unset field; iwEnumLoginWindows is 1.
        /// </summary>
        none,
        iwEnumLoginWindows,
    }
}
