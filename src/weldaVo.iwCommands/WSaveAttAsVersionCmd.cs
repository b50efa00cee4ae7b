/*
 * Saves a local file as a new version of a document that already exists on the server. Execute
 * first resolves the server, the unit-test flag and the local path, then finds the server document
 * in one of three ways: a preset ServerDocument, a document id read from the file's mail
 * properties for the login user's email, or a browse dialog or context item. After a
 * save-as-new-version check, it gets a new-version profile from a form or the context and hands
 * the file and profile to WNewVersionCmd. When a version comes back, it updates the footer,
 * uploads the file again if that changed it, and may delete the local file. The context items are
 * shared with WNewVersionCmd, so the keys added here are how the file and profile reach it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.Office.Core;
using System.IO;
using System.Windows.Forms;
using System.Net;
using weldaVo.Utilities;

using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;


namespace weldaVo.iwCommands
{
    /// <summary>
    /// Execute returns 0 when a new version was created, 1 only when the save-as-new-version check
    /// reports a user cancel, and -1 for every other outcome, with CommandExecuteStatus holding the
    /// detail.
    /// </summary>
    public class WSaveAttAsVersionCmd : WBaseCommand, IWSaveAttAsVersionCmd
    {
        /// <summary>
        /// Set from the "weldaVo.UnitTest" context item. When true, no dialog or error box is
        /// shown.
        /// </summary>
        private bool _noUITest;

        /// <summary>
        /// When empty, GetRequiredProperties reads it from the "weldaVo.Local.FileFullName" context
        /// item, and Execute stops with Failed unless the file exists on disk.
        /// </summary>
        public string FileFullName
        {
            get;
            set;
        }

        /// <summary>
        /// If set before Execute, both the lookup by document id from the file's properties and the
        /// browse dialog are skipped.
        /// </summary>
        public IWDocument ServerDocument
        {
            get;
            set;
        }

        /// <summary>
        /// Falls back to WServerMgr's preferred server, and Execute fails without one; its login
        /// user's email is needed to read the document id stored in the file.
        /// </summary>
        public IWWeldaVoServer CurrentServer
        {
            get;
            set;
        }

        /// <summary>
        /// Honoured only on the path where the footer update modified the new version and the file
        /// was uploaded again; otherwise the local file is kept.
        /// </summary>
        public bool DeleteFilePostNewVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Consulted only when no server document was found through the id stored in the file's
        /// properties.
        /// </summary>
        public bool ShowBrowseForm
        {
            get;
            set;
        }

        public bool ShowNewVersionForm
        {
            get;
            set;
        }

        /// <summary>
        /// Read back from the "weldaVo.NewVersion.Document" context item after WNewVersionCmd runs;
        /// Execute reports success only when it is non-null.
        /// </summary>
        public IWDocument ReturnedVersion
        {
            get;
            protected set;
        }

        /// <summary>
        /// Defaults show both forms and keep the local file.
        /// </summary>
        public WSaveAttAsVersionCmd()
        {
            Name = "weldaVo.iwCommands.WSaveAttsAsVersCmd";
            CommandType = IWCommandType.OnDemand;
            Description = Common.Properties.LocalizableResources.S_WSAVEATTACMENTSASVERSIONCMD_DESCRIPTION;
            MenuText = Common.Properties.LocalizableResources.S_WSAVEATTACMENTSASVERSIONCMD_MENUTEXT;
            Label = Common.Properties.LocalizableResources.S_WSAVEATTACMENTSASVERSIONCMD_LABEL;
            Screentip = Common.Properties.LocalizableResources.S_WSAVEATTACMENTSASVERSIONCMD_SCREENTIP;
            // The supertip resource holds line breaks as literal backslash-n sequences, which are
            // turned into real newlines here.
            Supertip = Common.Properties.LocalizableResources.S_WSAVEATTACMENTSASVERSIONCMD_SUPERTIP.Replace( "\\n", "\n" );
            ShowNewVersionForm = true;
            ShowBrowseForm = true;
            DeleteFilePostNewVersion = false;
        }

        public override long Execute()
        {
            base.Execute();

            // Stops before any lookup when there is no server or the local file is not on disk.
            if (!GetRequiredProperties())
                return -1;

            // A null here covers no document found by id, a cancelled or empty browse selection,
            // and a missing context item; all end as Failed, overwriting any status the lookup
            // set.
            var notNeedNewVersion = GetServerDocument() == null;

            if (notNeedNewVersion)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Failed;
                return -1;
            }

            // No local document object is passed, so the check works from the server document
            // alone; its UI is shown only outside unit-test mode.
            var saveNewVersionCheck = new SaveNewVersionCheck
            {
                LocalDocument = null,
                ServerDocument = ServerDocument,
                FileOperation = IWEnumAttemptFileOperation.WeldaVo_Save,
                SaveDisposition = IWEnumSaveDisposition.WeldaVo_Close,
                LockOption = IWEnumFileLockOption.WeldaVo_Lock,
                UIVisible = !_noUITest
            };

            // A failed check passes its status on; a user cancel raises OnCancel and returns 1, so
            // callers can tell it apart from the -1 of other failures.
            if (!saveNewVersionCheck.CanSaveAsNewVersion(null))
            {
                CommandExecuteStatus = saveNewVersionCheck.CommandExecuteStatus;
                if (CommandExecuteStatus == IWCommandExecuteStatus.UserCanceled)
                {
                    Fire_OnCancel();
                    return 1;
                }

                return -1;
            }

            try
            {
                SaveAsNewVersion();
            }
            catch (WebException webException)
            {
                // CheckWebException deals with the web failure; Execute returns -1 in every case.
                CheckWebException(webException);
                return -1;
            }
            catch (Exception exception)
            {
                // Other exceptions are logged and shown in an error box only when not in unit-test
                // mode.
                CommandExecuteStatus = IWCommandExecuteStatus.Exception;
                WProdCloudLog.PublishException(ExceptionType.Exception, exception, ToString());

                if (!_noUITest)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(exception, ToString(), null, true);
                    }
                }
                return -1;
            }

            // SaveAsNewVersion returns early without a version when no profile was obtained, so
            // success is judged by ReturnedVersion and not by the absence of exceptions.
            return ReturnedVersion != null ? 0 : -1;
        }


        private IWDocument GetServerDocument()
        {
            // A preset document wins; otherwise the id in the file's properties is tried first,
            // and LookupOriginalVersion runs only if that yields nothing.
            if (ServerDocument != null)
                return ServerDocument;

            if (!GetSmartTagDocumentFromFile())
            {
                ServerDocument = LookupOriginalVersion();
            }

            return ServerDocument;
        }

        private void SaveAsNewVersion()
        {
            Log.TraceEnter();

            IWDocument dmsProfile = GetNewVersionProfile();
            // Without a profile nothing is saved and ReturnedVersion stays null.
            if (dmsProfile == null)
            {
                Log.TraceExit();
                return;
            }

            // The smart document tag is removed from the local file before the file is handed to
            // WNewVersionCmd.
            Utilities.RemoveSmartDocumentTag(this, FileFullName);

            // These keys put the local path and the chosen profile into the context object that
            // WNewVersionCmd is given below.
            ContextItems.Add("weldaVo.Local.FileFullName", FileFullName);
            ContextItems.Add("weldaVo.OriginalDocument", dmsProfile);

            var saveAttAsNewVersionCmd = new WNewVersionCmd
            {
                ContextItems = ContextItems,
                IsUIVisible = IsUIVisible
            };

            saveAttAsNewVersionCmd.Execute();

            // A missing or non-document value leaves ReturnedVersion null, and nothing below runs.
            ReturnedVersion = saveAttAsNewVersionCmd.ContextItems.ObjectByName("weldaVo.NewVersion.Document") as IWDocument;

            if (ReturnedVersion != null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Saved;
                // The footer is updated on the new version's file; only if that modifies the file
                // is it uploaded again with a lock, and only then may the local file be deleted.
                UpdateFooter(ReturnedVersion);
                if (WDocumentManager.IsWorkSiteFileModified(ReturnedVersion))
                {
                    Log.Debug( FileFullName + " has been changed with new footer!");

                    IWUpdateFile wUpdateFile = new WUpdateFileCmd(ReturnedVersion, ReturnedVersion, IWEnumFileLockOption.WeldaVo_Lock);
                    Log.Info(((IWObject)wUpdateFile.UploadFile()).ID + " has been updated with new footer!");

                    if (DeleteFilePostNewVersion)
                        FileUtil.DeleteFile(FileFullName);
                }

                IWEnumCallbackStatusType callbackStatus = IWEnumCallbackStatusType.IWCB_SUCCESS;

                // Subscribers hear of success only when a version was created.
                Fire_ExecuteSucceeded(ref  callbackStatus);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// With UI visible, the new-version form supplies the profile. Otherwise the caller must
        /// place it under "weldaVo.Save.NewProfile".
        /// </summary>
        private IWDocument GetNewVersionProfile()
        {
            IWDocument dmsProfile = null;
            ContextItems.Add("weldaVo.Local.FileFullName", FileFullName);
            ContextItems.Add("weldaVo.OriginalDocument", ServerDocument);
            // The UI helper takes the command by ref, hence this local interface reference.
            var iCommand = (IWCommand)this;

            // The form is used only when UI is visible and the unit-test flag is off; in every
            // other case the profile must already be in the context.
            if (IsUIVisible && !_noUITest)
            {
                var returnStatus = IWEnumCallbackStatusType.IWCB_SUCCESS;
                dmsProfile = Utilities.GetVirtualVersionObjectWithUI(ref iCommand, IWEnumFormType.WeldaVo_NewVersionForm, FileFullName, ref returnStatus);

                if (dmsProfile == null)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.Exception;
                    Log.Error("SaveAsNewVersion:changedOrigDoc is null!");
                }
            }
            else
            {
                dmsProfile = ContextItems.ObjectByName("weldaVo.Save.NewProfile") as IWDocument;
            }

            if (dmsProfile == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Exception;
                Log.Error("SaveAsNewVersion:changedOrigDoc is null!");
            }

            CommandExecuteStatus = IWCommandExecuteStatus.Cancelled;
            return dmsProfile;
        }

        /// <summary>
        /// Fills in missing inputs in order (server, context, unit-test flag, file path) and
        /// returns true only if the file exists, setting Success or Failed to match.
        /// </summary>
        private bool GetRequiredProperties()
        {
            Log.TraceEnter();
            if (CurrentServer == null)
            {
                CurrentServer = WServerMgr.Instance.PreferredServer;
            }

            if (CurrentServer == null)
            {
                Log.TraceExit();
                return false;
            }

            if (ContextItems == null)
            {
                // A fresh context gives the later lookups and Add calls a target when the caller
                // supplied none.
                ContextItems = new WContextItems();
            }

            var testObject = ContextItems.ObjectByName("weldaVo.UnitTest");
            // The flag stays false when the item is absent.
            if (testObject != null)
            {
                testObject.ToBoolean(out _noUITest);
            }

            if (string.IsNullOrEmpty(FileFullName))
            {
                // Read only when the property was not set; the result is null if the context item
                // is absent.
                FileFullName = ContextItems.ObjectByName("weldaVo.Local.FileFullName")?.ToString();
            }

            // FileExists returns an int, and only 1 counts as present.
            if (FileUtil.FileExists(FileFullName) == 1)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Success;
                Log.TraceExit(FileFullName + " is available.");
                return true;
            }

            CommandExecuteStatus = IWCommandExecuteStatus.Failed;
            Log.TraceExit("return 0: reason : can not find file name : " + FileFullName);
            return false;
        }


        /// <summary>
        /// Both options default to "Y" and are compared case-insensitively. Example: general option
        /// "N" and PDF option "Y" give true for "a.pdf" and false for "a.docx"; with the general
        /// option "Y" every file gives true.
        /// </summary>
        protected bool GetOptionSelectAllFilterByDefault(string sFileName)
        {
            var tempIsModifiedSaveAttchCheckedOpt =
                WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common",
                    "iwSaveAttachmentAsNewVersion.SelectAllFilterByDefault", "Y");
            if (tempIsModifiedSaveAttchCheckedOpt.ToUpperInvariant() == "Y")
                return true;

            var tempOst = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common",
                "iwSaveAttachmentAsNewVersion.SelectAllFilterByDefault.ForPdf", "Y");
            if (tempOst.ToUpperInvariant() == "Y")
            {
                if (System.IO.Path.GetExtension(sFileName)?.ToUpperInvariant() == ".PDF")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// With the browse form off, the caller must supply the original under
        /// "weldaVo.OriginalDocument". The dialog allows only a single selection.
        /// </summary>
        private IWDocument LookupOriginalVersion()
        {
            if (!ShowBrowseForm)
                return ContextItems.ObjectByName("weldaVo.OriginalDocument") as IWDocument;

            // A single command entry, made of the localized Select label followed by "@0".
            var cmdlist = new ArrayList
                {
                    string.Format("{0}@0", Common.Properties.LocalizableResources.OP_SELECT)
                };

            // The browse command gets its own context, holding the command list, the local path,
            // the dialog caption and the select-all filter flag worked out from the options.
            IWContextItems contextItems = new WContextItems
            {
                {"weldaVo.CommandList", cmdlist},
                {"weldaVo.Local.FileFullName", FileFullName},
                {"weldaVo.Browse.Caption", Common.Properties.LocalizableResources.IDS_TITLE_SELECT_FILE},
                {"weldaVo.SaveAttachmentAsNewVersion.SelectAllFilterByDefault", GetOptionSelectAllFilterByDefault(FileFullName)}
            };

            IWCommand fileBrowseCmd = new WFileBrowseCmd
            {
                SelectionType = IWEnumSelectionType.WeldaVo_Single,
                ContextItems = contextItems,
                FileOperation = IWEnumAttemptFileOperation.WeldaVo_Save
            };
            fileBrowseCmd.Execute();
            // The browse status is passed on; on cancel null is returned, and Execute then reports
            // Failed.
            CommandExecuteStatus = fileBrowseCmd.CommandExecuteStatus;
            if (CommandExecuteStatus == IWCommandExecuteStatus.UserCanceled)
            {
                return null;
            }

            var wObjects = fileBrowseCmd.ContextItems.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;

            if (wObjects == null)
                return null;

            // Success is set once any selection exists, even if no document survives the filter
            // below.
            CommandExecuteStatus = IWCommandExecuteStatus.Success;

            // Only document objects are kept; the first is returned, or null when none remain.
            wObjects = wObjects?.Filter(WSTypes.weldaVo_IsDocumentObject);
            if (wObjects != null)
            {
                if (wObjects.Count > 0)
                {
                    return wObjects.Item(0) as IWDocument;
                }
            }
            return null;
        }

        /// <summary>
        /// Any exception, for example while reading the file's properties, is logged and treated as
        /// not found; the result says whether ServerDocument is now set.
        /// </summary>
        private bool GetSmartTagDocumentFromFile()
        {
            try
            {
                // Without a login email the file's properties are not read, so the lookup is
                // skipped.
                if (string.IsNullOrEmpty(CurrentServer.LoginUser?.email))
                    return false;

                var mailFileProperties = WMailDocument.ReadMailFileWProperties(FileFullName, CurrentServer.LoginUser.email);
                if ( mailFileProperties != null && !String.IsNullOrWhiteSpace(mailFileProperties.DocumentId))
                {
                    ServerDocument = GetDocument( mailFileProperties.DocumentId );
                }
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Exception, exception, "GetSmartTagDocumentFromFile");
            }

            return ServerDocument != null;
        }

        /// <summary>
        /// A stub WObject built from the id alone is passed to WRequestOnlineObjectsCmd; the first
        /// returned object is used, and null results when none come back or it is not a document.
        /// </summary>
        private IWDocument GetDocument( string id )
        {
            if( string.IsNullOrEmpty(id))
                return null;

            IWObject wObject = new WObject(null, id);
            IWContextItems contextItems = new WContextItems { { "weldaVo.SelectedWObject", wObject } };
            var requestCmd = new WRequestOnlineObjectsCmd
            {
                BrowseObjectType = IWEnumBrowseObjectType.IWDocument,
                SelectedDoc = wObject,
                weldaVoServer = CurrentServer,
                ContextItems = contextItems
            };
            requestCmd.Execute();
            if (requestCmd.ReturnedObjects?.Count > 0 )
            {
                return requestCmd.ReturnedObjects.Item(0) as IWDocument;
            }

            return null;
        }

        /// <summary>
        /// Runs WUpdateFooterCmd on the new version's FilePath and passes on the unit-test flag;
        /// SaveAsNewVersion then checks whether the file was modified.
        /// </summary>
        private void UpdateFooter( IWDocument wDoc )
        {
            var contextItems = new WContextItems
                {
                    {"weldaVo.SelectedWObject", wDoc}, 
                    {"weldaVo.Local.FileFullName", wDoc.FilePath}, 
                    {"weldaVo.UnitTest", _noUITest}
                };

            IWCommand cmd = new WUpdateFooterCmd() { ContextItems = contextItems };
            cmd.Execute();
        }
    }
}
