/*
 * Decides whether a selection, or a single document, is one e-mail file that is not checked out.
 * The collection overload requires exactly one item and hands it to the document overload, which
 * checks the checkout flag, the extension and the file on disk.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    public static class ExtendIWDocument
    {
        public static bool IsSingleNonCheckedoutEmail(this IWObjects wSelectedObjects)
        {
            if (wSelectedObjects == null) { return false; }
            if (wSelectedObjects.Count != 1) { return false; }
            // An item that is not an IWDocument becomes null through the as cast, so the result is
            // then false.
            return IsSingleNonCheckedoutEmail((object)wSelectedObjects.Item(0) as IWDocument);
        }

        public static bool IsSingleNonCheckedoutEmail(this IWDocument doc)
        {
            if (doc == null) { return false; }
            if (doc.IsCheckedOut == true) { return false; }
            if (doc.DocExtension != "msg") { return false; }
            if (FileUtil.FileExists(doc.FilePath) != (int)IWEnumFileStatus.IWE_FILE_STATUS_TRUE) { return false; }
            if (FileUtil.IsInUse(doc.FilePath) == false) { return false; }
            return true;
        }
    }
}
