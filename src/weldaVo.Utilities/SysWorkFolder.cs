using System;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The client's local work folder: documents are kept under DocumentRoot, one subfolder a
    /// workspace.
    /// </summary>
    public static class SysWorkFolder
    {
        /// <summary>
        /// weldaVo\Work\Documents under the user's local application data; created when missing.
        /// </summary>
        public static string DocumentRoot
        {
            get
            {
                string root = Path.Combine(IWorkEnvironment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "weldaVo", "Work", "Documents");
                Directory.CreateDirectory(root);
                return root;
            }
        }
    }
}
