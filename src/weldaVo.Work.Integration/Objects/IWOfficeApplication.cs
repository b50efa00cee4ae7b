using System;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// An Office application the client drives through automation: the running instance, else
    /// one it started. Dispose lets it go; an instance it started quits then, unless the user
    /// was left a file open in it (a comparison).
    /// </summary>
    public interface IWOfficeApplication : IDisposable
    {
        /// <summary>
        /// The application's name, as it gives it ("Microsoft Word").
        /// </summary>
        string Name { get; }

        /// <summary>
        /// True when the file (by its full path, in any case) is open in the application.
        /// </summary>
        bool IsFileOpened(string filePath);

        /// <summary>
        /// Opens the file read-only, prints it and closes it again; false when it is already
        /// open in the application (its changes may not be saved) or the application fails.
        /// </summary>
        bool PrintoutOpenedFile(string filePath);
    }
}
