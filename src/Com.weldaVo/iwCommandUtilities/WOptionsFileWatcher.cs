/*
 * Watches the options file imWorkOptions.xml in two configuration folders, one under the roaming
 * and one under the local application data folder, and turns any change to it into an
 * OnOptionsFileChanged notification. The constructor creates each folder when needed and starts
 * both watchers at once, so events can arrive as soon as construction returns. Every change,
 * creation, deletion or rename from either watcher goes through File_Changed, which raises the
 * event with a null sender. Dispose releases both watchers.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.IO;

namespace Com.weldaVo.iwCommandUtilities
{
    public class WOptionsFileWatcher : IDisposable, IWOptionsFileWatcher
    {
        private readonly FileSystemWatcher m_oAppDataFileSystemWatcher = new FileSystemWatcher();
        private readonly FileSystemWatcher m_oLocalAppDataFileSystemWatcher = new FileSystemWatcher();

        public WOptionsFileWatcher()
        {
            InitializeFileWatchers();
        }
        public delegate void OptionsFileChangedHandler(object source, EventArgs e);
        public event OptionsFileChangedHandler OnOptionsFileChanged;

        /// <summary>
        /// Explicit interface event: a subscriber given as a plain EventHandler is wrapped in the
        /// class's own delegate type, so it joins the same invocation list as direct subscribers of
        /// OnOptionsFileChanged.
        /// </summary>
        event EventHandler IWOptionsFileWatcher.OnOptionsFileChanged
        {
            add { OnOptionsFileChanged += new OptionsFileChangedHandler(value); }
            remove { OnOptionsFileChanged -= new OptionsFileChangedHandler(value); }
        }

        private void InitializeFileWatchers()
        {
            // create a FileSystemWatcher instance for App data options folder and intialize watchers
            m_oAppDataFileSystemWatcher.Path = GetConfigDir(false);
            // LastWrite covers saves in place, while FileName catches the file being created,
            // deleted or replaced through a rename.
            m_oAppDataFileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            m_oAppDataFileSystemWatcher.Filter = "imWorkOptions.xml";
            // All four event kinds share one handler because listeners are told only that the
            // options may differ, not how.
            m_oAppDataFileSystemWatcher.Changed += File_Changed;
            m_oAppDataFileSystemWatcher.Created += File_Changed;
            m_oAppDataFileSystemWatcher.Deleted += File_Changed;
            m_oAppDataFileSystemWatcher.Renamed += File_Changed;
            m_oAppDataFileSystemWatcher.EnableRaisingEvents = true;
            // create a FileSystemWatcher instance for Local App data options folder and intialize watchers
            m_oLocalAppDataFileSystemWatcher.Path = GetConfigDir(true);
            m_oLocalAppDataFileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            m_oLocalAppDataFileSystemWatcher.Filter = "imWorkOptions.xml";
            m_oLocalAppDataFileSystemWatcher.Changed += File_Changed;
            m_oLocalAppDataFileSystemWatcher.Created += File_Changed;
            m_oLocalAppDataFileSystemWatcher.Deleted += File_Changed;
            m_oLocalAppDataFileSystemWatcher.Renamed += File_Changed;
            m_oLocalAppDataFileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// The directory is created before it is returned because a watcher's Path must name an
        /// existing folder; EnsurePathExists only logs a failure to create it and does not throw.
        /// </summary>
        private static string GetConfigDir(bool bLocalAppData)
        {
            // Gives, for example, LocalApplicationData\weldaVo\Work\Configs\ when bLocalAppData is
            // true, otherwise the same tail under the roaming ApplicationData folder.
            string sDir = bLocalAppData ? Path.Combine(IWorkEnvironment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"weldaVo\", @"Work\", @"Configs\")
                               : Path.Combine(IWorkEnvironment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"weldaVo\", @"Work\", @"Configs\");

            EnsurePathExists(sDir);

            return sDir;
        }

        private static void EnsurePathExists(string sPath)
        {
            if (!Directory.Exists(sPath))
            {
                try
                {
                    Directory.CreateDirectory(sPath);
                }
                catch (Exception e)
                {
                    Log.PublishException(ExceptionType.Error, e, e.Message);
                }
            }
        }

        /// <summary>
        /// FileSystemWatcher raises events on a thread-pool thread, so subscribers run off the
        /// constructing thread, and one save can produce several calls. The source and file name
        /// are dropped, so a listener cannot tell which of the two folders changed.
        /// </summary>
        private void File_Changed(object sender, FileSystemEventArgs e)
        {
            // handle file changed event
            OnOptionsFileChanged?.Invoke(null, new EventArgs());
        }

        #region IDisposable implementation - Public Methods

        #region - public custom methods.

        public void Dispose()
        {
            // dispose all system resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDisposable implementation - Protected Methods

        #region – protected variable declarations

        private bool bDisposed;

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // bDisposed makes a second Dispose do nothing; a call with disposing false releases
            // nothing here.
            if (disposing && !bDisposed)
            {
                m_oAppDataFileSystemWatcher?.Dispose();
                m_oLocalAppDataFileSystemWatcher?.Dispose();
                bDisposed = true;
            }
        }

        #endregion

        #endregion

    }
}
