/*
 * Opens documents in portable mode by collecting the local paths of selected documents instead of
 * downloading them. Execute clears earlier results and takes the selection from
 * "weldaVo.Open.SelectedDocuments" or from GetSelectedWObjects, which also sets _server. It then
 * loops, showing the selection form again until either a local file or a drive-file list is found,
 * or the user cancels. GetTobeOpenedFiles adds a document's local path when that file exists. The
 * paths are published as "weldaVo.Open.DownloadedFileFullNames"; cancel returns 1, success 0 and
 * an error -1.
 */
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    [Guid("59B9CC5B-9FE1-4BEB-89AA-98C460C16295")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WPortableFileOpenCmd")]
    [ComVisible(true)]
    [DefaultMember("Name")]
    public class WPortableFileOpenCmd : WFileOpenCmd
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WPortableFileOpenCmd()
        {
            Name = "weldaVo.iwCommands.WPortableFileOpenCmd";
        }

        #region Base Class Overrides

        /// <summary>
        /// Executes the file open command.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            try
            {
                //Remove previous results.
                ContextItems.RemoveByName("weldaVo.Open.DriveFiles");
                ContextItems.RemoveByName("weldaVo.LastOpenedIntegratedFile");

                IWCommand invokerCmd = this;
                object oParam = null;
                CommandExecuteStatus = IWCommandExecuteStatus.iwInProgress;
                IWEnumCallbackStatusType eFailCallbackStatus = IWEnumCallbackStatusType.iwCallbackStatus_None;

                ArrayList opendFiles = new ArrayList();
                bool bContinueToSelectFiles = false;

                // The "as IWObjects" cast turns a single object or other value stored under this
                // name into null, which triggers the fallback.
                object oSelectedWObjects = ContextItems.ObjectByName("weldaVo.Open.SelectedDocuments") as IWObjects;
                if(null == oSelectedWObjects)
                {
                    oSelectedWObjects = bContinueToSelectFiles ? null : Utilities.GetSelectedWObjects(this, out _server);
                }

                // Exits by break once something can be opened, or by returning 1 on cancel;
                // exceptions leave through the catch.
                while (true)
                {
                    // On the first pass the form is skipped if a selection already exists; after
                    // an empty pass it is always shown.
                    if (bContinueToSelectFiles || null == oSelectedWObjects)
                    {
                        oSelectedWObjects = _oUtil.GetSelectedObjects(ref invokerCmd,
                                                                        "weldaVo.Open.SelectedDocuments",
                                                                        true, IWEnumFormType.iwUnitySelectForm,
                                                                        IWEnumObjectSelectionType.iwNRTDocument,
                                                                        ref oParam, 
                                                                        ref eFailCallbackStatus);
                    }

                    if (null != oSelectedWObjects && oSelectedWObjects is IWObjects)
                    {
                        ContextItems.Add("weldaVo.SelectedWObjects", oSelectedWObjects);
                        // Each selected object is checked; with single selection only the first
                        // one is processed.
                        foreach (IWObject wSelectFile in (IWObjects)oSelectedWObjects)
                        {
                            GetTobeOpenedFiles(wSelectFile, ref opendFiles);
                            if (SelectionType == IWEnumSelectionType.iwSingleSelection)
                                break;
                        }
                    }
                    else if (null != oSelectedWObjects && oSelectedWObjects is IWObject)
                    {
                        GetTobeOpenedFiles(oSelectedWObjects as IWObject, ref opendFiles);
                    }

                    //callers like Excel will read this context item to enumerate the selected files to be opened
                    List<string> driveFiles = ContextItems.ObjectByName("weldaVo.Open.DriveFiles") as List<string>;
                    if (null != driveFiles)
                    {
                        ContextItems.Add("weldaVo.Open.DriveFiles", driveFiles.ToArray());  //convert list to array of string which is easier for the callers to cast
                    }

                    // A cancelled status or an empty selection fires OnCancel and returns 1, which
                    // is distinct from success (0) and error (-1).
                    if (CommandExecuteStatus == IWCommandExecuteStatus.iwCanceled || null == oSelectedWObjects)
                    {
                        Fire_OnCancel();
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCanceled;
                        Log.TraceExit("status: IWCommandExecuteStatus.iwCanceled");
                        return 1;
                    }
                    if (opendFiles.Count != 0 || null != ContextItems.ObjectByName("weldaVo.Open.DriveFiles"))
                    {
                        break;
                    }
                    else
                    {
                        // Nothing openable was found, so the next pass shows the selection form
                        // again.
                        bContinueToSelectFiles = true;
                        continue;   //nothing to open then let's select more documents
                    }                    
                }

                // The consumed selection is removed so a later run starts from a fresh selection.
                ContextItems.RemoveByName("weldaVo.Open.SelectedDocuments");
                ContextItems.Add("weldaVo.Open.DownloadedFileFullNames", opendFiles);
            
                CommandExecuteStatus = IWCommandExecuteStatus.iwSuccessful;
                Fire_ExecuteSucceeded(ref oParam, ref eFailCallbackStatus);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, this.ToString());
                CommandExecuteStatus = IWCommandExecuteStatus.iwErrors;
                IWEnumCallbackStatusType eFailCallbackStatus = IWEnumCallbackStatusType.iwCallbackStatus_None;
                object oParam = null;
                // The failure callback's status is not inspected here; there is no retry, and the
                // method always returns -1.
                Fire_ExecuteFailed(e, ref oParam, ref eFailCallbackStatus);

                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, this.ToString());
                    }
                }

                Log.TraceExit();
                return -1;
            }


            Log.TraceExit();
            return 0;
        }
        #endregion

        /// <summary>
        /// Adds wSelectFile's local path to openedFiles when that file exists. A selected object
        /// that is not a document throws, which sends Execute into its error path.
        /// </summary>
        private void GetTobeOpenedFiles(IWObject wSelectFile, ref ArrayList openedFiles)
        {
            /* portable save executable: save a local staging file of the selected document so that user can open the file without forcing to download from server */
            if(null == wSelectFile)
            {
                return;
            }

            IWDocument wSelectDocument = wSelectFile as IWDocument;
            if(null == wSelectDocument)
            {
                Log.Error("Missing IWDocument object from the file open form. ");
                throw new Exception("Missing IWDocument object from the file open form!");
            }

            // When ShouldIgnoreDriveFile returns false, the document is skipped and nothing is
            // added.
            if(false == Utilities.ShouldIgnoreDriveFile(this, wSelectDocument, FileOperation,
                                                        ContextItems?.ObjectByName("IntegratedApplication") as IWIntegratedApplication))
            {
                return;
            }

            string sPath = wSelectDocument.FilePath;
            // With no FilePath the document ID is tried as a path; it is added only if FileExists
            // returns 1.
            if(string.IsNullOrEmpty(sPath))        //default to document id
            {
                sPath = wSelectDocument.ID;
            }

            if (!string.IsNullOrEmpty(sPath) && FileUtil.FileExists(sPath) == 1)
            {
                openedFiles.Add(sPath);
            }
        }
    }
};
