/*
 * Uploads a local file to the document server as a new version of an existing document, driven by
 * named context items. Execute runs a loop in which each pass takes these steps in order. It
 * resolves and checks the local file path, or asks the user for one. It reads the original
 * document and connects to its server, which is kept in _server. It builds the new version's
 * profile and uploads it. Finally it updates the local file path and profile, then publishes the
 * result. Web errors go through CheckWebException and other errors through the ExecuteFailed
 * callback; either can ask for another pass, and the wait cursor is hidden at the end of every
 * pass.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Creates a new version of an existing document.
    /// </summary>
    [Guid("7876A1C0-6FF0-44AF-B867-F70C58872F03"),
    ProgId("weldaVo.iwCommands.WNewVersionCmd"),
    ClassInterface(ClassInterfaceType.None),
    ComVisible(true),
    DefaultMember("Name")]
    public class WNewVersionCmd : WBaseCommand
    {
        /// <summary>
        /// Instance helper used for the file picker and the integrated-executable check; other
        /// Utilities calls in this class are static.
        /// </summary>
        private readonly Utilities _oUtil;
        /// <summary>
        /// Used only to test whether the new local file is a weldaVo temp file; the other FileUtil
        /// calls here are static.
        /// </summary>
        private readonly FileUtil _fileUtil;
        /// <summary>
        /// Both lists are filled once by InitContextItemsHelper and handed out directly by the
        /// properties below, so a caller that changes the returned list changes the command's own
        /// list.
        /// </summary>
        private readonly ArrayList _acceptedContextItems;
        private readonly ArrayList _returnedContextItems;
        /// <summary>
        /// Null until Execute connects; afterwards it holds the server returned for the original
        /// document and is reused for the upload and the user ID.
        /// </summary>
        private IWWeldaVoServer _server;

        /// <summary>
        /// Default constructor for the command
        /// </summary>
        public WNewVersionCmd() : base()
        {
            Name = "weldaVo.iwCommands.WNewVersionCmd";
            CommandType = IWCommandType.iwCommandType_Transfer;
            Description = LocalizableResources.S_WNEWVERSIONCMD_DESCRIPTION;
            MenuText = LocalizableResources.S_WNEWVERSIONCMD_MENUTEXT;
            Label = LocalizableResources.S_WNEWVERSIONCMD_LABEL;
            Screentip = LocalizableResources.S_WNEWVERSIONCMD_SCREENTIP;
            Supertip = LocalizableResources.S_WNEWVERSIONCMD_SUPERTIP;

            _server = null;
            // Execute reads ContextItems without a null check, so the host must assign it before
            // calling Execute.
            ContextItems = null;
            _oUtil = new Utilities();
            _fileUtil = new FileUtil();

            _acceptedContextItems = new ArrayList();
            _returnedContextItems = new ArrayList();

            InitContextItemsHelper();
        }

        /// <summary>
        /// Of the accepted names, Execute itself reads only "weldaVo.Local.FileFullName"; it also
        /// reads several names not listed here, such as "weldaVo.Save.SaveAsOption" and
        /// "weldaVo.Import.DeleteLocalFiles".
        /// </summary>
        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add("weldaVo.Local.FileFullName");
            _acceptedContextItems.Add("weldaVo.SelectedWObject");

            _acceptedContextItems.Add("weldaVo.Import.DocDescription");
            _acceptedContextItems.Add("weldaVo.Import.DocExtion");          
            _acceptedContextItems.Add("weldaVo.Import.DocAuthor");
            _acceptedContextItems.Add("weldaVo.Import.DocClass");
            _acceptedContextItems.Add("weldaVo.Import.DocType");
            _acceptedContextItems.Add("weldaVo.Import.DocSubclass");
            _acceptedContextItems.Add("weldaVo.Import.DocAuthor");

            // Added to ContextItems only after a successful upload that yields a document with a
            // non-empty ID.
            _returnedContextItems.Add("weldaVo.NewVersion.Document");
        }

        /// <summary>
        /// List of context items required by the command.
        /// </summary>
        public override ArrayList AcceptedContextItems
        {
            get { return _acceptedContextItems; }
        }

        /// <summary>
        /// List of context items returned by the command.
        /// </summary>
        public override ArrayList ReturnedContextItems
        {
            get { return _returnedContextItems; }
        }


        /// <summary>
        /// Executes the upload command.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            // Each pass ends in one of three ways: break after the upload path completes, return
            // -1 on failure, or continue when a failure callback asks for a retry or abort.
            bool retry = true;
            while(retry)
            {
                // Called at the start of every pass, so a retry repeats the base setup before the
                // context items are read again.
                base.Execute();

                string sNewLocalFile = string.Empty;
                IWDocument iwOriginalWObject = null;

                try
                {
                //Get file to upload
                sNewLocalFile = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as String;

                // FileExists reports absence as 0; a missing or blank path falls back to the
                // interactive picker.
                if (string.IsNullOrEmpty(sNewLocalFile) || FileUtil.FileExists(sNewLocalFile) == 0)
                {
                    sNewLocalFile = _oUtil.SelectLocalFile(this, SelectionType);
                }

                // Fails when the picker returned nothing or the command was cancelled; the message
                // box appears only outside unit tests, with the UI visible and without a cancel.
                if (string.IsNullOrEmpty(sNewLocalFile) || CommandExecuteStatus == IWCommandExecuteStatus.iwCanceled)
                {
                    if (ContextItems.ObjectByName("weldaVo.UnitTest") == null && IsUIVisible.Equals(true) 
                        && CommandExecuteStatus != IWCommandExecuteStatus.iwCanceled)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.E_MISSING_CONTEXTITEMS, "weldaVo.Local.FileFullName"));
                    }

                    CommandExecuteStatus = IWCommandExecuteStatus.iwFailed;
                    Log.Warn(string.Format("Missing context items: {0}", "weldaVo.Local.FileFullName"));
                    Log.TraceExit(string.Format("File {0} is not found.", sNewLocalFile));
                    return -1;
                }

                // A second existence check covers a path returned by the picker that does not
                // exist; this message ignores IsUIVisible.
                if(FileUtil.FileExists(sNewLocalFile) == 0)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwFailed;
                    if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.E_FILE_NOT_FOUND, sNewLocalFile),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    Log.TraceExit(string.Format("File {0} is not found.", sNewLocalFile));
                    return -1;
                }

                // The document being versioned comes only from "weldaVo.OriginalDocument". That
                // name is not in AcceptedContextItems, so callers have to supply it without being
                // told to.
                iwOriginalWObject = ContextItems.ObjectByName("weldaVo.OriginalDocument") as IWDocument;
                if (iwOriginalWObject == null)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwFailed;
                    if(IsUIVisible && ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.E_MISSING_CONTEXTITEMS, "weldaVo.OriginalDocument"));
                    }

                    Log.TraceExit(string.Format("missing one or more required context items : {0}",
                        "weldaVo.OriginalDocument"));
                    return -1;
                }               

                //login
                _server = WServerMgr.Instance.Connect2DocServer(iwOriginalWObject, ContextItems);
                // A failed or unsuccessful login returns -1 without changing CommandExecuteStatus
                // or showing a message here.
                if (_server == null || _server.IsConnected != IWEnumConnectionMode.iwLoginSucceeded)
                {
                    Log.TraceExit();
                    return -1;
                }
                                
                IWDocument newVersion = null;
                
                // Fills newVersion through the ref parameter; the next line dereferences it, so it
                // must come back non-null.
                Utilities.PrepareWDocument(this, iwOriginalWObject, ref newVersion, sNewLocalFile);

                // Captured before the path may be replaced below, so the original path can be put
                // back on the uploaded version afterwards.
                string sOriginalFilePath = newVersion.FilePath;

                bool bDoNotChangeCheckinStatus = false;

                if (!string.IsNullOrEmpty(sOriginalFilePath))
                {
                    // Ordinal, case-insensitive comparison: "C:\A\x.msg" and "c:\a\X.MSG" count as
                    // the same path, so no substitution happens.
                    if (string.Compare(sNewLocalFile, sOriginalFilePath, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        //For Outlook emails profiled from staging folder:
                        // if sNewLocalFile path (from Drag & Drop) does NOT match the path of the profile object AND
                        // if sNewLocalFile is in a record manager folder then REPLACE the profile FilePath with the sNewLocalFile path
                        // and preserve the check-out status (i.e. leave object checked out)
                        if (_fileUtil.IsweldaVoTempFile(sNewLocalFile))
                        {
                            newVersion.FilePath = sNewLocalFile;
                            // Tells the post-upload step to restore sOriginalFilePath instead of
                            // renaming or reassigning the local file.
                            bDoNotChangeCheckinStatus = true;
                        }
                    }
                }
                      
                IWEnumFileLockOption eFileLockOption = IWEnumFileLockOption.iwFileNoLock;
                object oContextItem = null;
                // The option is converted to Int32 and cast to the enum; when the item is absent,
                // no lock is used. A value that cannot be converted throws and is handled by the
                // general catch.
                if((oContextItem = ContextItems.ObjectByName("weldaVo.Save.SaveAsOption")) != null)
                {
                    eFileLockOption = (IWEnumFileLockOption)Convert.ChangeType(oContextItem, typeof(Int32));
                }

                // For check-out, the profile records the original path, this machine and the login
                // user, and the same choice is passed as the last argument of CreateNewVersion.
                if(eFileLockOption == IWEnumFileLockOption.iwFileCheckOut)
                {
                    newVersion.checkout_path = sOriginalFilePath;
                    newVersion.checkout_location = Environment.MachineName;
                    newVersion.in_use_by = _server.LoginUserID;
                }

                string sAuditComments = Utilities.GetAuditCommentsFromWDocument(newVersion, IWEnumSaveDisposition.iwSave_DocProperties);
                
                IWDocument uploadedVersion = null;

                                
                // 1048576 bytes is 1 MiB; for example, a 2 MiB file opened from an integrated
                // executable shows the wait cursor, which the finally block hides.
                if (_oUtil.IsIntegratedExecutable(IWorkProcess.GetCurrentProcess.Invoke().TryGetProcessFileName()) && (new FileInfo(sNewLocalFile)).Length > 1048576)
                {
                    Utilities.ShowWaitCursor(null, false);
                }
                
                uploadedVersion = _server.RestAgency.DocumentAgent.CreateNewVersion(iwOriginalWObject, newVersion, newVersion.FilePath, sAuditComments, (eFileLockOption == IWEnumFileLockOption.iwFileCheckOut));
                // A null result with a recorded request exception is rethrown so the catch blocks
                // handle it. A WebException gets the retry dialog; anything else goes to the
                // general handler.
                if (null == uploadedVersion
                    && (_server.RestAgency.DocumentAgent as IWRestAgentStatus).LastRequestException != null)
                {
                    throw (_server.RestAgency.DocumentAgent as IWRestAgentStatus).LastRequestException;
                }

                // A null result without a recorded exception fails silently with -1.
                if (uploadedVersion == null)
                {
                    Log.TraceExit();
                    return -1;
                }

                
                //Re-associate the original local file path with the doc  
                if (bDoNotChangeCheckinStatus)
                {
                    // Puts the original path back on the uploaded version, so the local profile
                    // keeps pointing at the original file.
                    uploadedVersion.FilePath = sOriginalFilePath;
                }
                else if(newVersion != null)
                {   //it's possible that uploaded document has changed doc_extension,
                    // therefore we need to rename the local file to be consitent with the extention of the uploaded document
                    if (FileUtil.IsTempFile(sNewLocalFile))
                    {
                        // Example: "C:\t\abc.tmp" with DocExtension "docx" becomes "C:\t\abc.docx"
                        // and the file is moved; if the extension is "tmp", the names match and no
                        // move occurs.
                        string sRenamedLocalFile = sNewLocalFile.Replace(".tmp", "." + newVersion.DocExtension);
                        if (sRenamedLocalFile != sNewLocalFile)
                            File.Move(sNewLocalFile, sRenamedLocalFile);
                        sNewLocalFile = sRenamedLocalFile;
                    }
                    uploadedVersion.FilePath = sNewLocalFile;
                }
                // The link from the prepared profile is carried over before the profile is
                // written, so the written profile includes it.
                uploadedVersion.InheritiMangeLink(newVersion);
                WDocProfileManager.WriteDocumentProfile(uploadedVersion);
                                                        
                // If the uploaded version has no ID, the loop still breaks and Execute returns 0,
                // but no result is published and no success event is fired.
                if (uploadedVersion != null && !string.IsNullOrEmpty(uploadedVersion.ID))
                {
                    ContextItems.Add("weldaVo.NewVersion.Document", uploadedVersion);
                    object deleteLocalFiles = ContextItems.ObjectByName("weldaVo.Import.DeleteLocalFiles");
                    // The flag may arrive as any value convertible to bool; true deletes the local
                    // file after its path was recorded on the profile.
                    if (deleteLocalFiles != null && (Boolean)Convert.ChangeType(deleteLocalFiles, typeof(bool)))
                    {
                        FileUtil.DeleteFile(sNewLocalFile);
                    }

                    IWEnumCallbackStatusType eFailCallbackStatus = IWEnumCallbackStatusType.iwCallbackStatus_None;
                    CommandExecuteStatus = IWCommandExecuteStatus.iwSuccessful;
                    Fire_ExecuteSucceeded(ref eFailCallbackStatus);
                }

                // Leaves the retry loop; Execute then returns 0.
                break;
                }
                catch (WebException we)
                {
                    IWEnumCallbackStatusType eFailCallbackStatus = IWEnumCallbackStatusType.iwCallbackStatus_None;
                    // CheckWebException reports the error and sets the callback status that
                    // decides whether to retry.
                    Utilities.CheckWebException(we, this, ref eFailCallbackStatus, LocalizableResources.E_UPLOAD_DOCUMENT);
                    Log.Info(string.Format("Unexpected error encounted, {0} - {1}", we.Message, we.StackTrace));
                    // Retry starts a new pass unchanged; Abort forces the UI visible and starts a
                    // new pass; any other status ends with -1.
                    if (eFailCallbackStatus.Equals(IWEnumCallbackStatusType.iwCallbackStatus_Retry))
                        continue;
                    else if (eFailCallbackStatus.Equals(IWEnumCallbackStatusType.iwCallbackStatus_Abort))
                    {
                        IsUIVisible = true;
                        continue;
                    }
                    Log.TraceExit();
                    return -1;
                }
                catch (Exception e)
                {
                    // Status is set to errors before the failure callback fires, so handlers see
                    // it; Retry and Abort loop as in the web case.
                    CommandExecuteStatus = IWCommandExecuteStatus.iwErrors;
                    Log.Info(string.Format("Unexpected error encounted, {0} - {1}", e.Message, e.StackTrace));
                    WProdCloudLog.PublishException(ExceptionType.Error, e, this.ToString());
                    IWEnumCallbackStatusType eFailCallbackStatus = IWEnumCallbackStatusType.iwCallbackStatus_None;
                    object oParam = null;
                    Fire_ExecuteFailed(e, ref oParam, ref eFailCallbackStatus);
                    if (eFailCallbackStatus.Equals(IWEnumCallbackStatusType.iwCallbackStatus_Retry))
                        continue;
                    else if (eFailCallbackStatus.Equals(IWEnumCallbackStatusType.iwCallbackStatus_Abort))
                    {
                        IsUIVisible = true;
                        continue;
                    }

                    // The error box is suppressed when "weldaVo.UnitTest" is present in the
                    // context items.
                    if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                    {
                        using (new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(LocalizableResources.E_UPLOAD_DOCUMENT, e, this.ToString());
                        }
                    }

                    Log.TraceExit();
                    return -1;
                }
                finally
                {
                    // Runs on every exit from a pass, including continue and return, so a cursor
                    // shown for a large file never stays on.
                    Utilities.HideWaitCursor();
                }
            }

            // Reached only through the break after the upload path.
            Log.TraceExit();
            return 0;
        }
    }
};
