namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The command that saves a file (an e-mail's attachment) as a new version of a server
    /// document: the file, the document (else the one the file's properties or the browse dialog
    /// name), the server, which dialogs show, and the version made.
    /// </summary>
    public interface IWSaveAttAsVersionCmd : IWCommand
    {
        string FileFullName { get; set; }

        IWDocument ServerDocument { get; set; }

        IWWeldaVoServer CurrentServer { get; set; }

        bool DeleteFilePostNewVersion { get; set; }

        bool ShowBrowseForm { get; set; }

        bool ShowNewVersionForm { get; set; }

        IWDocument ReturnedVersion { get; }
    }
}
