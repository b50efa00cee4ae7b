using System;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Finds the documents the drive keeps: the files under the drive folder (weldaVo\Work\Drive
    /// under the user's local application data) whose profile, kept with the file, names the
    /// document.
    /// </summary>
    public class WDriveDocumentFactory
    {
        public static WDriveDocumentFactory Instance { get; } = new WDriveDocumentFactory();

        /// <summary>
        /// The drive folder; null when there is none.
        /// </summary>
        public static string DriveFolder
        {
            get
            {
                string folder = Path.Combine(IWorkEnvironment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work", "Drive");
                return Directory.Exists(folder) ? folder : null;
            }
        }

        /// <summary>
        /// The drive's document with that version id, or null when the drive does not keep it.
        /// </summary>
        public IWDriveDocument CreateDocumentById(string id)
        {
            string folder = DriveFolder;
            if (folder == null || string.IsNullOrEmpty(id))
                return null;
            IWDocument wanted = WDocumentManager.GetPartialDocumentInfoFromID(id);
            foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.Contains(":")))
            {
                IWDocument profile = WDocProfileManager.GetWDocumentFromPath(file, false);
                if (profile != null && profile.HasSameID(wanted))
                    return new WDriveDocument(profile, file);
            }
            return null;
        }
    }

    /// <summary>
    /// A document the drive keeps in its file, with the profile written with that file.
    /// </summary>
    public class WDriveDocument : IWDriveDocument
    {
        public WDriveDocument(IWDocument profile, string path)
        {
            DriveProfile = profile;
            Paths = new[] { path };
        }

        public IWDocument DriveProfile { get; }

        public IWDocument DocumentProfile => DriveProfile;

        public string[] Paths { get; }

        public bool Downloaded => FileUtil.FileExists(Paths[0]) == 1;

        public bool CheckedOutLocally => DriveProfile.IsDocumentCheckedOutByMeAtThisDevice;

        public bool Updated => Downloaded && WDocumentManager.IsWorkSiteFileModified(DriveProfile);

        public bool TakeOffline() => DownloadFile(Paths[0], true);

        public bool DownloadFile(string filePath, bool overwrite)
        {
            if (FileUtil.FileExists(filePath) == 1 && !overwrite)
                return true;
            IWWeldaVoServer server = DriveProfile.Server ?? WServerMgr.Instance.PreferredServer;
            if (server == null || !FileUtil.DeleteFile(filePath)
                || !server.RestAgency.DocumentAgent.DownloadDocument(DriveProfile, filePath, IWEnumAttemptFileOperation.mimDownload))
                return false;
            WDocProfileManager.WriteDocumentProfile(DriveProfile, filePath);
            return true;
        }
    }

    /// <summary>
    /// When a document opens in the server's web client instead of a local program: when the
    /// options turn it on ("OpenInWebClient" = 1) for opens, of PDF documents when the type is
    /// checked.
    /// </summary>
    public static class NgcUtility
    {
        public static bool CanOpenInNgc(IWDocument wDoc, IWEnumAttemptFileOperation op, bool checkType)
        {
            return wDoc != null && WOptionsSettings.OpenInWebClient && (op == IWEnumAttemptFileOperation.mimOpen || op == IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY)
                && (!checkType || WDocumentManager.IsPDF(wDoc));
        }

        /// <summary>
        /// True when the options turn the desktop apps of Microsoft 365 off ("M365ForDesktopDisabled" = 1).
        /// </summary>
        public static bool IsM365ForDesktopDisabled() => WOptionsSettings.M365ForDesktopDisabled;
    }

    /// <summary>
    /// The co-authoring save under way, if any; the version picker leaves the checkout alone
    /// during one.
    /// </summary>
    public class NgCoAuthoringContext
    {
        public static NgCoAuthoringContext Context { get; set; }

        public bool InCoAuthoringSave { get; set; }
    }

    /// <summary>
    /// A document being co-authored: its checkout is held by the online co-authoring session,
    /// whose address (an http or https URL) is its checkout path.
    /// </summary>
    public class WCoauthoredDocument
    {
        /// <summary>
        /// The co-authored document a file name stands for: valid when the name is such an address.
        /// </summary>
        public WCoauthoredDocument(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public bool IsValid => IsCoauthoredDocument(FileName);

        public static bool IsCoauthoredDocument(string checkoutPath) => UrlUtil.IsValidURL(checkoutPath, true);
    }
}
