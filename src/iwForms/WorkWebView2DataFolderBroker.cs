/*
 * Picks and maintains per-caller WebView2 user data folders, whose paths combine a root, the
 * runtime version, the process name and the caller id. The first GetFolderPathForNewInstance call
 * for a caller in this process tidies leftovers from earlier sessions and returns the base folder.
 * Later calls return an "alt" folder numbered by how many locks the caller has taken.
 * LockFolderForCurrentSession raises that count and, on the first lock, writes an empty .lock file
 * beside the base folder. The static _cache carries these counts between the two methods, so a
 * caller's path request should come before its lock. RemoveOldDataFolders separately deletes stale
 * version folders under the temp root.
 */
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IO = System.IO;

namespace iwForms
{
    /// <summary>
    ///     Clean old folders
    ///     WARNING: This method is called only once per session, presumably from constructor of WebView2 wrapper
    /// </summary>
    public static class WorkWebView2DataFolderBroker
    {
        private const string ALT_FOLDER_NAME = "alt";
        private const string RELATIVE_PATH_IN_TEMP = @"weldaVo\WebView2";
        private const string FOLDER_NAME_PREFIX = "iw";
        private const string LOCK_FILE_EXT = ".lock";
        /// <summary>
        /// Maps each caller id to a count. The count is 0 after a first folder request with no lock
        /// yet; otherwise it is the number of LockFolderForCurrentSession calls. A caller has no
        /// entry until one of these two methods runs for it.
        /// </summary>
        private static Dictionary<string, int> _cache = new Dictionary<string, int>();

        #region test support methods

        internal static void Reset()
        {
            _cache.Clear();
        }

        #endregion

        #region api methods

        public static string GetFolderPathForNewInstance(string callerId)
        {
            // The result stays empty only if GetBaseDataFolderPath throws. It is null when that
            // method finds no usable version or runs under a test host.
            var path = string.Empty;

            try
            {
                path = GetBaseDataFolderPath(callerId);

                if (_cache.ContainsKey(callerId))
                {
                    // Example: with a base path ending in "iwapp.main" and a count of 2, the
                    // result ends in "iwapp.main.alt.2". Each later instance of the caller
                    // therefore gets a folder numbered by the locks taken earlier in this session.
                    if (_cache[callerId] > 0)
                    {
                        // folder is locked, let's use alt (alternative)
                        path = $"{path}.{ALT_FOLDER_NAME}.{_cache[callerId]}";

                        Log.Info($"browser cache folder for '{callerId}' is locked, use alt folder: {path}");
                    }
                    else
                    {
                        // folder does not exist, do nothing
                    }
                }
                else
                {
                    // Only reached while the caller has no entry in _cache, so leftovers from
                    // earlier sessions are tidied just once per caller per process.
                    CleanupLockedDataFolders(path);

                    // Note: Here we make sure that, no matter how many instances of a particular caller we raise
                    // only the first one gets a clean folder, others already running are to be considered as one
                    _cache.Add(callerId, 0);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex);
            }

            return path;
        }

