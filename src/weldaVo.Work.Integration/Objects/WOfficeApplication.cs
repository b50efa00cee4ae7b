using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// What the Office applications share: the instance (the running one, found by its ProgId,
    /// else a new one), the files open in it, printing and letting it go.
    /// </summary>
    public abstract class WOfficeApplication<TApp> : IWOfficeApplication where TApp : class
    {
        private readonly bool _started;

        protected WOfficeApplication(string progId, Func<TApp> create)
        {
            App = Running(progId);
            if (App == null)
            {
                App = create();
                _started = true;
                Log.Debug($"started {progId}");
            }
        }

        protected TApp App { get; private set; }

        public abstract string Name { get; }

        /// <summary>
        /// The full paths of the files open in the instance.
        /// </summary>
        protected abstract IEnumerable<string> OpenedFiles { get; }

        /// <summary>
        /// The file extensions (without the dot) the application compares.
        /// </summary>
        protected virtual string[] Extensions => new string[0];

        /// <summary>
        /// Opens the file read-only, prints it and closes it.
        /// </summary>
        protected abstract void Print(string filePath);

        protected abstract void Quit();

        public bool IsFileOpened(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || App == null)
                return false;
            string full = Path.GetFullPath(filePath);
            return OpenedFiles.Any(f => string.Equals(f, full, StringComparison.OrdinalIgnoreCase));
        }

        public bool PrintoutOpenedFile(string filePath)
        {
            if (App == null || !File.Exists(filePath) || IsFileOpened(filePath))
                return false;
            try
            {
                Print(filePath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"{Name} could not print {filePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// True when the file exists and is of a type the application compares.
        /// </summary>
        protected bool Opens(string filePath) => File.Exists(filePath)
            && Extensions.Contains(Path.GetExtension(filePath).TrimStart('.'), StringComparer.OrdinalIgnoreCase);

        public void Dispose()
        {
            if (App == null)
                return;
            try
            {
                if (_started && !OpenedFiles.Any())
                    Quit();
                if (Marshal.IsComObject(App))
                    Marshal.ReleaseComObject(App);
            }
            catch (Exception ex)
            {
                Log.Warn($"{Name}: {ex.Message}");
            }
            App = null;
        }

        /// <summary>
        /// The running instance of the ProgId, or null (none runs, or the system cannot tell).
        /// </summary>
        private static TApp Running(string progId)
        {
            try
            {
                return Marshal.GetActiveObject(progId) as TApp;
            }
            catch (Exception ex)
            {
                Log.Debug($"no running {progId}: {ex.Message}");
                return null;
            }
        }
    }
}
