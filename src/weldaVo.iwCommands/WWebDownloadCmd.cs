using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;
using System.Collections;
using System.Collections.Generic;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Downloads files from the weldaVo Work Server.
    /// </summary>
    [ComVisible(true),
     ClassInterface(ClassInterfaceType.None),
     ProgId("weldaVo.iwCommands.WWebDownloadCmd"),
     DefaultMember("Name"),
     Guid("A9189763-D535-435F-8CBE-6116A8E37B5D")]
    public class WWebDownloadCmd : WFileDownloadCmd
    {
        #region Fields

        // Local path to where this command should download files to
        string downloadPath;

        // Flag to indicate if there are multiple docs to navigate.
        bool bMultipleSelection;

        // Flag to indicate web download the latest document(s) only. The constraint is command context stored in ActiveX or it is from configuration settings.
        bool bAlwaysLatest;

        // If the context item wasn't there, or from the configuration, this flag is been set. So only apply for multiple selection scenario.
        // The flag is basically to indicate the missing of weldaVo.AlwaysLatestVersion in command context.
        bool bIgnoreLatestFlag;

        // Minimum number of downloaded documents to zip them into a single file. 0 disables zipping.
        // When zipping, the documents are downloaded to a temporary folder and only the zip file is saved locally.
        int nMininumFiles2Zip;

        // zip file name. Only when the nMininumFiles2Zip > 0, it is meaning full
        string zipFileName;

        // The IW documents selected.
        IWObjects originalSelDocs;

        // Store multiple versions's document id
        ArrayList multiVersionIDs;

        int downloadedCount;

        int errorCount;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the minimum number of downloaded documents to zip them to a single file. 
        /// 0 - not to zip, default it.
        /// </summary>
        protected int MininumFiles2Zip
        {
            get { return nMininumFiles2Zip; }
            set { nMininumFiles2Zip = value; }
        }


        /// <summary>
        /// Gets or sets path to where this command will download to.
        /// </summary>
        protected string DownloadPath
        {
            get { return downloadPath; }
            set { downloadPath = value; }
        }

        /// <summary>
        /// Gets or sets if there are multiple selected docs to navigate
        /// </summary>
        protected bool MultipleSelection
        {
            get { return bMultipleSelection; }
            set { bMultipleSelection = value; }
        }

        /// <summary>
        /// Gets or sets if to download latest version(s).
        /// </summary>
        protected bool AlwaysLatest
        {
            get { return bAlwaysLatest; }
            set { bAlwaysLatest = value; }
        }

        /// <summary>
        /// Gets or sets if to ignore latest flag.
        /// When it is true, please clear up this flag for not to disturb following docs.
        /// </summary>
        protected bool IgnoreLatestFlag
        {
            get { return bIgnoreLatestFlag; }
            set { bIgnoreLatestFlag = value; }
        }

        /// <summary>
        /// Gets or sets if to zip as a file
        /// </summary>
        protected string ZipFileName
        {
            get { return zipFileName; }
            set { zipFileName = value; }
        }


        protected IWObjects OriginalSelDocs
        {
            get { return originalSelDocs; }
            set { originalSelDocs = value; }
        }

        /// <summary>
        /// Gets list of iw docs has multiple versions
        /// </summary>
        protected ArrayList MultiVersionIDs
        {
            get { return multiVersionIDs; }
            set { multiVersionIDs = value; }
        }

        protected int ErrorCount
        {
            get { return errorCount; }
        }

        protected int DownloadedCount
        {
            get { return downloadedCount; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// WWebDownloadCmd constructor
        /// </summary>
        public WWebDownloadCmd()
        {
            Name = "weldaVo.iwCommands.WWebDownloadCmd";
            _oUtil = new Utilities();

            _downloadedWDocs = null;
            FileOperation = IWEnumAttemptFileOperation.iwViewOrOpen | IWEnumAttemptFileOperation.iwSmartOpenOrView;
            _aCounter = null;

            AlwaysLatest = false;
            MultipleSelection = false;
            IgnoreLatestFlag = false;
            MininumFiles2Zip = 0;
            ZipFileName = string.Empty;

            DownloadPath = string.Empty;
            OriginalSelDocs = null;

            MultiVersionIDs = new ArrayList();

            errorCount = 0;
            downloadedCount = 0;
        }
        #endregion

        #region IWCommand Members

        ///<inheritdoc/>
        public override long Execute()
        {
            Log.TraceEnter();
            long returnValue = -1;

            AlwaysLatest = false;
            MultipleSelection = false;
            IgnoreLatestFlag = false;
            MininumFiles2Zip = 0;
            ZipFileName = string.Empty;

            DownloadPath = string.Empty;
            OriginalSelDocs = null;

            MultiVersionIDs.Clear();

            downloadedCount = 0;
            errorCount = 0;

            try
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteInProgress;
                object passedContext = null;
                IWEnumCallbackStatusType status = 0;

                // A FileOperation of zero means no operation was set, so it falls back to the same
                // view/open combination the constructor assigns.
                if (FileOperation == 0)
                    FileOperation = IWEnumAttemptFileOperation.iwViewOrOpen | IWEnumAttemptFileOperation.iwSmartOpenOrView;

                // The options have to be resolved before base.Execute, since the download path,
                // the latest flag and the zip threshold are all read while each file downloads.
                CheckWebDownloadOptions();

                returnValue = base.Execute();

                // until now, the regular Execute call has been exited, check now to see if additional tasks need to 
                // be performed for downloading the collection, e.g, zip into a single file
                CommandExecuteStatus = base.CommandExecuteStatus;

                HandleZippingPackage();

                NotifyResult2Agent2();

                // The context items this command added or consumed are removed after notification,
                // so a later command does not inherit them.
                ClearupContextItems();

                // the download succeeded.
                if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandExecuteSucceeded)
                {
                    Fire_ExecuteSucceeded(ref passedContext, ref status);
                }
                else if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandExecuteCancelled)
                {
                    Fire_OnCancel();
                    // A cancelled run returns 1, not the base result, so callers can tell a cancel
                    // apart from a success or a failure (-1).
                    returnValue = 1;
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.UnknownException, e, ToString());

                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteFailed;
                IWEnumCallbackStatusType status = 0;
                object passedContext = null;
                Fire_ExecuteFailed(e, ref passedContext, ref status);

                // The error box is suppressed when the unit-test context item is present, so tests
                // do not block on a modal dialog.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (var inScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, this.ToString(), null, true);
                    }
                }
                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return returnValue;
        }

        protected override IWDocument GetActualDocument(object wObj, ref IWEnumAttemptFileOperation op, bool bNoVerPrompts = false)
        {
            IWObject actualObj = wObj as IWObject;

            // A document whose other version is also selected is forced into no-prompt mode, so
            // the user is not asked which version to take when they explicitly picked specific
            // versions.
            if (actualObj != null && MultiVersionIDs.Contains(actualObj.ID))
            {
                bNoVerPrompts = true;
            }

            // For a forced no-prompt document the AlwaysLatestVersion context item is pulled so
            // the base class keeps the selected version. IgnoreLatestFlag records that it was
            // pulled.
            if (AlwaysLatest && bNoVerPrompts)
            {
                ContextItems.RemoveByName("weldaVo.AlwaysLatestVersion");
                IgnoreLatestFlag = true;
            }
            else if (AlwaysLatest && IgnoreLatestFlag)
            {
                ContextItems.Add("weldaVo.AlwaysLatestVersion", true);
                IgnoreLatestFlag = false;
            }

            return base.GetActualDocument(actualObj, ref op, bNoVerPrompts);
        }

        protected override string GetDownloadedFilePath(IWObject objDoc, bool downloadAllowed = true)
        {
            Log.TraceEnter();
            IWDocument wDoc = objDoc as IWDocument;
            if (wDoc == null)
            {
                Log.TraceExit();
                return string.Empty;
            }

            Log.Info(string.Format("Trying to download {0}, operation is {1}", objDoc.ID, FileOperation));

            IWWeldaVoServer server = WServerMgr.Instance.Connect2DocServer(wDoc, null);

            // Zipping applies only when the threshold is set and no larger than the selection
            // count. With MininumFiles2Zip=3, selecting 3 or more documents downloads each one to
            // the temp folder and only the zip reaches DownloadPath, while selecting 2 downloads
            // straight to DownloadPath. This test must stay the same as the ones in
            // IsValidLocation and BrowseFileSaveLocation, or files end up in one folder while the
            // zip is looked for in another.
            string specialDownloadPath = (MininumFiles2Zip > 0 && MininumFiles2Zip <= OriginalSelDocs.Count) ? Path.GetTempPath() : DownloadPath;
            string wDocSavePath = WDocumentManager.GetWebDownloadsFullPath(wDoc, Options, specialDownloadPath, GetFileNameFormatType(wDoc));

            // An empty save path makes IsValidLocation show a save dialog. A false result means
            // the user cancelled, and the status is set here so Execute fires OnCancel.
            if (!IsValidLocation(wDoc, ref wDocSavePath))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCancelled;
                Log.TraceExit();
                return string.Empty;
            }

            // FilePath is set before downloading because HandleZippingPackage and
            // NotifyResult2Agent2 later read it to find the local file.
            wDoc.FilePath = wDocSavePath;

            if (downloadAllowed && !_oUtil.DownloadFile(this, server, wDoc, wDocSavePath, FileOperation, false))
            {
                Log.Error("Failed to download file " + wDocSavePath + ".");

                // A failed download leaves no partial file behind.
                FileUtil.DeleteFile(wDocSavePath);

                Log.TraceExit();
                return string.Empty;
            }

            // add SelectedWObject in context, if single selection, in case consumer doesn't read "weldaVo.Open.DownloadedFileFullNames" correctly
            if (HandlePostDownload(server, wDoc, wDocSavePath) && SelectionType == IWEnumSelectionType.iwSelOneObject)
                ContextItems.Add("weldaVo.SelectedWObject", wDoc);

            Log.TraceExit();
            return wDocSavePath;
        }

        protected override IWObjects GetSelectedFiles()
        {
            // GetSelectedWObjects can set the command status to cancelled, so that status is
            // checked before the result is used.
            OriginalSelDocs = Utilities.GetSelectedWObjects(this, out _server);

            if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandExecuteCancelled)
            {
                Fire_OnCancel();
                return null;
            }

            if (OriginalSelDocs == null || OriginalSelDocs.Count == 0)
            {
                // An empty selection reports MissingContent, not Cancelled, but it still fires
                // OnCancel so listeners are released.
                CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                Log.TraceExit("status: IWCommandExecuteStatus.iwMissingContent");
                Fire_OnCancel();
                return null;
            }

            if (OriginalSelDocs.Count > 1)
            {
                MultipleSelection = true;
            }

            // Check selDocs to see if there is any multiple version inside.
            foreach (IWObject wObj in OriginalSelDocs)
            {
                if (IsAVersionExistsInCollection(wObj, OriginalSelDocs))
                {
                    MultiVersionIDs.Add(wObj.ID);
                }
            }

            return OriginalSelDocs;
        }

        protected override void StartActivityNotification(IWObjects selDocs)
        {
            if (selDocs != null && selDocs.Count > 0)
            {
                WAgentCommunicator.ActivityBegin(WIPCActivityType.iwActivityWebDownload, selDocs.Count == 1 ? LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_REQUEST_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_REQUEST, selDocs.Count));
                _aCounter = new WActivityCounter(WIPCActivityType.iwActivityWebDownload, selDocs.Count);
                _aCounter.Activate(true);
            }
        }

        protected override void NotifyResult2Agent(string reason, IWObjects originalDocs)
        {
            // replaced by NotifyResult2Agent2
        }
        #endregion

        #region Web Download Selection options

        /// <summary>
        /// Checks all necessary options.
        /// </summary>
        protected void CheckWebDownloadOptions()
        {
            // The order matters only in that each check reads its own context item, and the two
            // checks after this one may add or keep context items that GetActualDocument depends
            // on.
            CheckWebDownloadPath();

            CheckLatestOption();

            CheckZipOption();
        }

        /// <summary>
        /// Check web download path to see if it exists or not.
        /// The setting stores in custom context with keyname=weldaVo.WebDownloadPath value=actual path.
        /// Here specialFolder refers to either the path or windows specified constant SpecialFolderType.
        /// </summary>
        /// <param name="specialFolder">the path or SpecialFolderType constant (can be null)</param>
        private void CheckWebDownloadPath(string specialFolder = null)
        {
            if (string.IsNullOrEmpty(specialFolder))
            {
                specialFolder = this.ContextItems?.ObjectByName("weldaVo.WebDownloadPath") as string;
            }

            DownloadPath = WDocumentManager.GetWebDownloadsPath(Options, specialFolder);

            // The path is created up front so later downloads into DownloadPath need no per-file
            // check. An empty path is left alone, and an empty save path later triggers the save
            // dialog.
            if (!string.IsNullOrEmpty(DownloadPath) && !Directory.Exists(DownloadPath))
                Directory.CreateDirectory(DownloadPath);
        }

        /// <summary>
        /// Check web download latest version option. If there is both a context item value and a config value,
        /// it always prefers the context item value.
        /// </summary>
        private void CheckLatestOption()
        {
            object alwaysLatest = this.ContextItems?.ObjectByName("weldaVo.AlwaysLatestVersion");
            if (alwaysLatest != null)
            {
                // Any value that converts to bool is accepted, for example the string "True". A
                // value that does not convert throws, and Execute reports it as a failure.
                this.AlwaysLatest = (bool)Convert.ChangeType(alwaysLatest, typeof(bool));
                // When the context item has set, it will always overide the latest version
                return;
            }

            string optValue = WOptionsManager.GetOptionValue(Options, "webdownload", "WebDownloadAlwaysLatest", "N");

            // Only a "y" or "Y" option value turns this on. Any other value, including the default
            // "N", leaves it false.
            if (!string.IsNullOrEmpty(optValue) && string.Compare(optValue, "y", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.AlwaysLatest = true;
            }

            if (AlwaysLatest)
            {
                // The config value is mirrored into the context item because the base download
                // logic reads the item, not this field. ClearupContextItems removes it afterwards.
                ContextItems.Add("weldaVo.AlwaysLatestVersion", true);
            }
        }

        /// <summary>
        /// Checks zip options.
        /// </summary>
        private void CheckZipOption()
        {
            bool bZipIWLEntry = false;
            object zipObj = ContextItems?.ObjectByName("weldaVo.Command.CustomProperties");
            // context item value is higher than config, when both are there.
            if (zipObj != null)
            {
                IWContextItems customContextItems = zipObj as IWContextItems;
                if (customContextItems == null)
                {
                    // CustomProperties must be an IWContextItems, and anything else fails the
                    // whole command.
                    throw new ArgumentOutOfRangeException("context item weldaVo.Command.CustomProperties data type is not IWContextItems");
                }
                object zipObject = customContextItems.ObjectByName("zip");
                if (zipObject != null)
                {
                   try
                   {
                        // A zip value that is negative or does not convert is ignored, and the
                        // config option is used instead.
                        int zipSize = (int)Convert.ChangeType(zipObject, typeof(int));
                        if (zipSize < 0)
                        {
                            Log.Debug(string.Format("ignore invalid IWL entry zip={0}", zipObject));
                        }
                        else
                        {
                            MininumFiles2Zip = zipSize;
                            bZipIWLEntry = true;
                        }
                    }
                    catch 
                    {

                    }
                }
            }

            if(!bZipIWLEntry)
            {
                string optionValue = WOptionsManager.GetOptionValue(Options, "webdownload", "WebDownloadMininumFiles2Zip", "0");
                if (!string.IsNullOrEmpty(optionValue))
                {
                    // A non-numeric config value throws here, unlike the context path above. A
                    // negative value leaves the threshold at 0, so zipping stays off.
                    int zipSize = (int)Convert.ChangeType(optionValue, typeof(int));
                    if (zipSize < 0)
                    {
                        Log.Debug("ignore invalid IWL entry zip=" + optionValue);
                        return;
                    }
                    MininumFiles2Zip = zipSize;
                }
            }
        }

        private IWEnumCaptionFormatType GetFileNameFormatType(IWDocument wDoc)
        {
            IWEnumCaptionFormatType fileNameFormat = IWEnumCaptionFormatType.iwWebDownloadDmsId;

            // A version-qualified name is used only when several documents are selected and
            // another version of the same document is among them. This keeps two versions from
            // mapping to the same local file name.
            if (MultipleSelection && MultiVersionIDs.Contains(wDoc.ID))
            {
                fileNameFormat = IWEnumCaptionFormatType.iwWebDownLoadDmsIdVer;
            }

            return fileNameFormat;
        }

        /// <summary>
        /// Gets the local file drive path. Before it is called, the formatted name shall be applied, i.e, it should be the iw doc, not a itm doc.
        /// </summary>
        /// <param name="wDoc"></param>
        /// <param name="idealFilePath"></param>
        protected bool IsValidLocation(IWDocument wDoc, ref string idealFilePath)
        {
            if (string.IsNullOrEmpty(idealFilePath))
            {
                string fileName = string.Empty;

                fileName = WDocumentManager.GetFormattedFileName(wDoc, Options, GetFileNameFormatType(wDoc));

                string selectedFullPath;
                if (!BrowseFileSaveLocation(wDoc, fileName, out selectedFullPath))
                {
                    return false;
                }

                // The directory the user picked becomes DownloadPath for the rest of the run, and
                // later files in the same batch go there without another dialog.
                DownloadPath = Path.GetDirectoryName(selectedFullPath);

                // Save to a temp folder while the file(s) is(are) to be zipped
                if (MininumFiles2Zip > 0 && MininumFiles2Zip <= OriginalSelDocs.Count)
                {
                    // When zipping, the user's chosen path becomes the zip's path and the document
                    // itself is staged in the temp folder under its formatted name.
                    ZipFileName = selectedFullPath;
                    idealFilePath = Path.Combine(Path.GetTempPath(), fileName);
                }
                else
                {
                    idealFilePath = selectedFullPath;
                }

                // the user has confirmed the save location in the dialog, so delete the file if it exists
                if (FileUtil.FileExists(idealFilePath) == 1)
                {
                    FileUtil.DeleteFile(idealFilePath);
                }

                FileUtil.EnsureDirectoryExists(DownloadPath, true);
            }

            // figure out an unique one if existing in previous steps, please notice that this should never happen in silent mode.
            if (FileUtil.FileExists(idealFilePath) == 1)
            {
                Log.Debug(idealFilePath + " already exists");
                string specialDownloadPath = (MininumFiles2Zip > 0 && MininumFiles2Zip <= OriginalSelDocs.Count) ? Path.GetTempPath() : DownloadPath;

                // to save to a temp folder while zipping, the part of capation -(6) is not necessary
                IWEnumCaptionFormatType fileNameFormat = GetFileNameFormatType(wDoc);
                if (fileNameFormat == IWEnumCaptionFormatType.iwWebDownloadDmsId)
                    fileNameFormat = IWEnumCaptionFormatType.iwWebDownloadWorkspaceTitle;

                idealFilePath = WDocumentManager.GetWebDownloadsFullPath(wDoc, Options, specialDownloadPath, fileNameFormat);
            }

            return true;
        }

        /// <summary>
        /// Save File Dialog object.
        /// </summary>
        protected bool BrowseFileSaveLocation(IWDocument wDoc, string fileName, out string returnFileName)
        {
            returnFileName = string.Empty;

            WSaveFileDialog dlgFile = new WSaveFileDialog();
            dlgFile.InitialDirectory = FolderUtil.GetPath(KnownFolder.Downloads, false);
            dlgFile.DefaultExt = wDoc.DocExtension;
            // When zipping applies, the filter offers only the zip type. Otherwise it offers the
            // document's own type first and zip second.
            dlgFile.Filter = (MininumFiles2Zip > 0 && MininumFiles2Zip <= OriginalSelDocs.Count) ? GetFilterByExtension("zip") : GetFilterByExtension(wDoc.DocExtension);
            dlgFile.FileName = Path.GetFileName(fileName);
            dlgFile.CheckPathExists = true;

            switch (dlgFile.ShowDialog(WForegroundWindow.CurrentWindow))
            {
                case DialogResult.OK:
                case DialogResult.Yes:               
                    if (string.IsNullOrWhiteSpace(dlgFile.FileName))
                        return false;
                    returnFileName = dlgFile.FileName;
                    // if the users choose zip file, should force to save silently
                    if (dlgFile.FilterIndex == 2)
                    {
                        if(MininumFiles2Zip == 0)
                        MininumFiles2Zip = 1;
                    }

                    // overwrite the existing file without prompt
                    if (FileUtil.FileExists(returnFileName) == 1)
                    {
                        FileUtil.DeleteFile(returnFileName);
                    }
                    dlgFile.Dispose();
                    return true;
                default:
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteCancelled;
                    dlgFile.Dispose();
                    return false;
            }
        }

        protected string GetFilterByExtension(string docExtension)
        {
            if (string.IsNullOrEmpty(docExtension))
                return string.Empty;

            docExtension = docExtension?.ToLowerInvariant();
            // The extension is normalized to a leading dot for the registry lookup. For example,
            // "PDF" becomes ".pdf".
            string audExtension = docExtension.StartsWith(".") ? docExtension : "." + docExtension;

            string fileTypeDesc = GetFileTypeSettings(audExtension);
            if (!string.IsNullOrEmpty(fileTypeDesc))
                return fileTypeDesc + " (*" + audExtension + ")|*" + audExtension + GetZipFilter(docExtension);

            return string.Format(LocalizableResources.EXT_FILE, docExtension.ToUpperInvariant(), docExtension, docExtension) + GetZipFilter(docExtension);
        }

        private string GetZipFilter(string docExtension)
        {
            string filter = string.Empty;

            docExtension = docExtension.TrimStart(new char[] { '.' });
            // No zip entry is added when the document is itself a zip, which avoids a duplicate
            // filter.
            if (!string.IsNullOrEmpty(docExtension) && string.Compare(docExtension, "zip", StringComparison.OrdinalIgnoreCase) != 0)
            {
                string zipTypeDesc = GetFileTypeSettings(".zip");

                if (!string.IsNullOrEmpty(zipTypeDesc))
                    filter = zipTypeDesc + " (*.zip)|*.zip";
                else
                    filter = string.Format(LocalizableResources.EXT_FILE, "ZIP", "zip", "zip");
            }

            if (string.IsNullOrEmpty(filter))
                return string.Empty;

            return "|" + filter;
        }

        ///<summary>
        /// As per the ext spec, this method shall return the file type name for a given extension if the file type is registered
        /// in the HKCR hive. Otherwise, it shall return an empty string
        ///</summary>
        protected string GetFileTypeSettings(string ext)
        {
            if (string.IsNullOrEmpty(ext))
                return string.Empty;

            // The HKCR lookup takes two steps: the extension key's default value names a ProgID,
            // and that key's default value is the readable type name. For example, ".txt" gives
            // "txtfile", which gives the type description. An empty result from either step yields
            // an empty string.
            string keyName = GetHKCRValue(ext);
            return GetHKCRValue(keyName);
        }

        /// <summary>
        /// As per the ext spec, this method shall return the string value under the key if present in the HKCR hive
        /// </summary>
        private string GetHKCRValue(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
                return string.Empty;

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                if (key != null)
                    return key.GetValue("") as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Handles the zipping package post download. The file will be stored in selected location the user has set. 
        /// </summary>
        protected void HandleZippingPackage()
        {
            if (_downloadedWDocs == null || _downloadedWDocs.Count == 0 || MininumFiles2Zip <= 0)
                return;

            // The threshold is checked again against the files actually downloaded, so failed or
            // skipped downloads can drop the batch below it and leave the files unzipped.
            if (MininumFiles2Zip > _downloadedWDocs.Count)
                return;

            // Normally, this shall be successful.
            if (this.CommandExecuteStatus != IWCommandExecuteStatus.iwCommandExecuteSucceeded)
                return;
            
            Log.TraceEnter();

            // The status stays Pending while the archive is built. If an exception escapes,
            // Execute sets it to Failed.
            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecutePending;
            if (string.IsNullOrEmpty(ZipFileName))
            {
                IWDocument firstDoc = _downloadedWDocs.Item(0) as IWDocument;
                if (firstDoc == null)
                {
                    throw new ArgumentOutOfRangeException("_downloadedWDocs's object type is not IWDocument");
                }

                if (string.IsNullOrEmpty(firstDoc.FilePath))
                {
                    throw new ArgumentOutOfRangeException("document " + firstDoc.ID + "'s file path is null.");
                }
                // With no zip name chosen in a dialog, the zip sits next to the first downloaded
                // file, which in zip mode is the temp folder. For example, "%TEMP%\123.docx" gives
                // "%TEMP%\123.zip".
                ZipFileName = Path.Combine(Path.GetDirectoryName(firstDoc.FilePath), Path.GetFileNameWithoutExtension(firstDoc.FilePath) + ".zip");
            }

            if (FileUtil.FileExists(ZipFileName) == 1)
            {
                // An existing zip is never overwritten here. A unique name is chosen instead.
                ZipFileName = FileUtil.GetUniqueFileName(ZipFileName);
            }

            using (var zipArchive = ZipFile.Open(ZipFileName, ZipArchiveMode.Create))
            {
                foreach (IWDocument doc in _downloadedWDocs)
                {
                    // A null entry means the staged file could not be added. The file is kept and
                    // the whole command fails, so its content is not lost.
                    if (CreateArchiveEntry(zipArchive, doc) == null)
                        throw new InvalidOperationException("document " + doc.ID + " could not be added to " + ZipFileName);
                    // Each staged file is deleted right after its entry is written.
                    FileUtil.DeleteFile(doc.FilePath);
                }
            }

            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteSucceeded;
            // The individual downloaded paths are replaced with the single zip path, so consumers
            // open or reveal the archive and not the deleted temp files.
            this.ContextItems.RemoveByName("weldaVo.Open.DownloadedFileFullNames");
            this.ContextItems.RemoveByName("weldaVo.SelectedWObjects");

            ArrayList paths = new ArrayList() { ZipFileName };
            ContextItems.Add("weldaVo.Open.DownloadedFileFullNames", paths);
            // also add the actual selected objects for the api forOpenContainingFolderDocOrWorkspace use
            this.ContextItems.Add("weldaVo.SelectedWObjects", _downloadedWDocs);

            Log.TraceExit(ZipFileName + " has been created successfully.");
        }

        /// <summary>
        /// Detects if any IW Object has multi-version in the array.
        /// </summary>
        /// <param name="wObj">The IW Object to check</param>
        /// <param name="updatedSelDocs">all source objects</param>
        /// <returns></returns>
        private bool IsAVersionExistsInCollection(IWObject wObj, IWObjects updatedSelDocs)
        {
            if (wObj == null || updatedSelDocs == null || updatedSelDocs.Count == 0)
                return false;

            long docNum = 0, verNum = 0;

            IWDocument wDoc = wObj as IWDocument;
            if (wDoc == null)
            {
                WDocProfileManager.GetDBNumVerFromID(wObj.ID, out docNum, out verNum);
            }
            else
            {
                docNum = wDoc.DocNum;
                verNum = wDoc.VersionNumber;
            }
            foreach (IWObject o in updatedSelDocs)
            {
                // The loop stops at the first null, so any entries after it are never compared.
                if (o == null)
                    break;

                long docNum2, verNum2;
                IWDocument wDoc2 = o as IWDocument;

                if (wDoc2 != null)
                {
                    // Same document number with a different version counts as a match. An object
                    // compared with itself has the same version, so it never matches.
                    if (wDoc2 != null && wDoc2.DocNum == docNum && wDoc2.VersionNumber != verNum)
                        return true;
                }
                else
                {
                    WDocProfileManager.GetDBNumVerFromID(o.ID, out docNum2, out verNum2);
                    if (docNum2 == docNum && verNum2 != verNum)
                        return true;
                }
            }

            return false;
        }

        private bool HandlePostDownload(IWWeldaVoServer server, IWDocument wDoc, string idealFilePath)
        {
            Log.TraceEnter();

            bool success = false;

            // check if file exists as we might have canceled the download
            if (FileUtil.FileExists(idealFilePath) == 1)
            {
                success = true;

                // remove any previous smartfile-related stream
                ClearnupSmartFile(server, idealFilePath);

                // the very late ZA call, don't do that until it is confirmed that it is to be downloaded           
                // Even single file/no zip, we will attach it into array for returning paths of downloaded local files.
                AddZoneTransfer(server, wDoc, idealFilePath);
            }

            Log.TraceExit($"Return {success}");

            return success;
        }

        private void AddZoneTransfer(IWWeldaVoServer server, IWDocument wDoc, string idealFilePath)
        {
            if (wDoc != null && !string.IsNullOrEmpty(idealFilePath) && FileUtil.FileExists(idealFilePath) == 1)
            {
                DateTime modified = wDoc.FileModifyDate;
                // The timestamp is written in an ISO-like form with a literal Z. The value is not
                // converted to UTC first, so the Z holds only if FileModifyDate is already UTC.
                string lastmodifiy = string.Format("{0:00}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.{6:000}Z",
                                        modified.Year,
                                        modified.Month,
                                        modified.Day,
                                        modified.Hour,
                                        modified.Minute,
                                        modified.Second,
                                        modified.Millisecond);

                // ZoneId=2 marks the file as coming from the Intranet zone in the Zone.Identifier
                // stream. The extra keys record which server, document and library the file came
                // from.
                string zoneStr = "[ZoneTransfer]\r\nZoneId=2\r\nHostUrl=" + server?.RestUrl
                                 + "\r\nDocumentid=" + wDoc.ID
                                 + "\r\nLibrary=" + wDoc.Database
                                 + "\r\nLastModified=" + lastmodifiy;
                // To put the right ZA file in the destination of the file this command downloaded.
                WADSManager.WriteAlternateStream(idealFilePath, "Zone.Identifier", zoneStr, false);
            }
        }

        /// <summary>
        /// Creates the archive entry.
        /// </summary>
        /// <param name="zipArchive">The zip archive.</param>
        /// <param name="wdoc">The wdoc.</param>
        protected virtual ZipArchiveEntry CreateArchiveEntry(ZipArchive zipArchive, IWDocument wdoc)
        {
            try
            {
                // Entries use only the file name, so two staged files with the same name become
                // duplicate entries in the archive.
                return zipArchive.CreateEntryFromFile(wdoc.FilePath, Path.GetFileName(wdoc.FilePath), CompressionLevel.Fastest);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.UnknownException, ex, "CreateArchiveEntry");
            }
            return null;
        }

        private void ClearnupSmartFile(IWWeldaVoServer server, string fileName)
        {
            Log.TraceEnter();

            if (!string.IsNullOrEmpty(fileName) && FileUtil.FileExists(fileName) == 1)
            {
                // Remove any previous smartfile-related stream
                if (WMailDocument.RemoveMailFileWProperties(fileName, server?.LoginUser?.email) != null)
                {
                    Log.Info($"{fileName}'s smart document info has been removed.");
                }
            }

            Log.TraceExit();
        }

        #endregion
        private void ClearupContextItems()
        {
            ContextItems.RemoveByName("weldaVo.AlwaysLatestVersion");
            ContextItems.RemoveByName("weldaVo.Command.CustomProperties");
        }

        #region Notify Results to Agent
        protected void NotifyResult2Agent2()
        {
            bool bForwardLauncher = false;
            // This reporting runs only when the launcher flag is set and converts to true.
            // Otherwise the agent is told nothing from here.
            if (ContextItems.ObjectByName("weldaVo.CalledFromIwlnrl") != null)
            {
                bForwardLauncher = (bool)Convert.ChangeType(ContextItems.ObjectByName("weldaVo.CalledFromIwlnrl"), typeof(bool));
            }
            // NotifyResult2Agent2 is only supported in iwlnrl scenario
            if (!bForwardLauncher)
                return;

            if (NotifyCancelOp())
                return;

            string errorMessage = CommandExecuteStatus == IWCommandExecuteStatus.iwCommandExecuteWithServerOffline ? LocalizableResources.IDS_ACTIVITY_ERROR_SERVEROFFLINE : string.Empty;

            List<WIPCActivityResultDetail> successList = new List<WIPCActivityResultDetail>();
            List<WIPCActivityErrorDetail> errorList = new List<WIPCActivityErrorDetail>();

            IWObjects localFiles = ContextItems.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
            if (localFiles != null && localFiles.Count > 0 && localFiles.Item(0) is IWDocument)
            {
                // In zip mode a single success entry stands for the whole archive.
                if (!string.IsNullOrEmpty(ZipFileName) && FileUtil.FileExists(zipFileName) == 1)
                {
                    successList.Add(new WIPCActivityResultDetail()
                    {
                        ItemDescription = Path.GetFileName(ZipFileName),
                        ItemLink = UrlUtil.GetUriFormattedPath(ZipFileName)
                    });
                }
                else
                {
                    foreach (IWDocument doc in localFiles)
                    {
                        if (FileUtil.FileExists(doc.FilePath) == 1)
                        {
                            successList.Add(new WIPCActivityResultDetail()
                            {
                                ItemId = doc.ID,
                                ItemDescription = string.Format("{0}.{1}", doc.Description, doc.DocExtension),
                                ItemLink = UrlUtil.GetUriFormattedPath(doc.FilePath),
                                ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, doc.workspace_name)
                            });
                        }
                        else
                        {
                            errorList.Add(new WIPCActivityErrorDetail()
                            {
                                ItemId = doc.ID,
                                ItemDescription = string.Format("{0}.{1}", doc.Description, doc.DocExtension),
                                ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(doc, false),
                                ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, doc.workspace_name),
                                ErrorDescription = errorMessage
                            });
                        }
                    }
                }
            }

            // Every original selection with no downloaded document of the same number and library
            // is reported as an error. The match ignores version, so one version downloaded covers
            // every selected version of that document.
            foreach (IWObject obj in OriginalSelDocs)
            {
                // partial doc info from smart doc driver needs to be changed to an actual type
                IWDocument doc = obj as IWDocument;
                if (doc == null && !string.IsNullOrEmpty(obj.Database))
                {
                    // Objects that are not IWDocument but carry a library are resolved to partial
                    // document info so they can be matched and reported.
                    doc = WDocumentManager.GetPartialDocumentInfoFromID(obj.ID);
                }

                if (doc != null)
                {
                    bool blExitsing = false;
                    if(localFiles != null && localFiles.Count > 0 && localFiles.Item(0) is IWDocument)
                    {
                        foreach (IWDocument doc2 in localFiles)
                        {
                            if (doc2.DocNum == doc.DocNum && string.Compare(doc2.Database, doc.Database, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                blExitsing = true;
                                break;
                            }
                        }
                    }
                    if(!blExitsing)
                    {
                        // the selected objects have some errors during the transfering process
                        errorList.Add(new WIPCActivityErrorDetail()
                        {
                            ItemId = doc.ID,
                            ItemDescription = string.Format("#{0}v{1}<{2}>", doc.DocNum, doc.VersionNumber, doc.Database),
                            ErrorDescription = errorMessage
                        });
                    }
                }
            }
          
            NotifyDownloadedResult(successList);

            NotifyErrors(errorList);
        }

        protected virtual bool NotifyCancelOp()
        {
            // since we have disabled command execute on the page cancelled event, here we must notify to the agent.
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwCommandExecuteCancelled)
            {
                // Since ActivityBegin is called in iwlnrl. If canceled, please notify ActivityEnd.
                WAgentCommunicator.ActivityEnd(WIPCActivityType.iwActivityWebDownload, LocalizableResources.DOWNLOAD_CANCELLED, null);
                return true;
            }

            return false;
        }

        protected virtual void NotifyDownloadedResult(List<WIPCActivityResultDetail> results)
        {
            downloadedCount = results != null ? results.Count : 0;
            Log.Debug(string.Format("Processed Count: {0}", downloadedCount));

            // in this case ZipFileName should match the first object in the _downloadedFileFullNames list.
            if (!string.IsNullOrEmpty(ZipFileName) && FileUtil.FileExists(zipFileName) == 1)
            {
                // MininumFiles2Zip > 0 will definitely have OriginalSelDocs have original count
                IWObjects selDocs = ContextItems.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
                // In zip mode the completion count is the number of documents in the archive, not
                // the single result entry.
                WAgentCommunicator.ActivityEnd(WIPCActivityType.iwActivityWebDownload, selDocs.Count == 1 ? LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE, selDocs.Count), results?.ToArray());
                return;
            }

            if (results?.Count > 0)
            {
                WAgentCommunicator.ActivityEnd(WIPCActivityType.iwActivityWebDownload, results.Count == 1 ? LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_COMPLETE, results.Count), results.ToArray());
            }
        }

        protected virtual void NotifyErrors(List<WIPCActivityErrorDetail> errors)
        {
            Log.Debug(string.Format("Errors: {0}", errors?.Count));

            if (errors?.Count > 0)
            {
                // errorCount is updated only when there are errors, and Execute resets it to 0 at
                // the start of each run.
                errorCount = errors.Count;

                WAgentCommunicator.ActivityError(WIPCActivityType.iwActivityWebDownload, errors.Count == 1 ? LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_FAILED_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_DEFAULT_DOWNLOAD_FAILED, errors.Count), errors.ToArray());
            }
        }

        #endregion
    }
}