        public static void LockFolderForCurrentSession(string callerId)
        {
            try
            {
                if (_cache.ContainsKey(callerId))
                {
                    _cache[callerId] = _cache[callerId] + 1;
                }
                else
                {
                    _cache.Add(callerId, 1);
                }

                // Only the first lock writes the lock file. At the next session's first request,
                // its presence tells CleanupLockedDataFolders that the base folder was in use.
                if (_cache[callerId] == 1)
                {
                    // create lock
                    try
                    {
                        // When the base path is null, the lock file is skipped but the count has
                        // already risen. The next folder request still gets an alt path.
                        var basePath = GetBaseDataFolderPath(callerId);
                        if (!string.IsNullOrEmpty(basePath))
                        {
                            var path = $"{basePath}{LOCK_FILE_EXT}";
                            if (!IWorkFile.Exists(path))
                            {
                                // The object returned by Create is disposed at once, leaving only
                                // an empty file behind.
                                IWorkFile.Create(path).Dispose();
                                Log.Debug($"created emtpy lock file: {path}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, $"failed to create empty lock file for '{callerId}'");
                    }
                }

                Log.Info($"locked browser cache folder for '{callerId}', count: n");
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex);
            }
        }

        #endregion


        /// <summary>
        /// Only logs warnings, when the temp path does not begin with the profile's default
        /// AppData\Local\Temp; the check ignores case. It changes nothing.
        /// </summary>
        private static void LogUserEnvironment()
        {
            var tempPath = IO.Path.GetTempPath();
            var expected = Environment.ExpandEnvironmentVariables(@"%USERPROFILE%\AppData\Local\Temp");
            var sc = StringComparison.OrdinalIgnoreCase;
            if (!tempPath.StartsWith(expected, sc))
            {
                WProdCloudLog.Warn("At least one of environment variables TMP or TEMP has a value that is different from Windows default");
                WProdCloudLog.Warn("In order for WebView2 browser to work correctly the current user should have full access to this location");
                WProdCloudLog.Warn($"Current value for temporary directory path: {tempPath}");
                WProdCloudLog.Warn($"Expected value for temporary directory path: {expected}");
            }
        }

        // only suitable for use in this class
        private static string GetBaseDataFolderPath(string callerId)
        {
            // Under testhost or vstest processes, and when no runtime version is found, the method
            // returns null. Callers then get a null path.
            var processName = IWorkProcess.GetCurrentProcess().ProcessName.ToLowerInvariant();

            // when running tests, the process name is "testhost"
            if (processName.StartsWith("testhost") || processName.StartsWith("vstest"))
                return null;

            var version = IWorkWebView2Core.GetAvailableBrowserVersionString(WOptionsSettings.WebView2.WebView2ExecutableFolder);

            if (string.IsNullOrWhiteSpace(version))
                return null;

            CloudLog.WebView2RuntimeVersion = version;

            // the first path for getting WebView2 data folder
            var localPath = string.Empty;
            // A machine-wide WebView2dataDir registry value, with environment variables expanded,
            // takes precedence over the user temp path. Both roots are followed by
            // weldaVo\WebView2, the version, and "iw" plus the process name, a dot and the caller
            // id.
            var localKey = RegistryHandler.GetStringValue(Registry.LocalMachine, @"Software\weldaVo\Work\10.0\Common\Options\", "WebView2dataDir", localPath);
            if (!string.IsNullOrWhiteSpace(localKey))
            {
                return IO.Path.Combine(Environment.ExpandEnvironmentVariables(localKey), RELATIVE_PATH_IN_TEMP, version, FOLDER_NAME_PREFIX + processName + "." + callerId);
            }

            LogUserEnvironment();

            // the third path for getting WebView2 data folder
            var thirdPath = IO.Path.Combine(FolderUtil.GetUserTempPath(), RELATIVE_PATH_IN_TEMP, version, FOLDER_NAME_PREFIX + processName + "." + callerId);
            // Writability is only logged; the path is returned either way.
            var dirState = CloudUtils.IsDirectoryWritable(thirdPath) ? "writable" : "not writable";
            WProdCloudLog.Info($"The WebView2 data directory (3) is {dirState}: {thirdPath}");
            return thirdPath;
        }

        /// <summary>
        /// Reconciles the previous session's leftovers for one base folder. The highest-numbered
        /// alt folder becomes the new base, the other alt folders and the old base are removed, and
        /// a base folder flagged by a .lock file is discarded. It does nothing if the base folder
        /// does not exist.
        /// </summary>
        private static void CleanupLockedDataFolders(string baseFolderPath)
        {
            var baseDirInfo = IWorkDirectoryInfo.CreateInstance(baseFolderPath);

            if (!baseDirInfo.Exists)
                return;

            var folderName = baseDirInfo.Name;
            var maxAltCount = 0;
            // The wildcard narrows the candidates, and the regex reads the trailing number. Names
            // without a numeric suffix are ignored. Example: alt.1, alt.3 and alt.x give a
            // maxAltCount of 3.
            foreach (var dirInfo in baseDirInfo.Parent.GetDirectories($"{folderName}.{ALT_FOLDER_NAME}.*", IO.SearchOption.TopDirectoryOnly))
            {
                var match = Regex.Match(dirInfo.Name, $@".{ALT_FOLDER_NAME}.(\d+)$");
                if (match.Success && int.TryParse(match.Groups[1].Value, out var i) && i > maxAltCount)
                {
                    maxAltCount = i;
                }
            }

            if (maxAltCount > 0)
            {
                Log.Debug($"found {maxAltCount} '{ALT_FOLDER_NAME}' folders");

                // delete the original folder
                try
                {
                    Log.Debug($"delete folder '{baseDirInfo.Name}'");
                    baseDirInfo.Delete(true);
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, $"deleting folder {folderName}");
                }

                // delete folders [alt.1... alt.max-1]
                for (var i = 1; i < maxAltCount; i++)
                {
                    var dirInfo = IWorkDirectoryInfo.CreateInstance($"{baseFolderPath}.{ALT_FOLDER_NAME}.{i}");
                    if (dirInfo.Exists)
                    {
                        try
                        {
                            Log.Debug($"delete folder '{dirInfo.Name}'");
                            dirInfo.Delete(true);
                        }
                        catch (Exception ex)
                        {
                            WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, $"deleting folder {dirInfo.Name}");
                        }
                    }
                }

                // The highest-numbered alt folder is moved onto the base path. Example: with alt.1
                // through alt.3, alt.3 becomes the base and alt.1 and alt.2 are deleted.
                var olderDirInfo = IWorkDirectoryInfo.CreateInstance($@"{baseFolderPath}.{ALT_FOLDER_NAME}.{maxAltCount}");
                var lastWriteTimeFolderName = olderDirInfo.Name;

                try
                {
                    olderDirInfo.MoveTo(baseFolderPath);
                    Log.Debug($"renamed folder '{lastWriteTimeFolderName}' to '{folderName}'");
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, $"moving folder {lastWriteTimeFolderName}");
                }
            }

            // look for the lock file
            var lockFileInfo = IWorkFileInfo.CreateInstance(baseFolderPath + LOCK_FILE_EXT);
            if (lockFileInfo.Exists)
            {
                Log.Debug($"found lock file: {lockFileInfo.Name}");

                // if the folder is still there, delete it
                if (maxAltCount == 0)
                {
                    try
                    {
                        Log.Debug($"delete folder '{baseDirInfo.Name}'");
                        baseDirInfo.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, $"deleting folder {folderName}");
                    }
                }

                // delete the lock file
                try
                {
                    Log.Debug($"delete lock file '{lockFileInfo.Name}'");
                    lockFileInfo.Delete();
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, $"deleting lock file for {folderName}");
                }
            }

