/*
 * Decides whether a save should go to a new document instead of an existing one, and rewrites
 * SaveDisposition and the dialog flags to match. The caller fills LocalDocument, ServerDocument,
 * SaveDisposition, UIVisible and LocalFileModified, calls CanSaveAsNewDoc, then reads back
 * SaveDisposition, ShowSaveAsDialog, ShowBothVernNewDocButtons and CommandExecuteStatus. The
 * checks run in a fixed order: an explicit disposition first, then a missing or virtual server
 * document, an archived one, a read-only or otherwise-locked copy, and finally a read-only local
 * file. When UIVisible is false, no message box is shown and the default outcome is taken without
 * asking.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using Com.weldaVo.iwCommandUtilities;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    public class SaveNewDocCheck : BaseSaveFileCheck, ISaveNewDocCheck
    {
        #region Properties

        public IWDocument LocalDocument
        {
            get; set;
        }

        public IWDocument ServerDocument
        {
            get; set;
        }

        public IWEnumSaveDisposition SaveDisposition
        {
            get; set;
        }

        public IWEnumFileLockOption LockOption { get; set; }
        
        public IWCommandExecuteStatus CommandExecuteStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// Passed with LocalDocument to the inherited IsLocalFileModified, but only when the server
        /// document is archived.
        /// </summary>
        public bool? LocalFileModified { get; set; }

        /// <summary>
        /// When false, every prompt is skipped and ShowSaveAsDialog is not forced on, except in the
        /// archived branch, which turns UIVisible back on.
        /// </summary>
        public bool UIVisible { get; set; }

        /// <summary>
        /// CanSaveAsNewDoc only ever sets this to true and never clears it, so a caller's false can
        /// survive only when UI is hidden or no path forces it on.
        /// </summary>
        public bool ShowSaveAsDialog { get; set; }

        /// <summary>
        /// Set only in the archived branch, for a modified local file whose disposition was
        /// current-version or unknown; the disposition is then reset to iwSaveUnknown.
        /// </summary>
        public bool ShowBothVernNewDocButtons { get; protected set; }

        #endregion

        public SaveNewDocCheck()
        {
            ShowSaveAsDialog = true;
            UIVisible = true;
        }

        #region ISaveNewDocCheck Members

        /// <summary>
        /// Returns true when the save is steered to a new document. On every true path except the
        /// archived one, SaveDisposition is iwSaveAsNewDocument on return. A false result together
        /// with iwCommandUserCanceled means the user cancelled at the locked-file prompt.
        /// </summary>
        public bool CanSaveAsNewDoc()
        {
            Log.TraceEnter();

            if (LocalDocument == null)
            {
                Log.Warn("Missing local document information.");

                Log.TraceExit();
                return false;
            }

            // Dispositions that already target a version or a local-only copy are left unchanged
            // and answer false. An explicit iwSaveAsNewDocument answers true without any further
            // checks.
            if (SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewVersionToLocal ||
                SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewVersion ||
                SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewDocumentToLocal)
            {
                Log.TraceExit(
                    $"return : false, saveDisposition : {SaveDisposition}"
                    );
                return false;
            }
            else if (SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewDocument)
            {
                if (!ShowSaveAsDialog && UIVisible)
                    ShowSaveAsDialog = true;
                Log.TraceExit("ShouldSaveNewDoc = iwSaveAsNewDocument");
                return true;
            }

            //missing server doc, or virtual doc, change to save as new
            if (ServerDocument == null)
            {
                // The warning is suppressed when DocNum is 0 or the disposition is still
                // iwSaveUnknown, but the switch to a new document below happens either way.
                if (UIVisible && LocalDocument.DocNum != 0 && SaveDisposition != IWEnumSaveDisposition.iwSaveUnknown)
                {
                    iwMessageBox.Show(
                        string.Format(LocalizableResources.W_MISSING_ONLINE_FILE,
                        WDocumentManager.GetFormattedFileName(LocalDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay)),
                        LocalizableResources._WELDAVO_NORMAL,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                }

                SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;
                if (UIVisible)
                    ShowSaveAsDialog = true;

                Log.TraceExit("return true, saveDisposition : iwSaveAsNewDocument");
                return true;
            }
            else if (ServerDocument.VirtualDocumentType == IWEnumVirtualDocumentType.iwNetDocVirtualDocument)
            {
                // A server document of this virtual type is redirected to a new document silently,
                // with no prompt.
                SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;
                if (UIVisible)
                {
                    ShowSaveAsDialog = true;
                }

                Log.TraceExit("return true, saveDisposition : iwSaveAsNewDocument");
                return true;
            }
            else if (ServerDocument.Is_Archived)
            {
                // Archived documents force UI and the Save As dialog on, even if the caller hid
                // the UI, and the method returns true whatever the disposition ends up as.
                UIVisible = true;
                ShowSaveAsDialog = true;
                // Example: iwSaveCurrentVersion on a modified local copy comes back as
                // iwSaveUnknown with ShowBothVernNewDocButtons true. Other dispositions, such as
                // iwSaveMarked, pass through unchanged.
                if (IsLocalFileModified(LocalDocument, LocalFileModified))
                {
                    if (SaveDisposition == IWEnumSaveDisposition.iwSaveCurrentVersion ||
                        SaveDisposition == IWEnumSaveDisposition.iwSaveUnknown)
                    {
                        ShowBothVernNewDocButtons = true;
                        SaveDisposition = IWEnumSaveDisposition.iwSaveUnknown;
                    }
                }
                if (!ShowSaveAsDialog && SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewDocument && UIVisible)
                {
                    ShowSaveAsDialog = true;
                }
                Log.TraceExit($"return true, saveDisposition : {SaveDisposition}");
                return true;
            }
            else
            {
                // For a regular server document, only the unknown, current-version and marked
                // dispositions are examined here; all others fall through to the read-only check
                // below.
                if (SaveDisposition == IWEnumSaveDisposition.iwSaveUnknown ||
                    SaveDisposition == IWEnumSaveDisposition.iwSaveCurrentVersion ||
                    SaveDisposition == IWEnumSaveDisposition.iwSaveMarked)
                {
                    // A read-only local file with no chosen disposition goes straight to a new
                    // document without a message. With an explicit disposition, it instead reaches
                    // the read-only warning further down.
                    if (FileUtil.IsReadOnly(LocalDocument.FilePath) 
                        && SaveDisposition == IWEnumSaveDisposition.iwSaveUnknown)
                    {
                        SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;

                        if (!ShowSaveAsDialog && UIVisible)
                            ShowSaveAsDialog = true;

                        Log.TraceExit("return : true, saveDisposition : iwSaveAsNewDocument");

                        return true;
                    }
                    else if (ServerDocument.IsCheckedOut &&
                        !ServerDocument.IsDocumentCheckedOutByMe &&
                        SaveDisposition != IWEnumSaveDisposition.iwSaveAsNewDocument)
                    {
                        // The document is checked out by another user. With UI, Cancel returns
                        // false with iwCommandUserCanceled. Any other answer, or hidden UI, turns
                        // the save into a new document.
                        if (UIVisible)
                        {
                            if (iwMessageBox.Show(
                                string.Format(LocalizableResources.W_SAVE_ONLINE_LOCKED,
                                    WDocumentManager.GetFormattedFileName(ServerDocument, WServerMgr.Instance.Options, IWEnumCaptionFormatType.iwCaptionFormatTypeDisplay),
                                    ServerDocument.in_use_by,
                                    (ServerDocument.GetAttributeValueByID(WSProfileAttributeID.WS_ProfileAttr_FirstLeftDelimiterCaption))?.ToString()),
                                    false, "", true, LocalizableResources.IDS_NEWDOC) == DialogResult.Cancel)
                            {
                                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandUserCanceled;

                                Log.TraceExit(
                                    $"return : false, saveDisposition : {SaveDisposition}"
                                    );

                                return false;
                            }
                        }
                        SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;

                        if (!ShowSaveAsDialog && UIVisible)
                            ShowSaveAsDialog = true;

                        Log.TraceExit("return true, saveDisposition : iwSaveAsNewDocument");

                        return true;
                    }
                }
            }

            // Despite its name, this is the return value: it becomes true only when the read-only
            // check below redirects the save to a new document.
            bool cancel = false;

            //check if the local file is read-only
            if (FileUtil.IsReadOnly(LocalDocument.FilePath)
                && SaveDisposition != IWEnumSaveDisposition.iwSaveAsNewDocument)
            {
                // Reached when the server copy passed the earlier checks. A read-only local file
                // is reported and the save is redirected to a new document instead of writing to
                // it.
                if (UIVisible)
                {
                    iwMessageBox.Show(
                        LocalizableResources.W_SAVE_TO_READONLY,
                        LocalizableResources._WELDAVO_NORMAL,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                }

                SaveDisposition = IWEnumSaveDisposition.iwSaveAsNewDocument;
                cancel = true;
            }

            // Ensures that any path ending in a new document with UI visible shows the Save As
            // dialog.
            if (!ShowSaveAsDialog && SaveDisposition == IWEnumSaveDisposition.iwSaveAsNewDocument && UIVisible)
                ShowSaveAsDialog = true;

            Log.TraceExit(
                $"return : {cancel}, saveDisposition : {SaveDisposition}"
                );
            return cancel;
        }
        #endregion //ISaveNewDocCheck Members
    }
}
