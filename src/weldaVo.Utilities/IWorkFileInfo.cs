/*
 * Wraps System.IO.FileInfo behind the IfIWorkFileInfo interface: the static factory builds a
 * FileInfo for the path and hands back a private wrapper that forwards length, existence, name and
 * deletion to it, so callers see only the interface.
 */
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The file facts that callers read through IWorkFileInfo.
    /// </summary>
    public interface IfIWorkFileInfo
    {
        long Length { get; }

        bool Exists { get; }

        string Name { get; }

        void Delete();
    }

    /// <summary>
    /// Creates file information objects over System.IO.FileInfo.
    /// </summary>
    public static class IWorkFileInfo
    {
        /// <summary>
        /// The path need not exist; a missing file gives an object whose Exists is false.
        /// </summary>
        public static IfIWorkFileInfo CreateInstance(string fileName) => new WorkFileInfo(new FileInfo(fileName));

        private class WorkFileInfo : IfIWorkFileInfo
        {
            private readonly FileInfo _info;

            public WorkFileInfo(FileInfo info)
            {
                _info = info;
            }

            /// <summary>
            /// Throws for a missing file, as FileInfo.Length does; check Exists first.
            /// </summary>
            public long Length => _info.Length;

            public bool Exists => _info.Exists;

            public string Name => _info.Name;

            public void Delete() => _info.Delete();
        }
    }
}