            // check if we want to clear the cache about each starting of iWork
            if (WOptionsSettings.WebView2.ResetCacheFolderOnStartup)
            {
                try
                {
                    Log.Info($"ResetCacheFolderOnStartup option is on, delete folder '{baseDirInfo.Name}'");
                    baseDirInfo.Delete(true);
                }
                catch (Exception ex)
                {
                    Log.Warn($"failed to delete folder {folderName}, reason: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Scans only the user temp root, not a root set in the registry. It deletes any subfolder
        /// last written more than 14 days ago whose name differs from the current runtime version.
        /// Deletions share one catch, so the first failed delete stops the remaining ones.
        /// </summary>
        public static void RemoveOldDataFolders()
        {
            Log.TraceEnter();

            try
            {
                var webView2Path = IO.Path.Combine(FolderUtil.GetUserTempPath(), RELATIVE_PATH_IN_TEMP);
                var webView2Folder = IWorkDirectoryInfo.CreateInstance(webView2Path);

                if (!webView2Folder.Exists)
                {
                    Log.TraceExit($"'{webView2Folder.Name}' does not exist");
                    return;
                }

                var webView2Version = IWorkWebView2Core.GetAvailableBrowserVersionString(WOptionsSettings.WebView2.WebView2ExecutableFolder);

                if (string.IsNullOrEmpty(webView2Version))
                {
                    Log.TraceExit("Can not get browser version");
                    return;
                }

                var foldersToRemove = new List<IfIWorkDirectoryInfo>();

                foreach (var workFolder in webView2Folder.GetDirectories())
                {
                    // Example: a folder named after the current version is kept at any age. A
                    // folder with another version name, last written 20 days ago, is removed; one
                    // written 10 days ago is kept.
                    if ((DateTime.Now - workFolder.LastWriteTime).TotalDays > 14 && workFolder.Name.CompareTo(webView2Version) != 0)
                    {
                        foldersToRemove.Add(workFolder);
                    }
                }

                if (foldersToRemove.Any())
                {
                    foreach (var folderToRemove in foldersToRemove)
                    {
                        Log.Debug($"Removing '{folderToRemove.Name}'...");
                        folderToRemove.Delete(true);
                        Log.Debug($"Removed");
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.ThirdParty, ex, "deleting old cache folders");
            }

            Log.TraceExit();
        }
    }
}
