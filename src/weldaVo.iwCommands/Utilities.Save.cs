using System;
using System.IO;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The helpers of the save family (WFileSaveCmd, WNewVersionCmd, WDocImportCmd, WImportCmd,
    /// WUpdateFileCmd, WUnlockCmd): the wait cursor of an upload, the profile an upload sends, the
    /// checkout it keeps, and the file or document a command acts on.
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// Shows the wait cursor while a file goes to the server; the message (such as "Saving")
        /// goes to the log with showMessage.
        /// </summary>
        internal static void ShowWaitCursor(string message, bool showMessage = true)
        {
            if (showMessage && !string.IsNullOrEmpty(message))
            {
                Log.Info(message);
            }
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// Puts the cursor back; harmless when the wait cursor is not shown.
        /// </summary>
        internal static void HideWaitCursor()
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Makes wDoc the profile an upload of the local file sends: when it is null, a copy of
        /// refDoc (the original document, or the local file's), else a new document. Its file is
        /// the local file unless it has one; what it lacks it takes from the file: the name
        /// (the file's, without its extension), the extension and the server's type for it. Its
        /// size and file dates are those of the file uploaded (uploadFile when given, a copy of
        /// the local file).
        /// </summary>
        internal static void PrepareWDocument(IWCommand wCmd, IWDocument refDoc, ref IWDocument wDoc, string localFile, string uploadFile = null)
        {
            Log.TraceEnter(localFile);
            if (wDoc == null)
            {
                wDoc = refDoc?.Clone() ?? new WDocument();
            }
            if (string.IsNullOrEmpty(wDoc.FilePath))
            {
                wDoc.FilePath = localFile;
            }
            if (string.IsNullOrEmpty(wDoc.Description) && !string.IsNullOrEmpty(localFile))
            {
                wDoc.Description = Path.GetFileNameWithoutExtension(localFile);
            }
            string extension = FileUtil.GetExtension(localFile)?.TrimStart('.');
            if (string.IsNullOrEmpty(wDoc.DocExtension) && !string.IsNullOrEmpty(extension))
            {
                wDoc.DocExtension = extension;
            }
            if (string.IsNullOrEmpty(wDoc.Type))
            {
                IWWeldaVoServer server = wDoc.Server ?? refDoc?.Server ?? WServerMgr.Instance.PreferredServer;
                wDoc.Type = server?.TypesMapping?.ItemByApp_Extension(wDoc.DocExtension)?.ID;
            }
            string file = string.IsNullOrEmpty(uploadFile) ? localFile : uploadFile;
            if (FileUtil.FileExists(file) == 1)
            {
                var info = new FileInfo(file);
                wDoc.Size = info.Length;
                wDoc.FileModifyDate = info.LastWriteTimeUtc;
                wDoc.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, info.CreationTimeUtc);
            }
            if (wCmd != null && wDoc.Server != null)
            {
                ReplaceUserID(wCmd, wDoc);
            }
            Log.TraceExit(wDoc.ID);
        }

        /// <summary>
        /// The comments the history entry of an upload takes: the profile's comment, or none with
        /// iwEnumSaveDisposition_HIDE_USER_COMMENTS.
        /// </summary>
        internal static string GetAuditCommentsFromWDocument(IWDocument wDoc, IWEnumSaveDisposition disposition)
        {
            if (wDoc == null || disposition == IWEnumSaveDisposition.iwEnumSaveDisposition_HIDE_USER_COMMENTS)
            {
                return string.Empty;
            }
            return wDoc.GetAttributeValueByID(WSProfileAttributeID.imProfileComment) as string ?? string.Empty;
        }

        /// <summary>
        /// Gives the document the checkout: its path, this machine (unless the checkout names one),
        /// its comment and dates.
        /// </summary>
        internal static void ApplyCheckoutInfo(IWDocument wDoc, WCheckoutInfo checkoutInfo)
        {
            if (wDoc == null || checkoutInfo == null)
            {
                return;
            }
            wDoc.checkout_path = checkoutInfo.checkout_path;
            wDoc.checkout_location = string.IsNullOrEmpty(checkoutInfo.checkout_location) ? Environment.MachineName : checkoutInfo.checkout_location;
            wDoc.checkout_comments = checkoutInfo.checkout_comment;
            wDoc.checkout_due_date = checkoutInfo.checkout_due_date;
            wDoc.checkout_date = checkoutInfo.checkout_date;
        }

        /// <summary>
        /// The checked-out file a command acts on and its document: the document selected
        /// (weldaVo.SelectedWObject, or the first of weldaVo.SelectedWObjects) with its checkout
        /// path, else the file weldaVo.Local.FileFullName names with the profile it holds. Null
        /// and no document when the context items give neither.
        /// </summary>
        internal string GetCheckedoutFileFromContextitems(IWCommand wCmd, out IWDocument wDoc, IWEnumAttemptFileOperation op)
        {
            Log.TraceEnter(op.ToString());
            wDoc = null;
            IWContextItems items = wCmd?.ContextItems;
            if (items == null)
            {
                Log.TraceExit();
                return null;
            }
            object selected = items.ObjectByName("weldaVo.SelectedWObject");
            if (selected == null && items.ObjectByName("weldaVo.SelectedWObjects") is IWObjects selection && selection.Count > 0)
            {
                selected = selection.Item(0);
            }
            wDoc = selected as IWDocument ?? WDocumentManager.GetPartialDocumentInfoFromID(selected as string);
            string path = items.ObjectByName("weldaVo.Local.FileFullName") as string;
            if (string.IsNullOrEmpty(path) && wDoc != null)
            {
                path = !string.IsNullOrEmpty(wDoc.New_CheckoutPath) ? wDoc.New_CheckoutPath
                    : !string.IsNullOrEmpty(wDoc.checkout_path) ? wDoc.checkout_path : wDoc.FilePath;
                wDoc.FilePath = path;
            }
            else if (wDoc == null && !string.IsNullOrEmpty(path))
            {
                wDoc = WDocProfileManager.GetWDocumentFromPath(path);
            }
            Log.TraceExit(path);
            return path;
        }

        /// <summary>
        /// Lets the user pick a local file in the file dialog; null, with the command cancelled,
        /// when the user cancels, and null without a dialog when the command's UI is hidden or the
        /// context items carry weldaVo.UnitTest.
        /// </summary>
        internal string SelectLocalFile(IWCommand wCmd, IWEnumSelectionType selectionType)
        {
            if (wCmd == null || !wCmd.IsUIVisible || GetCtx(wCmd.ContextItems, "weldaVo.UnitTest"))
            {
                return null;
            }
            using (var dialog = new OpenFileDialog { Title = LocalizableResources.IDS_TITLE_SELECT_FILE, CheckFileExists = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.FileName;
                }
            }
            wCmd.CommandExecuteStatus = IWCommandExecuteStatus.iwCanceled;
            return null;
        }

        /// <summary>
        /// The document the object stands for: a document itself; the target of a document
        /// shortcut, read from its server. Null (with op IW_FOP_CANCEL) for anything else.
        /// </summary>
        internal IWDocument GetActualDocObject(IWCommand wCmd, IWObject wObj, ref IWEnumAttemptFileOperation op)
        {
            if (wObj is IWDocument doc)
            {
                return doc;
            }
            if (wObj is WDocumentShortcut shortcut && !string.IsNullOrEmpty(shortcut.TargetID))
            {
                IWWeldaVoServer server = WServerMgr.Instance.Connect2DocServerByWObject(wObj, wCmd?.ContextItems);
                IWDocument target = server?.RestAgency.DocumentAgent.GetDocument(new WObject(shortcut.TargetDatabase, shortcut.TargetID, wObj.ServerName));
                if (target != null)
                {
                    return target;
                }
            }
            op = IWEnumAttemptFileOperation.IW_FOP_CANCEL;
            return null;
        }

        /// <summary>
        /// The server's copy of the version the local document is, with the local file as its
        /// file; null, with op iwFileProcessFailed, when the server does not give it.
        /// </summary>
        internal IWDocument GetActualDocumentVersionToOpen(IWCommand wCmd, IWWeldaVoServer server, IWDocument localDoc, ref IWEnumAttemptFileOperation op)
        {
            IWDocument serverDoc = localDoc == null ? null : server?.RestAgency.DocumentAgent.GetDocument(localDoc);
            if (serverDoc == null)
            {
                op = IWEnumAttemptFileOperation.iwFileProcessFailed;
                return null;
            }
            serverDoc.InheritiMangeLink(localDoc);
            serverDoc.FilePath = localDoc.FilePath;
            return serverDoc;
        }
    }
}
