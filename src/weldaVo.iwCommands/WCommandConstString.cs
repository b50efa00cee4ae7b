namespace weldaVo.iwCommands
{
    /// <summary>
    /// The names of the context items the open commands read and return.
    /// </summary>
    public static class WCommandConstString
    {
        public const string AlwaysLatestVersion = "weldaVo.AlwaysLatestVersion";
        public const string AuditTrailType = "weldaVo.AuditTrailType";
        public const string Browse_Caption = "weldaVo.Browse.Caption";
        public const string Browse_FilterTypes = "weldaVo.Browse.FilterTypes";
        public const string Command_CustomProperties = "weldaVo.Command.CustomProperties";
        public const string IgnoreInUseFile = "weldaVo.IgnoreInUseFile";
        public const string LogAuditTrail = "weldaVo.LogAuditTrail";
        public const string OPEN_ALLOW_DOWNLOAD = "weldaVo.Open.AllowDownload";
        public const string OPEN_SELECTED_DOCUMENTS = "weldaVo.Open.SelectedDocuments";
        public const string Open_DownloadedFileFullNames = "weldaVo.Open.DownloadedFileFullNames";
        public const string Open_DriveFiles = "weldaVo.Open.DriveFiles";
        public const string Open_Files2CloseAndReopen = "weldaVo.Open.Files2CloseAndReopen";
        public const string SelectedWObject = "weldaVo.SelectedWObject";
        public const string SelectedWObjects = "weldaVo.SelectedWObjects";
        public const string UnitTest = "weldaVo.UnitTest";

        /// <summary>
        /// The custom property that tells who asked for the open, and its value when the local
        /// web server of the dialogs' pages did.
        /// </summary>
        public const string ShellFileOpenCommandOrigin = "origin";
        public const string CALLED_FROM_ZIP_HTTP_SERVER = "zip_http_server";
    }

    /// <summary>
    /// The names of the context items every command may be given.
    /// </summary>
    public static class WConstString
    {
        public const string CommandButton = "weldaVo.CommandButton";
        public const string CommandList = "weldaVo.CommandList";
        public const string LocalFileFullName = "weldaVo.Local.FileFullName";
        public const string SelectedCommand = "weldaVo.SelectedCommand";
    }

    /// <summary>
    /// The names of the context items of the drive's open.
    /// </summary>
    public static class WCommandContextItemNames
    {
        public const string IgnoreInUseFile = WCommandConstString.IgnoreInUseFile;
        public const string SelectedWObject = WCommandConstString.SelectedWObject;
    }

    public static class Constants
    {
        /// <summary>
        /// The names of the context items of the download and sync commands.
        /// </summary>
        public static class ContextItemNames
        {
            public const string CALLED_FROM_IWLNRL = "weldaVo.CalledFromIwlnrl";
            public const string IGNORE_DOC_CONFLICT = "weldaVo.IgnoreDocumentConflict";
            public const string REANDER_SELECTED_WOBJ = WCommandConstString.SelectedWObject;
            public const string REANDER_SELECTED_WOBJS = WCommandConstString.SelectedWObjects;
            public const string REANDER_UPDATED_DOCUMENT = "weldaVo.UpdatedDocument";
            public const string SHOW_WAIT_CURSOR = "weldaVo.ShowWaitCursor";
            public const string UNIT_TEST = WCommandConstString.UnitTest;
        }
    }
}
