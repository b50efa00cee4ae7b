using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The save: a local file goes back to the server as a new document, as the next version of
    /// its document, or over the version it came from, or, unchanged, only gives its checkout up.
    /// The file is FileFullName, else weldaVo.Local.FileFullName; where it goes is
    /// weldaVo.Save.SaveDisposition (IWEnumSaveDisposition, by value or name), what happens to the
    /// lock weldaVo.Save.SaveAsOption (IWEnumFileLockOption; without one a checkout the user holds
    /// is kept). A file whose profile names a server document is first compared with the server's
    /// copy (WConflictResolutionCmd, unless weldaVo.IgnoreDocumentConflict), then the save checks
    /// decide, in this order: SaveNewDocCheck, SaveUnlockDocumentCheck, SaveReplaceOriginalCheck,
    /// SaveNewVersionCheck. The upload is done by WDocImportCmd (a new document; WImportCmd, with
    /// its save-as form, when the check asks for the form), WUpdateFileCmd (over the version),
    /// WNewVersionCmd or WUnlockCmd, sharing the context items, so their results (weldaVo.NewDocument,
    /// weldaVo.NewVersion.Document) come back in them; the saved document is
    /// weldaVo.UpdatedDocument. Execute returns 0 on success, 1 when the user (or a conflict)
    /// cancelled, -1 on failure. The dialogs show when the UI is visible and the context items do
    /// not carry weldaVo.UnitTest.
    /// </summary>
    [ComVisible(true)]
    [Guid("2E6A7D51-3C1B-4F0E-9B8A-5D4C3B2A1F07"), ProgId("weldaVo.iwCommands.WFileSaveCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    public partial class WFileSaveCmd : WBaseCommand, IWRequestServer
    {
        protected Utilities _oUtil;
        protected FileUtil _fileUtil;

        public WFileSaveCmd()
        {
            Name = "weldaVo.iwCommands.WFileSaveCmd";
            CommandType = IWCommandType.USER_COMMAND;
            MenuText = LocalizableResources.S_WSAVECMD_MENUTEXT;
            Label = LocalizableResources.S_WSAVECMD_LABEL;
            Screentip = LocalizableResources.S_WSAVECMD_SCREENTIP;
            _oUtil = new Utilities();
            _fileUtil = new FileUtil();
            AcceptedContextItems = new ArrayList { "weldaVo.Local.FileFullName", "weldaVo.Save.SaveDisposition", "weldaVo.Save.SaveAsOption",
                "weldaVo.OriginalDocument", "weldaVo.IgnoreDocumentConflict", "weldaVo.Save.NewProfile", "DestinationObject" };
            ReturnedContextItems = new ArrayList { "weldaVo.UpdatedDocument", "weldaVo.NewDocument", "weldaVo.NewVersion.Document", "weldaVo.ConflictReason" };
            InternalReset();
        }

        public virtual IWWeldaVoServer weldaVoServer { get; set; }

        /// <summary>
        /// The local file to save.
        /// </summary>
        public string FileFullName { get; set; }

        public IWEnumSaveDisposition SaveDisposition { get; set; }

        public IWEnumFileLockOption LockOption { get; set; }

        /// <summary>
        /// The server's document of the file; found from the file's profile when not set.
        /// </summary>
        public IWDocument ServerDocument { get; set; }

        /// <summary>
        /// The document the file's profile makes of it; found when not set.
        /// </summary>
        public IWDocument LocalDocument { get; set; }

        /// <summary>
        /// Forgets the file and documents of the last save, back to an undecided disposition and
        /// no lock option.
        /// </summary>
        protected void InternalReset()
        {
            FileFullName = null;
            ServerDocument = null;
            LocalDocument = null;
            SaveDisposition = IWEnumSaveDisposition.iwSaveUnknown;
            LockOption = IWEnumFileLockOption.iwFileNoLock;
        }

        public override long Execute()
        {
            Log.TraceEnter(FileFullName);
            base.Execute();
            if (ContextItems == null)
            {
                ContextItems = new WContextItems();
            }
            try
            {
                long result = Save();
                Log.TraceExit($"{result}: {CommandExecuteStatus}");
                return result;
            }
            catch (WebException ex)
            {
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwFailed;
                Utilities.CheckWebException(ex, this, ref status);
                Log.TraceExit("-1");
                return -1;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ToString());
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandFailed;
                object context = ContextItems;
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwFailed;
                Fire_ExecuteFailed(ex, ref context, ref status);
                if (ShowsDialogs)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, ToString());
                    }
                }
                Log.TraceExit("-1");
                return -1;
            }
        }

        private bool ShowsDialogs => IsUIVisible && !Utilities.GetCtx(ContextItems, "weldaVo.UnitTest");

        private long Save()
        {
            ReadContextItems();
            if (string.IsNullOrEmpty(FileFullName))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                Tell(string.Format(LocalizableResources.E_MISSING_CONTEXTITEMS, "weldaVo.Local.FileFullName"));
                return -1;
            }
            if (FileUtil.FileExists(FileFullName) != 1)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                Tell(string.Format(LocalizableResources.E_FILE_NOT_FOUND, FileFullName));
                return -1;
            }
            if (!FindDocuments())
            {
                return -1;
            }
            if (LockOption == IWEnumFileLockOption.iwFileNoLock && ServerDocument?.IsDocumentCheckedOutByMe == true)
            {
                LockOption = IWEnumFileLockOption.iwFileLockOptionKeep;
            }
            ContextItems.Add("weldaVo.Save.SaveAsOption", LockOption);

            long conflict = ResolveConflict();
            if (conflict != 0)
            {
                return conflict;
            }

            bool ui = ShowsDialogs;
            var newDocCheck = new SaveNewDocCheck
            {
                LocalDocument = LocalDocument, ServerDocument = ServerDocument, SaveDisposition = SaveDisposition,
                LockOption = LockOption, UIVisible = ui, ShowSaveAsDialog = ui,
            };
            if (newDocCheck.CanSaveAsNewDoc() || newDocCheck.SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewDocument)
            {
                return SaveAsNewDocument(newDocCheck.ShowSaveAsDialog);
            }
            if (newDocCheck.CommandExecuteStatus == IWCommandExecuteStatus.iwCommandUserCanceled)
            {
                return Cancel();
            }

            var unlockCheck = new SaveUnlockDocumentCheck
            {
                LocalDocument = LocalDocument, ServerDocument = ServerDocument, SaveDisposition = SaveDisposition,
                LockOption = LockOption, UIVisible = ui,
            };
            if (unlockCheck.CanUnlockDocument())
            {
                return UnlockDocument();
            }

            var replaceCheck = new SaveReplaceOriginalCheck
            {
                LocalDocument = LocalDocument, ServerDocument = ServerDocument, SaveDisposition = SaveDisposition,
                LockOption = LockOption, UIVisible = ui,
            };
            // An unchanged file of a document nobody has checked out has nothing to upload and no
            // lock to give up, whatever the lock option.
            bool saved = ServerDocument != null && !ServerDocument.IsCheckedOut && !WDocumentManager.IsWorkSiteFileModified(LocalDocument, Options)
                && (SaveDisposition == IWEnumSaveDisposition.iwSaveDispositionUndefined || SaveDisposition == IWEnumSaveDisposition.iwSaveReplaceOriginal);
            if (replaceCheck.CanSkipSave() || saved)
            {
                Log.Info($"{FileFullName} is the server's {ServerDocument.ID} already");
                return Succeeded(ServerDocument);
            }
            if (replaceCheck.CanReplaceOriginal())
            {
                return ReplaceOriginal(replaceCheck.ServerDocument ?? ServerDocument);
            }
            if (replaceCheck.CommandExecuteStatus == IWCommandExecuteStatus.iwCommandUserCanceled)
            {
                return Cancel();
            }

            // Without a server document the version check lets the user pick the document.
            var op = ServerDocument == null ? IWEnumAttemptFileOperation.kSaveAttempt : SaveAttempt(replaceCheck.SaveDisposition);
            var versionCheck = new SaveNewVersionCheck(replaceCheck.ServerDocument ?? ServerDocument, LocalDocument, op, ui)
            {
                SaveDisposition = replaceCheck.SaveDisposition, LockOption = LockOption, ServerLatestVer = replaceCheck.ServerLatestVer,
            };
            if (versionCheck.CanSaveAsNewVersion(ContextItems))
            {
                return SaveAsNewVersion(versionCheck.ServerDocument);
            }
            if (versionCheck.CommandExecuteStatus == IWCommandExecuteStatus.iwCommandUserCanceled)
            {
                return Cancel();
            }
            if (versionCheck.SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewDocument)
            {
                return SaveAsNewDocument(ui);
            }

            CommandExecuteStatus = versionCheck.CommandExecuteStatus == IWCommandExecuteStatus.iwCommandNotAllowed
                ? IWCommandExecuteStatus.iwCommandNotAllowed : IWCommandExecuteStatus.iwCommandFailed;
            Log.Warn($"{FileFullName} cannot be saved to {ServerDocument?.ID} as {versionCheck.SaveDisposition}");
            Tell(LocalizableResources.W_OPERATION_NOT_ALLOWED);
            return -1;
        }

        /// <summary>
        /// The file, disposition and lock option of the context items; a subclass's own come
        /// first.
        /// </summary>
        private void ReadContextItems()
        {
            if (string.IsNullOrEmpty(FileFullName))
            {
                FileFullName = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
            }
            if (ToEnum(ContextItems.ObjectByName("weldaVo.Save.SaveDisposition"), out IWEnumSaveDisposition disposition))
            {
                SaveDisposition = disposition;
            }
            if (ToEnum(ContextItems.ObjectByName("weldaVo.Save.SaveAsOption"), out IWEnumFileLockOption lockOption))
            {
                LockOption = lockOption;
            }
        }

        /// <summary>
        /// The enum of the value: itself, its number, or its name (as a start command gives it).
        /// </summary>
        private static bool ToEnum<T>(object value, out T result) where T : struct
        {
            result = default(T);
            if (value is T same)
            {
                result = same;
                return true;
            }
            if (value is string text)
            {
                return Enum.TryParse(text, true, out result);
            }
            if (value is IConvertible)
            {
                result = (T)Enum.ToObject(typeof(T), Convert.ToInt32(value));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The local document (the file's profile, else a document of the file alone) and, when
        /// the profile names a document of a server, that server's copy; false, with the status,
        /// when the server cannot be reached.
        /// </summary>
        private bool FindDocuments()
        {
            if (LocalDocument == null)
            {
                LocalDocument = WDocumentManager.GetWObjectFromPath(FileFullName);
            }
            bool online = LocalDocument != null && !LocalDocument.IsVirtual && LocalDocument.DocNum > 0;
            if (LocalDocument == null)
            {
                LocalDocument = new WDocument
                {
                    FilePath = FileFullName,
                    Description = Path.GetFileNameWithoutExtension(FileFullName),
                    DocExtension = FileUtil.GetExtension(FileFullName)?.TrimStart('.'),
                };
            }
            IWDocument original = ContextItems.ObjectByName("weldaVo.OriginalDocument") as IWDocument;
            IWDocument known = ServerDocument ?? (online ? LocalDocument : original);
            IWWeldaVoServer server = weldaVoServer ?? known?.Server ?? WServerMgr.Instance.PreferredServer;
            if (Utilities.HandleSnapConnect(this, ref server) != 0)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwServerOffline;
                Tell(string.Format(LocalizableResources.IDS_CANNOT_SAVE_OFFLINE, server?.Display_name));
                return false;
            }
            weldaVoServer = server;
            if (ServerDocument == null && online)
            {
                ServerDocument = server.RestAgency.DocumentAgent.GetDocument(LocalDocument);
            }
            else if (ServerDocument == null && original != null && !original.IsVirtual && original.DocNum > 0)
            {
                ServerDocument = original;
            }
            if (ServerDocument != null)
            {
                ServerDocument.FilePath = FileFullName;
                ServerDocument.InheritiMangeLink(LocalDocument);
            }
            Log.Debug($"{FileFullName}: local {LocalDocument.ID}, server {ServerDocument?.ID}");
            return true;
        }

        private IWEnumAttemptFileOperation SaveAttempt(IWEnumSaveDisposition disposition)
        {
            if (ToEnum(ContextItems.ObjectByName("weldaVo.SelectedCommand"), out IWEnumAttemptFileOperation op)
                && op != IWEnumAttemptFileOperation.iwUnkown)
            {
                // The save releases the file through its lock option: the close joined to it is no operation.
                return op & ~IWEnumAttemptFileOperation.IW_FILEOP_CLOSE;
            }
            return disposition == IWEnumSaveDisposition.iwSaveAsNewVersion ? IWEnumAttemptFileOperation.kAttemptSaveAsNewVersion
                : disposition == IWEnumSaveDisposition.iwSaveAsNewDocument ? IWEnumAttemptFileOperation.kAttemptSaveAsNewDoc
                : IWEnumAttemptFileOperation.kSaveAttempt;
        }

        /// <summary>
        /// Compares the local and server copies (WConflictResolutionCmd): 0 to go on (the user may
        /// have chosen a new document or version instead), 1 when the conflict stops the save
        /// (weldaVo.ConflictReason tells why), -1 when the server could not be asked.
        /// </summary>
        private long ResolveConflict()
        {
            if (ServerDocument == null || Utilities.GetCtx(ContextItems, "weldaVo.IgnoreDocumentConflict"))
            {
                return 0;
            }
            var conflictCmd = new WConflictResolutionCmd { ServerDocument = ServerDocument, Options = Options, IsUIVisible = IsUIVisible };
            var items = new WContextItems();
            conflictCmd.Initialize(items);
            items.Add("weldaVo.Local.FileFullName", FileFullName);
            items.Add("weldaVo.SelectedCommand", SaveAttempt(SaveDisposition));
            if (Utilities.GetCtx(ContextItems, "weldaVo.UnitTest"))
            {
                items.Add("weldaVo.UnitTest", true);
            }
            if (conflictCmd.Execute() != 0)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandFailed;
                return -1;
            }
            ToEnum(items.ObjectByName("weldaVo.ConflictResolution"), out IEnumConflictResolution resolution);
            switch (resolution)
            {
                case IEnumConflictResolution.kResolutionOn:
                    return 0;
                case IEnumConflictResolution.kResolutionAsNewDocument:
                    SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;
                    return 0;
                case IEnumConflictResolution.kResolutionAsNewVersion:
                    SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewVersion;
                    return 0;
            }
            ContextItems.Add("weldaVo.ConflictReason", items.ObjectByName("weldaVo.ConflictReason"));
            if (conflictCmd.CommandExecuteStatus == IWCommandExecuteStatus.kResolveOffline)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwServerOffline;
                return -1;
            }
            Log.Info($"{FileFullName} is not saved: {resolution}, {items.ObjectByName("weldaVo.ConflictReason")}");
            return Cancel();
        }

        /// <summary>
        /// The file as a new document: with the save-as form (WImportCmd), or filed where
        /// DestinationObject (or the profile of weldaVo.Save.NewProfile) says (WDocImportCmd).
        /// </summary>
        private long SaveAsNewDocument(bool showSaveAsDialog)
        {
            Log.TraceEnter(FileFullName);
            IWDocument newDoc;
            if (showSaveAsDialog)
            {
                var import = new WImportCmd
                {
                    ContextItems = ContextItems, Options = Options, IsUIVisible = true, weldaVoServer = weldaVoServer,
                    FileFullName = FileFullName, LockOption = LockOption, ReferenceDocument = ServerDocument,
                };
                IWImportFile importFile = import;
                long result = import.Execute();
                CommandExecuteStatus = import.CommandExecuteStatus;
                if (result != 0 || importFile.ImportedDocument == null)
                {
                    Log.TraceExit(result.ToString());
                    return result == 1 ? Cancel() : -1;
                }
                newDoc = importFile.ImportedDocument;
                ContextItems.Add("weldaVo.NewDocument", newDoc);
                WDocProfileManager.WriteDocumentProfile(newDoc, FileFullName);
            }
            else
            {
                var virtualDoc = NewProfile();
                ContextItems.Add("weldaVo.Save.VirtualDocument", virtualDoc);
                var import = new WDocImportCmd { ContextItems = ContextItems, Options = Options, IsUIVisible = IsUIVisible, weldaVoServer = weldaVoServer };
                long result = import.Execute();
                CommandExecuteStatus = import.CommandExecuteStatus;
                ContextItems.RemoveByName("weldaVo.Save.VirtualDocument");
                newDoc = ContextItems.ObjectByName("weldaVo.NewDocument") as IWDocument;
                if (result != 0 || newDoc == null)
                {
                    Log.TraceExit(result.ToString());
                    return result == 1 ? Cancel() : -1;
                }
            }
            if (ServerDocument != null && ServerDocument.IsDocumentCheckedOutByMe && LockOption == IWEnumFileLockOption.iwFileLockOptionUnlock)
            {
                weldaVoServer.RestAgency.DocumentAgent.UnlockDocument(ServerDocument);
            }
            Log.TraceExit(newDoc.ID);
            return Succeeded(newDoc);
        }

        /// <summary>
        /// The profile a new document gets: weldaVo.Save.NewProfile (the JSON a save form
        /// returns, or a document), else the local file's, named weldaVo.Save.FileName when given;
        /// without a folder of its own it goes to the folder of the document saved from.
        /// </summary>
        private IWDocument NewProfile()
        {
            object given = ContextItems.ObjectByName("weldaVo.Save.NewProfile");
            IWDocument profile = given as IWDocument
                ?? (given is string json && !string.IsNullOrEmpty(json) ? WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(json) : null);
            var virtualDoc = new WDocument
            {
                FilePath = FileFullName,
                Description = ContextItems.ObjectByName("weldaVo.Save.FileName") as string ?? LocalDocument.Description,
                DocExtension = LocalDocument.DocExtension,
                ServerName = weldaVoServer?.Display_name,
            };
            if (profile != null)
            {
                virtualDoc = (profile as WDocument)?.Clone() ?? virtualDoc;
                virtualDoc.FilePath = FileFullName;
                virtualDoc.ServerName = weldaVoServer?.Display_name;
                virtualDoc.ID = null;
                virtualDoc.DocNum = 0;
                virtualDoc.VersionNumber = 0;
                if (string.IsNullOrEmpty(virtualDoc.DocExtension))
                {
                    virtualDoc.DocExtension = LocalDocument.DocExtension;
                }
            }
            IWDocument from = ServerDocument ?? LocalDocument;
            if (string.IsNullOrEmpty(virtualDoc.Parent_ID) && !string.IsNullOrEmpty(from.Parent_ID))
            {
                virtualDoc.Parent_ID = from.Parent_ID;
                virtualDoc.Database = from.Database;
                virtualDoc.workspace_id = from.workspace_id;
                virtualDoc.workspace_name = from.workspace_name;
            }
            virtualDoc.SetAttributeByID(WSProfileAttributeID.imProfileComment, LocalDocument.GetAttributeValueByID(WSProfileAttributeID.imProfileComment)
                ?? virtualDoc.GetAttributeValueByID(WSProfileAttributeID.imProfileComment));
            return virtualDoc;
        }

        /// <summary>
        /// The file as the next version of the document (WNewVersionCmd); with the UI, the
        /// new-version form gives the version's profile first.
        /// </summary>
        private long SaveAsNewVersion(IWDocument serverDoc)
        {
            Log.TraceEnter(serverDoc?.ID);
            IWDocument original = serverDoc;
            ContextItems.Add("weldaVo.Local.FileFullName", FileFullName);
            ContextItems.Add("weldaVo.OriginalDocument", serverDoc);
            if (ShowsDialogs)
            {
                IWCommand self = this;
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwSuccess;
                original = Utilities.GetVirtualVersionObjectWithUI(ref self, IWEnumFormType.iwNewVersionForm, FileFullName, ref status);
                if (original == null)
                {
                    Log.TraceExit("no new version profile");
                    return status == IWEnumCallbackStatusType.iwCancel ? Cancel() : -1;
                }
                ContextItems.Add("weldaVo.OriginalDocument", original);
            }
            ContextItems.Add("weldaVo.Save.SaveAsOption", LockOption);
            var newVersionCmd = new WNewVersionCmd { ContextItems = ContextItems, Options = Options, IsUIVisible = IsUIVisible };
            long result = newVersionCmd.Execute();
            CommandExecuteStatus = newVersionCmd.CommandExecuteStatus;
            var newVersion = ContextItems.ObjectByName("weldaVo.NewVersion.Document") as IWDocument;
            Log.TraceExit(newVersion?.ID);
            if (result != 0 || newVersion == null)
            {
                return -1;
            }
            return Succeeded(newVersion);
        }

        /// <summary>
        /// The file checked in over the server's version (WUpdateFileCmd), the lock kept or
        /// released per the lock option.
        /// </summary>
        private long ReplaceOriginal(IWDocument serverDoc)
        {
            Log.TraceEnter(serverDoc?.ID);
            LocalDocument.FilePath = FileFullName;
            var update = new WUpdateFileCmd(serverDoc, LocalDocument, LockOption)
            {
                ContextItems = ContextItems, Options = Options, IsUIVisible = IsUIVisible,
            };
            IWUpdateFile updateFile = update;
            IWDocument updated = updateFile.UploadFile();
            CommandExecuteStatus = update.CommandExecuteStatus;
            Log.TraceExit(updated?.ID);
            return updated == null ? -1 : Succeeded(updated);
        }

        /// <summary>
        /// The unchanged file's checkout given up (WUnlockCmd).
        /// </summary>
        private long UnlockDocument()
        {
            var unlock = new WUnlockCmd { Options = Options, IsUIVisible = IsUIVisible };
            var items = new WContextItems();
            unlock.Initialize(items);
            items.Add("weldaVo.SelectedWObject", ServerDocument);
            items.Add("weldaVo.Local.FileFullName", FileFullName);
            items.Add("weldaVo.IgnoreDocumentConflict", true);
            if (Utilities.GetCtx(ContextItems, "weldaVo.UnitTest"))
            {
                items.Add("weldaVo.UnitTest", true);
            }
            long result = unlock.Execute();
            CommandExecuteStatus = unlock.CommandExecuteStatus;
            var unlocked = items.ObjectByName("weldaVo.UpdatedDocument") as IWDocument;
            return result != 0 || unlocked == null ? result == 1 ? Cancel() : -1 : Succeeded(unlocked);
        }

        private long Succeeded(IWDocument saved)
        {
            ContextItems.Add("weldaVo.UpdatedDocument", saved);
            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandSucceeded;
            object context = ContextItems;
            IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwSuccess;
            Fire_ExecuteSucceeded(ref context, ref status);
            return 0;
        }

        private long Cancel()
        {
            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;
            Fire_OnCancel();
            return 1;
        }

        /// <summary>
        /// Tells the user the message when the dialogs show; logs it in any case.
        /// </summary>
        private void Tell(string message)
        {
            Log.Warn(message);
            if (ShowsDialogs)
            {
                iwMessageBox.Show(message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
