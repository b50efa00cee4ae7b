/*
 * Decides how an open, insert, send-mail or save request goes ahead for a document that is checked
 * out on the server. OperatorHandleCheckedoutFile is the public entry point. It finds the local
 * copy's path, then tries the new-version guard, the insert/send step, the save step and the
 * general open step in that order, stopping at the first one that takes the request. The steps may
 * prompt the user and share state only through two values: the ref operation code, which becomes
 * WSDM_ATTEMPT_CANCELLED on refusal, and the out document, which becomes null on refusal or a
 * fresh clone when a server copy must be downloaded.
 */
using System;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    public class OperateCheckedoutFileHandler
    {
        /// <summary>
        /// A settable factory, so a derived handler can be supplied instead of the default; the
        /// protected constructor blocks direct construction from outside the class hierarchy.
        /// </summary>
        public static Func<OperateCheckedoutFileHandler> CreateInstance { get; set; } = () => new OperateCheckedoutFileHandler();

        protected OperateCheckedoutFileHandler() { }

        /// <summary>
        /// Returns false only when the document is not checked out, leaving wRetDoc as wSelDoc and
        /// needDownload false. Otherwise it returns true, and callers must check fileOp for
        /// WSDM_ATTEMPT_CANCELLED to tell a refusal from a go-ahead.
        /// </summary>
        public static bool OperatorHandleCheckedoutFile(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation fileOp, out IWDocument wRetDoc, out bool needDownload)
        {
            wRetDoc = wSelDoc;
            needDownload = false;
            if (wSelDoc is null)
            {
                throw new ArgumentNullException(nameof(wSelDoc));
            }
            if (wSelDoc.IsCheckedOut == false)
            {
                return false;
            }
            if (ImportAsNewVer(wSelDoc, wOptions, ref fileOp, out wRetDoc))
            {
                return true;
            }
            string selLocalPath;
            // For the current user's own checkout, the file is not copied again: a non-empty
            // New_CheckoutPath wins over checkout_path.
            if (wSelDoc.IsDocumentCheckedOutByMe)
            { // checkedout by same user, don't need to copy again.
                if (string.IsNullOrEmpty(wSelDoc.New_CheckoutPath))
                {
                    selLocalPath = wSelDoc.checkout_path;
                }
                else
                {
                    selLocalPath = wSelDoc.New_CheckoutPath;
                }
            }
            else
            {
                // For someone else's checkout, the path is computed with false and also written
                // into FilePath, so the returned document carries it.
                selLocalPath = WDocumentManager.GetDocumentFullPath(wSelDoc, wOptions, false);
                wSelDoc.FilePath = selLocalPath;
            }
            // The order matters. InsertAndSendFile returns true for every insert or send-mail
            // operation, so the save and open steps only ever see other operations.
            if (InsertAndSendFile(wSelDoc, selLocalPath, wOptions, ref fileOp, out wRetDoc, out needDownload))
            {
                return true;
            }
            if (SaveFileNotCheckedoutLocally(wSelDoc, selLocalPath, wOptions, ref fileOp, out wRetDoc))
            {
                return true;
            }
            // The result is ignored; if this step returns false, wRetDoc stays wSelDoc and the
            // method still reports true.
            OperateFileNotCheckedoutLocally(wSelDoc, selLocalPath, wOptions, ref fileOp, out wRetDoc);
            return true;
        }

        /// <summary>
        /// Handles only WSDM_ATTEMPT_CHECKOUT_AS_NEW_VERSION. It warns that the file is checked
        /// out, nulls the document, marks the operation cancelled and returns true, so no later
        /// step runs.
        /// </summary>
        protected static bool ImportAsNewVer(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        { // import as new version
            wRetDoc = wSelDoc;
            if (actualOpenType != IWEnumAttemptFileOperation.WSDM_ATTEMPT_CHECKOUT_AS_NEW_VERSION)
            {
                return false;
            }

            iwMessageBox.Show(
                string.Format(LocalizableResources.W_NEWVERSION_CHECKEDOUT,
                    WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED)),
                LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            wRetDoc = null;
            actualOpenType = IWEnumAttemptFileOperation.WSDM_ATTEMPT_CANCELLED;
            return true;
        }

        protected static bool InsertAndSendFile(IWDocument wSelDoc, string selLocalPath, IWOptions wOptions, ref IWEnumAttemptFileOperation fileOp, out IWDocument outDoc, out bool needDownload)
        {
            outDoc = wSelDoc;
            needDownload = false;
            if (!ImFileOps.IsInsertFileOperation(fileOp) && !ImFileOps.IsFileSendMailOperation(fileOp))
            {
                return false;
            }
            // Prompts when the local file is missing, is writable, or the checkout belongs to this
            // user on this device. For example, an existing read-only copy checked out elsewhere
            // skips all prompts and returns true with the selected document.
            if (FileUtil.FileExists(selLocalPath) == 0 || (FileUtil.IsReadOnly(selLocalPath) == false || wSelDoc.IsDocumentCheckedOutByMeAtThisDevice))
            {
                DialogResult qOp;
                if (wSelDoc.IsDocumentCheckedOutByMeAtThisDevice)
                { // is checked out by me locally
                    // The two-choice prompt (local change versus server copy) appears only when a
                    // writable local copy exists; otherwise the step goes ahead as if OK was
                    // chosen.
                    if (FileUtil.FileExists(selLocalPath) == 1 && FileUtil.IsReadOnly(selLocalPath) == false)
                    {
                        qOp = iwMessageBox.Show(string.Format(LocalizableResources.W_OP_CHECKEDOUT_FILE,
                           WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED)),
                           true, LocalizableResources.C_SERVER_LOCAL_CHANGE, true, LocalizableResources.C_SERVER_COPY);
                    }
                    else
                    {
                        qOp = DialogResult.OK;
                    }
                }
                else
                {
                    qOp = iwMessageBox.Show(
                        string.Format(LocalizableResources.Q_OP_CHECKEDOUT_BY_OTHERS,
                           WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED), wSelDoc.in_use_by,
                           wSelDoc.GetAttributeValueByID(WSProfileAttributeID.WS_SYS_CATEGORY_FLD_FEC)),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                }
                // OK or Yes keeps the selected document and Cancel nulls it and cancels the
                // operation. Any other result leaves outDoc as wSelDoc.
                switch (qOp)
                {
                    case DialogResult.OK:
                    case DialogResult.Yes:
                        outDoc = wSelDoc;
                        break;

                    case DialogResult.Cancel:
                        outDoc = null;
                        fileOp = IWEnumAttemptFileOperation.WSDM_ATTEMPT_CANCELLED;
                        break;

                    // Works on a clone with the path from GetDocumentFullPath(true). Any file
                    // already at that path is deleted and needDownload is set, so the selected
                    // document itself is untouched.
                    case DialogResult.No:
                        outDoc = wSelDoc.Clone();
                        outDoc.FilePath = WDocumentManager.GetDocumentFullPath(outDoc, wOptions, true);
                        if (FileUtil.FileExists(outDoc.FilePath) == 1)
                        {
                            FileUtil.DeleteFile(outDoc.FilePath);
                        }
                        needDownload = true;
                        break;
                }
                return true;
            }
            // Reached when no prompt was needed; the request still counts as handled.
            return true;
        }
        /// <summary>
        /// Claims only save operations that are not checked out by this user on this device. It
        /// returns true once claimed, with a cancel shown through a null outDoc and a cancelled
        /// fileOp.
        /// </summary>
        protected static bool SaveFileNotCheckedoutLocally(IWDocument wSelDoc, string selLocalPath, IWOptions wOptions, ref IWEnumAttemptFileOperation fileOp, out IWDocument outDoc)
        {
            Log.TraceEnter();
            outDoc = wSelDoc;
            if (!Need2HandleSaveFile(wSelDoc, fileOp))
            {
                Log.TraceExit();
                return false;
            }
            bool checkedoutByMe = wSelDoc.IsDocumentCheckedOutByMe;
            bool isReadOnly = FileUtil.IsReadOnly(selLocalPath);
            // Handles a read-only copy checked out by someone else first. Because outDoc is the
            // same object as wSelDoc, its path changes apply to the selected document.
            if (HandleReadOnly(outDoc, checkedoutByMe, isReadOnly, selLocalPath, ref fileOp))
            {
                Log.TraceExit();
                return true;
            }
            var dr = DialogResult.OK;
            if (FileUtil.FileExists(selLocalPath) == 1)
            {
                // This user's checkout with a read-only local copy is always cancelled; the
                // warning is skipped when the request was already read-only.
                if (checkedoutByMe && isReadOnly)
                { // checkedout by me, but local file is readonly, should'n save file.
                    dr = DialogResult.Cancel;
                    if (fileOp != IWEnumAttemptFileOperation.WSDM_ATTEMPT_READ_ONLY)
                    {
                        iwMessageBox.Show(
                            string.Format(LocalizableResources.W_CHECKEDOUT_BY_ME_READONLY,
                                WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED), wSelDoc.checkout_location),
                                LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                    }
                }
                else
                { // ask user.
                    // Read-only copies checked out by others were taken by HandleReadOnly, so this
                    // asks only about writable copies.
                    dr = ShowMissingCheckoutFileMsg(wSelDoc, wOptions, checkedoutByMe);
                }
            }
            else
            {
                // A missing copy checked out by someone else leaves dr as OK and continues with
                // the selected document.
                if (checkedoutByMe)
                {
                    iwMessageBox.Show(
                        string.Format(LocalizableResources.W_CHECKEDOUT_BY_ME_MISSING,
                            WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED), wSelDoc.checkout_location),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    dr = DialogResult.Cancel;
                }
            }
            if (dr == DialogResult.Cancel)
            {
                outDoc = null;
                fileOp = IWEnumAttemptFileOperation.WSDM_ATTEMPT_CANCELLED;
            }
            Log.TraceExit();
            return true;
        }

        /// <summary>
        /// Asks OK/Cancel. The text names the checkout location and this machine for the user's own
        /// checkout, and otherwise names the holder and the category attribute, the latter
        /// converted with a null-safe ToString.
        /// </summary>
        private static DialogResult ShowMissingCheckoutFileMsg(IWDocument wSelDoc, IWOptions wOptions, bool checkedoutByMe)
        {
            DialogResult qOp;
            if (checkedoutByMe)
            {
                qOp = iwMessageBox.Show(
                    string.Format(LocalizableResources.Q_OP_CHECKEDOUT_BY_ME,
                        WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED), wSelDoc.checkout_location, Environment.MachineName),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question);
            }
            else
            {
                qOp = iwMessageBox.Show(string.Format(LocalizableResources.Q_OP_CHECKEDOUT_BY_OTHERS,
                    WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.WSDM_CAPTION_NORMALIZED), wSelDoc.in_use_by,
                    wSelDoc.GetAttributeValueByID(WSProfileAttributeID.WS_SYS_CATEGORY_FLD_FEC)?.ToString()),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question);
            }
            return qOp;
        }

        /// <summary>
        /// True only for save operations on a document not checked out by this user on this device;
        /// that device's own checkouts need no handling here.
        /// </summary>
        private static bool Need2HandleSaveFile(IWDocument wSelDoc, IWEnumAttemptFileOperation fileOp)
        {
            if (!ImFileOps.IsFileSaveOperation(fileOp))
            {
                return false;
            }

            if (wSelDoc.IsDocumentCheckedOutByMeAtThisDevice)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With the non-short-circuit &amp; both operands are evaluated, but with plain bools the
        /// result matches &amp;&amp;. It clears checkout_path and points FilePath at the local copy
        /// so the document opens as a read-only view.
        /// </summary>
        private static bool HandleReadOnly(IWDocument outDoc, bool checkedoutByMe, bool isReadOnly, string selLocalPath, ref IWEnumAttemptFileOperation fileOp)
        {
            if (!checkedoutByMe & isReadOnly)
            { // need to open as readonly view
                outDoc.checkout_path = string.Empty;
                outDoc.FilePath = selLocalPath;
                // Only WSDM_ATTEMPT_READ_ONLY is turned into cancelled here; other operation codes
                // pass through unchanged.
                if (fileOp == IWEnumAttemptFileOperation.WSDM_ATTEMPT_READ_ONLY)
                {
                    fileOp = IWEnumAttemptFileOperation.WSDM_ATTEMPT_CANCELLED;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The fallback for operations no earlier step claimed. It returns false only for this
        /// user's checkout on this device, leaving everything unchanged.
        /// </summary>
        protected static bool OperateFileNotCheckedoutLocally(IWDocument wSelDoc, string selLocalPath, IWOptions wOptions, ref IWEnumAttemptFileOperation fileOp, out IWDocument outDoc)
        {
            outDoc = wSelDoc;
            if (wSelDoc.IsDocumentCheckedOutByMeAtThisDevice)
            { // is checked out by me locally
                return false;
            }

            DialogResult qOp = DialogResult.OK;
            // Asks only when a writable local copy exists; for a missing or read-only copy, qOp
            // stays OK and the selected document is returned.
            if (FileUtil.FileExists(selLocalPath) == 1 && FileUtil.IsReadOnly(selLocalPath) == false)
            {
                qOp = ShowMissingCheckoutFileMsg(wSelDoc, wOptions, wSelDoc.IsDocumentCheckedOutByMe);
            }
            if (qOp == DialogResult.Cancel)
            {
                outDoc = null;
                fileOp = IWEnumAttemptFileOperation.WSDM_ATTEMPT_CANCELLED;
            }
            return true;
        }
    }
}
