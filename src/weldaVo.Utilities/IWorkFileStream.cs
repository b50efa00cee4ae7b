/*
 * Opens files as streams through one static call, passing mode, access and sharing straight to
 * FileStream.
 */
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Opens file streams.
    /// </summary>
    public static class IWorkFileStream
    {
        /// <summary>
        /// The caller owns the returned stream and must dispose it to release the file handle.
        /// </summary>
        public static Stream Open(string fileName, FileMode mode, FileAccess access, FileShare share) =>
            new FileStream(fileName, mode, access, share);
    }
}
