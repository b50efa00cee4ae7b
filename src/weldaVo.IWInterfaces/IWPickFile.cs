namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Picks the version of a document that a file operation acts on, with the prompts it takes.
    /// </summary>
    public interface IWPickFile
    {
        /// <summary>
        /// The version to act on, or null; reading it runs the whole pick again.
        /// </summary>
        IWDocument GetPreferredVersion { get; }

        string ApplicationName { get; set; }

        IWIntegratedApplication IntegratedApplication { get; set; }

        /// <summary>
        /// The operation asked for; after the pick, the one to carry out.
        /// </summary>
        IWEnumAttemptFileOperation FileOperation { get; set; }

        bool AlwaysLatest { get; set; }

        bool NoVersionPrompts { get; set; }

        bool NoUITest { get; set; }
    }

    /// <summary>
    /// An application integrated with the client (such as Word) through which a file is opened;
    /// the host that runs the command hands it in as the context item "IntegratedApplication".
    /// </summary>
    public interface IWIntegratedApplication
    {
        /// <summary>
        /// True when the application has the file open, with the document it has it open as.
        /// </summary>
        bool IsFileOpened(string path, out IWIntegratedDocument document);
    }

    /// <summary>
    /// A file as an integrated application has it open.
    /// </summary>
    public interface IWIntegratedDocument
    {
        bool IsReadOnly { get; }
    }

    /// <summary>
    /// A document known by its id alone, its profile not read yet.
    /// </summary>
    public interface IWPartialDocument : IWObject
    {
    }
}
