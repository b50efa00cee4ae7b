using System;
using System.Globalization;
using System.IO;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Where documents are kept on disk and how they are named. A document's file is
    /// SysWorkFolder.DocumentRoot\&lt;workspace&gt;\&lt;name&gt; (&lt;number&gt;.&lt;version&gt;).&lt;extension&gt;,
    /// the workspace folder being the workspace's name, else the library's; a virtual document
    /// takes its number and version from its virtual id ("offline!42.0" gives "(42.0)").
    /// </summary>
    public static class WDocumentManager
    {
        /// <summary>
        /// A document known only by its id ("DATABASE!number.version"), or null for no id.
        /// </summary>
        public static WDocument GetPartialDocumentInfoFromID(string id)
        {
            return string.IsNullOrEmpty(id) ? null : new WPartialDocument(id);
        }

        /// <summary>
        /// The document whose profile is kept with the local file; null when it has none or the
        /// file is not one of the recent documents (see GetWDocumentFromPath).
        /// </summary>
        public static IWDocument GetWObjectFromPath(string path)
        {
            return WDocProfileManager.GetWDocumentFromPath(path);
        }

        /// <summary>
        /// A copy of the document made the virtual document with the reserved id: VirtualID is
        /// docId, ID and the library are taken from docId when the document has none, and
        /// FilePath is the file the document will be saved to (its folder is created).
        /// </summary>
        public static WDocument GetVirtualWDocumentFromID(string docId, IWDocument wDoc, IWOptions wOptions)
        {
            if (string.IsNullOrEmpty(docId))
                throw new ArgumentNullException(nameof(docId));
            WDocument virtualDoc = CopyOf(wDoc);
            virtualDoc.VirtualID = docId;
            virtualDoc.IsVirtual = true;
            virtualDoc.VirtualDocumentType = IWEnumVirtualDocumentType.iwVirtualDocument;
            if (string.IsNullOrEmpty(virtualDoc.ID))
                virtualDoc.ID = docId;
            if (string.IsNullOrEmpty(virtualDoc.Database))
                virtualDoc.Database = WDocProfileManager.GetDBNumVerFromID(docId, out _, out _);
            virtualDoc.FilePath = GetDocumentFullPath(virtualDoc, wOptions, false, true);
            Log.Debug($"virtual document {docId}: {virtualDoc.FilePath}");
            return virtualDoc;
        }

        /// <summary>
        /// A copy of the document made the virtual new version with the reserved id: it keeps
        /// the document's id, VirtualID is docId, and FilePath is newFileName, or else the file
        /// the version will be saved to.
        /// </summary>
        public static IWDocument GetVirtualWDocumentFromID(IWDocument wDoc, string docId, string newFileName, IWOptions wOptions)
        {
            if (wDoc == null)
                throw new ArgumentNullException(nameof(wDoc));
            if (string.IsNullOrEmpty(docId))
                throw new ArgumentNullException(nameof(docId));
            WDocument virtualDoc = CopyOf(wDoc);
            virtualDoc.VirtualID = docId;
            virtualDoc.IsVirtual = true;
            virtualDoc.VirtualDocumentType = IWEnumVirtualDocumentType.kVirtualDocSaveAsNewVersion;
            virtualDoc.FilePath = !string.IsNullOrEmpty(newFileName) ? newFileName : GetDocumentFullPath(virtualDoc, wOptions, false, true);
            return virtualDoc;
        }

        /// <summary>
        /// The profile of the document with the id that a local file under the document root
        /// holds (its name carries "(number.version)"), or null.
        /// </summary>
        public static IWDocument GetWDocumentFromID(string id, IWOptions wOptions)
        {
            string database = WDocProfileManager.GetDBNumVerFromID(id, out long number, out long version);
            if (string.IsNullOrEmpty(id) || number <= 0 || !Directory.Exists(SysWorkFolder.DocumentRoot))
                return null;
            string filter = string.Format(CultureInfo.InvariantCulture, "*({0}.{1}).*", number, version);
            return Directory.GetFiles(SysWorkFolder.DocumentRoot, filter, SearchOption.AllDirectories)
                .Where(file => !FileUtil.IsTempFile(file))
                .Select(file => WDocProfileManager.GetWDocumentFromPath(file))
                .FirstOrDefault(doc => doc != null && (string.Equals(doc.ID, id, StringComparison.OrdinalIgnoreCase)
                    || (doc.DocNum == number && doc.VersionNumber == version && string.Equals(doc.Database, database, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// The file the document stands for: a temporary ".tmp" file of the document is its file
        /// with the document's extension; any other file is itself.
        /// </summary>
        public static string GetActualFilePathFromTempFile(IWDocument wDoc)
        {
            string path = wDoc?.FilePath;
            string extension = wDoc?.DocExtension?.TrimStart('.');
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(extension)
                || !string.Equals(Path.GetExtension(path), ".tmp", StringComparison.OrdinalIgnoreCase))
                return path;
            return Path.ChangeExtension(path, extension);
        }

        /// <summary>
        /// Forgets what is kept in memory of the document's profile. Profiles are read from their
        /// files each time and not kept (WDocProfileManager.UpdateWDocCache), so there is nothing
        /// to forget.
        /// </summary>
        public static void ClearnMetaDataInCache(IWDocument wDoc)
        {
            Log.Debug($"no profile of {wDoc?.ID} is kept in memory");
        }

        /// <summary>
        /// The document's name for messages: numPLUSname gives "12.1 - Memo", FormatTypeID the
        /// id, every other format "Memo (12.1)".
        /// </summary>
        public static string GetFormattedFileName(IWDocument wDoc, IWOptions wOptions, IWEnumCaptionFormatType formatType = IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay)
        {
            if (wDoc == null)
                return string.Empty;
            GetNumbers(wDoc, out long number, out long version);
            string numbers = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", number, version);
            switch (formatType)
            {
                case IWEnumCaptionFormatType.numPLUSname:
                    return string.IsNullOrEmpty(wDoc.Description) ? numbers : $"{numbers} - {wDoc.Description}";
                case IWEnumCaptionFormatType.FormatTypeID:
                    return wDoc.ID ?? string.Empty;
                default:
                    return string.IsNullOrEmpty(wDoc.Description) ? numbers : $"{wDoc.Description} ({numbers})";
            }
        }

        /// <summary>
        /// The format the options give a caption of the type (section "captions", the type's
        /// name), else the default; GetFormattedString fills it.
        /// </summary>
        public static string GetFormatByType(IWOptions wOptions, IWEnumCaptionFormatType formatType, string defaultFormat)
        {
            return WOptionsManager.GetOptionValue(wOptions, "captions", formatType.ToString(), defaultFormat);
        }

        /// <summary>
        /// The document's caption in the format: {0} its description, {1} number, {2} version,
        /// {3} library, {4} extension, {5} author; an empty format gives GetFormattedFileName's.
        /// </summary>
        public static string GetFormattedString(IWDocument wDoc, string format, IWEnumCaptionFormatType formatType)
        {
            if (wDoc == null || string.IsNullOrEmpty(format))
                return GetFormattedFileName(wDoc, null, formatType);
            GetNumbers(wDoc, out long number, out long version);
            return string.Format(CultureInfo.InvariantCulture, format, wDoc.Description, number, version, wDoc.Database, wDoc.DocExtension, wDoc.Author);
        }

        /// <summary>
        /// Writes a link file (.nrl) of the document in the temporary folder, named as the
        /// document: its server on the first line, its moniker on the next
        /// (!nrtdms:0:!database:ACTIVE:!document:12,2:); the file's path.
        /// </summary>
        public static string CreateNrlFile(IWDocument wDoc)
        {
            GetNumbers(wDoc, out long number, out long version);
            string server = Uri.TryCreate(wDoc.Server?.Url ?? string.Empty, UriKind.Absolute, out Uri url) ? url.Authority : wDoc.ServerName;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "weldaVo", "Nrl")).FullName;
            string path = Path.Combine(folder, ToFileName(GetFormattedFileName(wDoc, null)) + ".nrl");
            File.WriteAllText(path, string.Format(CultureInfo.InvariantCulture, "{0}\r\n!nrtdms:0:!database:{1}:!document:{2},{3}:\r\n",
                server, wDoc.Database, number, version));
            return path;
        }

        /// <summary>
        /// True when the document's local file changed since its profile was written: its
        /// checksum differs from the profile's hash, or, without a hash (or with timeOnly), its
        /// last write time differs from the profile's file edit date. False when the file is
        /// missing or nothing is known to compare with.
        /// </summary>
        public static bool IsWorkSiteFileModified(IWDocument wDoc, IWOptions wOptions = null, bool timeOnly = false)
        {
            if (wDoc == null || FileUtil.FileExists(wDoc.FilePath) != 1)
                return false;
            if (!timeOnly && !string.IsNullOrEmpty(wDoc.Hash))
                return !string.Equals(FileUtil.GetFileChecksum(wDoc.FilePath), wDoc.Hash, StringComparison.OrdinalIgnoreCase);
            if (wDoc.FileModifyDate == DateTime.MinValue)
                return false;
            return MiscUtility.IsSameTime(File.GetLastWriteTimeUtc(wDoc.FilePath), wDoc.FileModifyDate) != 0;
        }

        /// <summary>
        /// True when the path lies under the document root, where the client keeps the documents
        /// it works with.
        /// </summary>
        public static bool IsDocumentInRecent(IWCommand wCmd, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            try
            {
                string root = Path.GetFullPath(SysWorkFolder.DocumentRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.EX_EXPECTED, ex, filePath);
                return false;
            }
        }

        /// <summary>
        /// The file the document is kept in (see the class). With serverCopy the name ends in
        /// " server copy", a place for the server's copy beside a locally changed file; with
        /// createFolder the folder is created.
        /// </summary>
        public static string GetDocumentFullPath(IWDocument wDoc, IWOptions wOptions, bool serverCopy, bool createFolder = false)
        {
            if (wDoc == null)
                throw new ArgumentNullException(nameof(wDoc));
            string workspace = !string.IsNullOrEmpty(wDoc.workspace_name) ? wDoc.workspace_name
                : wDoc.Workspace?.Name ?? wDoc.Database;
            string folder = string.IsNullOrEmpty(workspace) ? SysWorkFolder.DocumentRoot
                : Path.Combine(SysWorkFolder.DocumentRoot, ToFileName(workspace));
            if (createFolder)
                Directory.CreateDirectory(folder);

            string name = GetFormattedFileName(wDoc, wOptions, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay);
            if (serverCopy)
                name += " server copy";
            string extension = wDoc.DocExtension?.TrimStart('.');
            return Path.Combine(folder, ToFileName(name) + (string.IsNullOrEmpty(extension) ? "" : "." + extension));
        }

        /// <summary>
        /// True for a PDF document.
        /// </summary>
        public static bool IsPDF(IWDocument wDoc) =>
            string.Equals(wDoc?.DocExtension?.TrimStart('.'), "pdf", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The folder web downloads go to: the folder given, else the "WebDownloadPath" of the
        /// options (section common); empty when neither names one, and the user then chooses.
        /// </summary>
        public static string GetWebDownloadsPath(IWOptions wOptions, string specialFolder)
        {
            string folder = !string.IsNullOrWhiteSpace(specialFolder) ? specialFolder
                : WOptionsManager.GetOptionValue(wOptions, "common", "WebDownloadPath", string.Empty);
            return string.IsNullOrWhiteSpace(folder) ? string.Empty : Environment.ExpandEnvironmentVariables(folder.Trim());
        }

        /// <summary>
        /// The file a web download of the document goes to in the folder: iwWebDownloadDmsId
        /// names it "Memo (12).docx", iwWebDownLoadDmsIdVer "Memo (12.1).docx",
        /// iwWebDownloadWorkspaceTitle "Memo.docx"; empty when there is no folder.
        /// </summary>
        public static string GetWebDownloadsFullPath(IWDocument wDoc, IWOptions wOptions, string folder, IWEnumCaptionFormatType formatType)
        {
            if (wDoc == null || string.IsNullOrEmpty(folder))
                return string.Empty;
            GetNumbers(wDoc, out long number, out long version);
            string name = formatType == IWEnumCaptionFormatType.iwWebDownloadWorkspaceTitle ? wDoc.Description
                : formatType == IWEnumCaptionFormatType.iwWebDownloadDmsId ? string.Format(CultureInfo.InvariantCulture, "{0} ({1})", wDoc.Description, number)
                : GetFormattedFileName(wDoc, wOptions);
            string extension = wDoc.DocExtension?.TrimStart('.');
            return Path.Combine(folder, ToFileName(name) + (string.IsNullOrEmpty(extension) ? "" : "." + extension));
        }

        /// <summary>
        /// The text made a file or folder name (FileUtil.GetReplacedString).
        /// </summary>
        internal static string ToFileName(string text) => FileUtil.GetReplacedString(text);

        /// <summary>
        /// The number and version the document goes by: a virtual document's from its virtual id,
        /// else its own (or its id's when it has none).
        /// </summary>
        private static void GetNumbers(IWDocument wDoc, out long number, out long version)
        {
            if (wDoc.IsVirtual && !string.IsNullOrEmpty(wDoc.VirtualID))
            {
                WDocProfileManager.GetDBNumVerFromID(wDoc.VirtualID, out number, out version);
                return;
            }
            number = wDoc.DocNum;
            version = wDoc.VersionNumber;
            if (number == 0 && !string.IsNullOrEmpty(wDoc.ID))
                WDocProfileManager.GetDBNumVerFromID(wDoc.ID, out number, out version);
        }

        private static WDocument CopyOf(IWDocument wDoc)
        {
            if (wDoc is WDocument document)
                return document.Clone();
            var copy = new WDocument();
            if (wDoc == null)
                return copy;
            copy.ID = wDoc.ID;
            copy.Database = wDoc.Database;
            copy.ServerName = wDoc.ServerName;
            copy.Description = wDoc.Description;
            copy.DocExtension = wDoc.DocExtension;
            copy.Type = wDoc.Type;
            copy.Author = wDoc.Author;
            copy.DocNum = wDoc.DocNum;
            copy.VersionNumber = wDoc.VersionNumber;
            copy.workspace_id = wDoc.workspace_id;
            copy.workspace_name = wDoc.workspace_name;
            copy.FilePath = wDoc.FilePath;
            copy.IWL = wDoc.IWL;
            return copy;
        }
    }
}
