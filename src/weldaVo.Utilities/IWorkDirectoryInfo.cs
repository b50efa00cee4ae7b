using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The folder facts and changes that callers make through IWorkDirectoryInfo.
    /// </summary>
    public interface IfIWorkDirectoryInfo
    {
        bool Exists { get; }

        string Name { get; }

        DateTime LastWriteTime { get; }

        IfIWorkDirectoryInfo Parent { get; }

        IfIWorkDirectoryInfo[] GetDirectories();

        IfIWorkDirectoryInfo[] GetDirectories(string searchPattern, SearchOption searchOption);

        void Delete(bool recursive);

        void MoveTo(string destDirName);
    }

    /// <summary>
    /// Creates folder information objects over System.IO.DirectoryInfo.
    /// </summary>
    public static class IWorkDirectoryInfo
    {
        public static IfIWorkDirectoryInfo CreateInstance(string path) => new WorkDirectoryInfo(new DirectoryInfo(path));

        private class WorkDirectoryInfo : IfIWorkDirectoryInfo
        {
            private readonly DirectoryInfo _info;

            public WorkDirectoryInfo(DirectoryInfo info)
            {
                _info = info;
            }

            public bool Exists => _info.Exists;

            public string Name => _info.Name;

            public DateTime LastWriteTime => _info.LastWriteTime;

            public IfIWorkDirectoryInfo Parent => _info.Parent == null ? null : new WorkDirectoryInfo(_info.Parent);

            public IfIWorkDirectoryInfo[] GetDirectories() => Wrap(_info.GetDirectories());

            public IfIWorkDirectoryInfo[] GetDirectories(string searchPattern, SearchOption searchOption) => Wrap(_info.GetDirectories(searchPattern, searchOption));

            public void Delete(bool recursive) => _info.Delete(recursive);

            public void MoveTo(string destDirName) => _info.MoveTo(destDirName);

            private static IfIWorkDirectoryInfo[] Wrap(DirectoryInfo[] infos) => infos.Select(i => (IfIWorkDirectoryInfo)new WorkDirectoryInfo(i)).ToArray();
        }
    }

    /// <summary>
    /// The file calls the client makes, behind one place.
    /// </summary>
    public static class IWorkFile
    {
        public static bool Exists(string path) => File.Exists(path);

        public static FileStream Create(string path) => File.Create(path);
    }

    /// <summary>
    /// The folders of the user the client works in.
    /// </summary>
    public static class FolderUtil
    {
        /// <summary>
        /// The user's temporary folder.
        /// </summary>
        public static string GetUserTempPath() => Path.GetTempPath();

        /// <summary>
        /// The user's known folder (Downloads is the Downloads folder of the user's home); with
        /// create, it is created when missing.
        /// </summary>
        public static string GetPath(KnownFolder folder, bool create)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder.ToString());
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// The user's folders FolderUtil.GetPath knows.
    /// </summary>
    public enum KnownFolder
    {
        Downloads,
    }

    /// <summary>
    /// Facts about the environment the client reports to the product log.
    /// </summary>
    public static class CloudUtils
    {
        /// <summary>
        /// True when a file can be created in the folder (which is created when missing).
        /// </summary>
        public static bool IsDirectoryWritable(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                string probe = Path.Combine(path, Path.GetRandomFileName());
                using (File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Finds COM classes and creates objects of them, behind one place.
    /// </summary>
    public static class IWorkType
    {
        public static Type GetTypeFromCLSID(Guid clsid) => Type.GetTypeFromCLSID(clsid, true);
    }

    /// <summary>
    /// Creates objects of a type, behind one place.
    /// </summary>
    public static class IWorkActivator
    {
        public static object CreateInstance(Type type) => Activator.CreateInstance(type);

        /// <summary>
        /// Creates the public class typeName of the assembly file, with the assembly's folder as
        /// the current directory meanwhile, so that what it loads beside itself is found.
        /// </summary>
        public static ObjectHandle CreateInstanceFromCurrentDirectory(string assemblyFile, string typeName)
        {
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(Path.GetFullPath(assemblyFile));
            try
            {
                return Activator.CreateInstanceFrom(assemblyFile, typeName);
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }
    }
}
