/*
 * Prepares a save-back-and-close of the selected document and then hands the actual save to the
 * base save command. Execute puts save options into ContextItems and turns the first selected
 * object into a document. It then picks a local path: the checkout path when the document is
 * checked out by this user on this device, otherwise a path already stored in the context. With no
 * path it fails before any UI is shown; otherwise base.Execute runs and its status is copied back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Reflection;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// WFileSavenSyncCmd Interface
    /// </summary>
    [ComVisible(true)]
    [Guid("58AA6930-758D-4240-9873-E70DA19E4B56"), ProgId("weldaVo.iwCommands.WFileSavenSyncCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    public class WFileSavenSyncCmd : WFileSaveCmd
    {
        public override long Execute()
        {
            Log.TraceEnter();
            // Both option values are put into ContextItems below for the base save to read;
            // attemptOp is also passed by ref later and may be changed there.
            IWEnumFileLockOption fileLockOption = IWEnumFileLockOption.IW_FILELOCK_UNLOCKED;
            IWEnumAttemptFileOperation attemptOp = IWEnumAttemptFileOperation.IW_FILEOP_SAVEBACK | IWEnumAttemptFileOperation.IW_FILEOP_CLOSE;
            // These context entries must exist before base.Execute runs, because the base command
            // reads them during the save.
            ContextItems.Add("weldaVo.Save.SaveDisposition", IWEnumSaveDisposition.IW_SAVE_MAKETAB);
            ContextItems.Add("weldaVo.Save.SaveAsOption", IWEnumFileLockOption.IW_FILELOCK_UNLOCKED);
            ContextItems.Add("weldaVo.Save.SaveAsOption", fileLockOption);
            ContextItems.Add("weldaVo.SelectedCommand", attemptOp);
            IWObjects wObjects = null;
            IWWeldaVoServer server;

            //################# Get WObjects from contextItems
            wObjects = Utilities.GetSelectedWObjects(this, out server);
            // GetSelectedWObjects can mark the command as cancelled by the user; in that case
            // OnCancel is raised and nothing is saved.
            if (CommandExecuteStatus == IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_USER_CANCELLED)
            {
                Fire_OnCancel();
                Log.TraceExit();
                return (long)IWExecuteStatus.IW_EXECUTE_STATUS_USER_CANCELLED;
            }
            // The base command is given the server that the selection came from, so the save goes
            // to that same server.
            base.weldaVoServer = server;

            if (wObjects != null && wObjects.Count > 0)
            {
                // Only the first selected object is used; any further selections are ignored.
                IWObject wsObject = wObjects.Item(0);
                if (wsObject != null)
                {
                    IWDocument fileObject = wsObject as IWDocument;
                    if (fileObject == null)
                    {
                        // When the selection is not itself a document, the utility resolves the
                        // document behind it and may update attemptOp.
                        fileObject = _oUtil.GetActualDocObject(this, wsObject, ref attemptOp);
                    }
                    if (fileObject != null)
                    {

                        ContextItems.Add("weldaVo.OriginalDocument", fileObject);
                        if (Utilities.IsDocumentCheckedOutByMeAtThisDevice(fileObject))
                        {
                            // New_CheckoutPath wins whenever it is not null, even if it is an
                            // empty string; checkout_path is used only when it is null.
                            FileFullName = fileObject.New_CheckoutPath ?? fileObject.checkout_path;
                        }
                    }
                }
            }

            // This fallback also covers the case where nothing was selected or no checked-out
            // document was found.
            if (string.IsNullOrEmpty(FileFullName))
            {
                FileFullName = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
            }
            if (string.IsNullOrEmpty(FileFullName))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_BEFORE_UI_DISPLAYED;
                Log.TraceExit();
                return (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;
            }
            //#################
            long ret = base.Execute();
            // Copies the base command's status so callers of this command see the outcome of the
            // save.
            CommandExecuteStatus = base.CommandExecuteStatus;
            Log.TraceExit("return: " + ret);
            return ret;
        }

        /// <summary>
        /// Reads propName from the nested context items stored under the custom-properties key;
        /// returns null when that entry is missing or is not an IWContextItems.
        /// </summary>
        private object GetLocalFilePath(string propName)
        {
            object props = ContextItems.ObjectByName("weldaVo.Command.CustomProperties");
            if (props == null)
            {
                return null;
            }
            object ret = null;
            IWContextItems ctItems = props as IWContextItems;
            if (ctItems != null)
            {
                ret = ctItems.ObjectByName(propName);
            }
            return ret;
        }
    }
}
