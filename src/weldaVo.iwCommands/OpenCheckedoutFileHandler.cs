/*
 * Decides how a checked-out document is opened, possibly prompting the user and downgrading or
 * cancelling the request. OpeningCheckedOutFile accepts only open operations. For anything other
 * than read-only, it runs a chain: the Ngc check, then coauthoring, then checked out by me, and
 * finally checked out by others. The first step that returns true ends the chain. Results come
 * back through ref actualOpenType, which may become OPEN_READ_ONLY, OPEN_EDIT or OPEN_CANCEL, and
 * through out wRetDoc, which is null only after a cancel.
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
    public class OpenCheckedoutFileHandler
    {
        protected OpenCheckedoutFileHandler()
        {
        }

        /// <summary>
        /// Returns false, with actualOpenType untouched, for non-open operations. Otherwise it
        /// returns true, even when the user cancels, so callers must check actualOpenType for
        /// OPEN_CANCEL. A read-only request passes through with no prompt.
        /// </summary>
        public static bool OpeningCheckedOutFile(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        {
            wRetDoc = wSelDoc;

            if (wSelDoc == null)
                throw new ArgumentNullException(nameof(wSelDoc));

            if (!(ImFileOps.IsFileOpenOperation(actualOpenType)))
                return false;

            if (actualOpenType != IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY)
                OpenCheckedoutFileInEditMode(wSelDoc, wOptions, ref actualOpenType, out wRetDoc);

            return true;
        }

        protected static void OpenCheckedoutFileInEditMode(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        {

            // Order matters because each step returns true once it owns the case. A coauthored
            // document never reaches the checked-out-by-me prompts, and the by-others prompt runs
            // only when no earlier step applied.
            if (OpenFileCheckedOutNgc(wSelDoc, ref actualOpenType, out wRetDoc))
                return;
            if (OpenCheckoutFileCoauthored(wSelDoc, wOptions, ref actualOpenType, out wRetDoc))
                return;
            if (OpenFileCheckedoutByMeMissing(wSelDoc, wOptions, ref actualOpenType, out wRetDoc))
                return;
            OpenFileCheckedoutByOthers(wSelDoc, wOptions, ref actualOpenType, out wRetDoc);
        }

        protected static bool OpenCheckoutFileCoauthored(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        {
            wRetDoc = wSelDoc;

            if (iwObjects.WCoauthoredDocument.IsCoauthoredDocument(wSelDoc.checkout_path))
            {
                // Prompts only when the file is checked out by someone else and the request is
                // neither protected nor read-only. Otherwise it returns true with the open type
                // unchanged.
                if (actualOpenType != IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED && actualOpenType != IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY && wSelDoc.IsDocumentCheckedOutByMe == false)
                {
                    DialogResult openCoauthorRes = iwMessageBox.Show(
                        string.Format(LocalizableResources.Q_OPEN_CHECKEDOUT_COAUTHORED.Replace("\\n", Environment.NewLine),
                        WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.IW_ECFT_NO_PATH_OR_CLIENT),
                        wSelDoc.in_use_by,
                        wSelDoc.GetAttributeValueByID(WSProfileAttributeID.IW_ATTR_CUSTOM25)), true,
                        LocalizableResources.IDS_COAUTHORING,
                        true, LocalizableResources.IDS_READONLY,
                        true, "");

                    // Yes turns the request into an edit and No makes it read-only. Any other
                    // result cancels and sets wRetDoc to null.
                    if (openCoauthorRes == DialogResult.Yes)
                        actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_EDIT;
                    else if (openCoauthorRes == DialogResult.No)
                        actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY;
                    else
                    {
                        wRetDoc = null;
                        actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_CANCEL;
                    }
                }

                return true;
            }

            return false;
        }

        protected static bool OpenFileCheckedoutByMeMissing(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        {
            wRetDoc = wSelDoc;
            if (wSelDoc.IsDocumentCheckedOutByMe == false)
            {
                return false;
            }
            DialogResult res = DialogResult.OK;
            bool fileExist = true;

            // For a checkout on this device, fileExist is true only when FileUtil.IsInUse is not
            // true. A checkout elsewhere leaves fileExist true.
            if (wSelDoc.IsDocumentCheckedOutByMeAtThisDevice == true)
            {
                fileExist = FileUtil.IsInUse(wSelDoc.FilePath) != true;
            }

            // An edit request becomes read-only after OK. When fileExist is false, no prompt is
            // shown, res stays OK, and the downgrade still happens.
            if (actualOpenType == IWEnumAttemptFileOperation.IW_EAFO_OPEN_EDIT)
            {
                if (fileExist)
                {
                    res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OPEN_CHECKEDOUT_BY_ME_RO,
                            WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.IW_ECFT_NO_PATH_OR_CLIENT),
                            wSelDoc.checkout_location),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                }
                if (res == DialogResult.OK)
                    actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY;
            }
            else if (actualOpenType == IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED)
            {
                // A protected request keeps its type after OK; only Cancel changes it below.
                if (fileExist)
                {
                    res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OPEN_CHECKEDOUT_BY_ME_PROTECTED,
                            WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.IW_ECFT_NO_PATH_OR_CLIENT),
                            wSelDoc.checkout_location),
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                }
            }
            else
            {
                // Any other open type is forced to read-only without a prompt.
                actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY;
            }

            if (res == DialogResult.Cancel)
            {
                wRetDoc = null;
                actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_CANCEL;
            }

            return true;
        }

        static private bool OpenFileCheckedOutNgc(IWDocument wSelDoc, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        {
            wRetDoc = wSelDoc;
            if (actualOpenType == IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED || actualOpenType == IWEnumAttemptFileOperation.IW_EAFO_OPEN_EDIT)
            {
                // Returns true only when M365 for desktop is not disabled and NgcUtility accepts
                // the document for this open type. In that case neither wRetDoc nor actualOpenType
                // is changed.
                if (NgcUtility.IsM365ForDesktopDisabled() == false && NgcUtility.CanOpenInNgc(wSelDoc, actualOpenType, true))
                {
                    return true;
                }
            }
            return false;
        }

        protected static void OpenFileCheckedoutByOthers(IWDocument wSelDoc, IWOptions wOptions, ref IWEnumAttemptFileOperation actualOpenType, out IWDocument wRetDoc)
        {
            wRetDoc = wSelDoc;

            DialogResult res = DialogResult.OK;
            // A protected open keeps its type after OK, while other non-read-only opens are
            // downgraded to read-only after OK. Read-only requests skip the prompt and keep res at
            // OK.
            if (actualOpenType == IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED)
            {
                res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OP_CHECKEDOUT_BY_OTHERS,
                        WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.IW_ECFT_NO_PATH_OR_CLIENT),
                        wSelDoc.in_use_by,
                        wSelDoc.GetAttributeValueByID(WSProfileAttributeID.IW_ATTR_CUSTOM25)),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            }
            else if (actualOpenType != IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY)
            {
                res = iwMessageBox.Show(string.Format(LocalizableResources.Q_OPEN_CHECKEDOUT_RO,
                        WDocumentManager.GetFormattedFileName(wSelDoc, wOptions, IWEnumCaptionFormatType.IW_ECFT_NO_PATH_OR_CLIENT),
                        wSelDoc.in_use_by,
                        wSelDoc.GetAttributeValueByID(WSProfileAttributeID.IW_ATTR_CUSTOM25)),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                if (res == DialogResult.OK)
                    actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY;
            }

            if (res == DialogResult.Cancel)
            {
                wRetDoc = null;
                actualOpenType = IWEnumAttemptFileOperation.IW_EAFO_OPEN_CANCEL;
            }
        }

        /// <summary>
        /// Settable factory, so callers can supply a different handler instance even though the
        /// constructor is protected.
        /// </summary>
        public static Func<OpenCheckedoutFileHandler> CreateInstance { get; set; } = () =>
        {
            return new OpenCheckedoutFileHandler();
        };

    }
}
