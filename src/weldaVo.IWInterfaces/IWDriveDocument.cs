namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A document kept in the local drive folder: its profile and the local files it is kept in.
    /// </summary>
    public interface IWDriveDocument
    {
        /// <summary>
        /// The profile of the document the drive keeps.
        /// </summary>
        IWDocument DriveProfile { get; }

        /// <summary>
        /// The same profile, as the open command reads it.
        /// </summary>
        IWDocument DocumentProfile { get; }

        /// <summary>
        /// The local files of the document, the drive's own first.
        /// </summary>
        string[] Paths { get; }

        /// <summary>
        /// True when the drive's file is there.
        /// </summary>
        bool Downloaded { get; }

        /// <summary>
        /// True when the document is checked out by the user at this device.
        /// </summary>
        bool CheckedOutLocally { get; }

        /// <summary>
        /// True when the drive's file was changed since its profile was written.
        /// </summary>
        bool Updated { get; }

        /// <summary>
        /// Downloads the document into the drive's file; true when it is there.
        /// </summary>
        bool TakeOffline();

        /// <summary>
        /// Downloads the document to the file with its profile; an existing file is replaced when
        /// overwrite is set. True when the file is there.
        /// </summary>
        bool DownloadFile(string filePath, bool overwrite);
    }

    /// <summary>
    /// The service that hands a document's file to a viewer: it downloads the version to the path
    /// and records the history entry of the given type.
    /// </summary>
    public interface IiClient
    {
        void GetDocumentFile(IWDocument document, string filePath, bool checkOut, IWDocumentHistoryType historyType);
    }
}

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Who mailed which document and when, as kept with a mailed file.
    /// </summary>
    public interface IWMailFileProperties
    {
        string DocumentId { get; set; }

        string Database { get; set; }

        string SenderId { get; set; }

        string SenderEmail { get; set; }

        System.DateTime LastModified { get; set; }

        string ToXml();
    }
}
