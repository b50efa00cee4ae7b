/*
 * Decides whether a save can just release the checkout lock instead of uploading content. This
 * holds when the server copy is checked out by the current user on this device, the local file is
 * unchanged and present, and undo-checkout is permitted. On success it rewrites SaveDisposition to
 * unlock-document and clears CommandExecuteStatus to no-error.
 */
using System.Net.NetworkInformation;

using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using iwObjects = weldaVo.iwObjects;
using weldaVo.Common.Properties;
using System.Web.UI.WebControls;

namespace weldaVo.iwCommands
{
    public class SaveUnlockDocumentCheck: BaseSaveFileCheck, ISaveUnlockDocCheck
    {
        public SaveUnlockDocumentCheck()
        {
            // The constructor runs after the false initializer on UIVisible, so new instances
            // start with UIVisible true.
            UIVisible = true;
        }

        public IWEnumSaveDisposition SaveDisposition { get; set; }
        public IWEnumFileLockOption LockOption { get; set;}
        public IWDocument LocalDocument { get; set; }
        public IWDocument ServerDocument { get; set; }
        public IWCommandExecuteStatus CommandExecuteStatus { get; protected set; }
        public bool? LocalFileModified { get; set; }
        public bool UIVisible { get; set; } = false;
        
        /// <summary>
        /// Each failed condition returns false and leaves SaveDisposition and CommandExecuteStatus
        /// unchanged. Missing documents return false before tracing starts.
        /// </summary>
        public bool CanUnlockDocument()
        {
            if (LocalDocument == null || ServerDocument == null)
            {
                return false;
            }
            Log.TraceEnter();

            if (LockOption == IWEnumFileLockOption.iwFileLockOptionKeep)
            {
                Log.TraceExit("KeepLock is enabled.");
                return false;
            }
            
            // Only an undefined, replace-original or unlock-document disposition can be turned
            // into an unlock, and a keep-lock option has already ruled it out.
            if (SaveDisposition != IWEnumSaveDisposition.iwSaveDispositionUndefined
                && SaveDisposition != IWEnumSaveDisposition.iwSaveReplaceOriginal
                && SaveDisposition != IWEnumSaveDisposition.iwSaveUnlockDocument)
            {
                Log.TraceExit(string.Format("Can unlock document {0} due to SaveDisp is {1}." ,ServerDocument.ID, SaveDisposition));                
                return false;
            }

            if (!ServerDocument.IsCheckedOut)
            {
                Log.TraceExit( ServerDocument.ID +" is not checked out.");
                return false;
            }

            if (!ServerDocument.IsDocumentCheckedOutByMeAtThisDevice)
            {
                Log.TraceExit(ServerDocument.ID + " was not checked out by me in the current device.");
                return false;
            }

            if (IsLocalFileModified(LocalDocument, LocalFileModified))
            {          
                Log.TraceExit(LocalDocument.ID + " has been changed at " + LocalDocument.FilePath + ".");                
                return false;
            }

            // At least one of FilePath, checkout_path or New_CheckoutPath must exist on disk.
            // Otherwise the method falls through to false even when undo-checkout is allowed.
            if (FileUtil.FileExists(LocalDocument.FilePath) == IWEnumBoolean.iwBoolTrue ||
                FileUtil.FileExists(LocalDocument.checkout_path) == IWEnumBoolean.iwBoolTrue || 
                FileUtil.FileExists(LocalDocument.New_CheckoutPath) == IWEnumBoolean.iwBoolTrue )
            {
                if (ServerDocument.IsOperationAllowed(IWEnumFileOperation.iwFileOpUndoCheckout))
                {
                    SaveDisposition = IWEnumSaveDisposition.iwSaveUnlockDocument;

                    CommandExecuteStatus = IWCommandExecuteStatus.iwNoError;

                    Log.TraceExit("Can unlock document " + ServerDocument.ID + ".");

                    return true;
                }
            }

          
            Log.TraceExit(string.Format("Can't unlock document {0}, disp = {1}", LocalDocument.ID, SaveDisposition));
            return false;
        }
    }
}
