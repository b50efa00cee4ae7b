/*
 * Opens a document in the application the shell associates with its file, first downloading a
 * read-only copy when no local file exists. The JSON overload builds a document from a profile and
 * passes it to the document overload. That overload keeps the current path unless it is empty or
 * missing on disk, in which case DownloadReadOnlyDocument supplies a fresh path before
 * ViewDocument launches it.
 */
using System;
using System.Windows.Forms;


using weldaVo.IWInterfaces;
using weldaVo.Utilities;


using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    public static class WViewCmd
    {
        private const int SW_SHOWNORMAL = 1;

        public static void View(
            object serviceObject,
            IWDocument document,
            IWOptions options)
        {
            if (document == null)
            {
                return;
            }
            string localFile = document.FilePath;
            // Check if the local file is present
            if (string.IsNullOrEmpty(document.FilePath) || FileUtil.FileExists(document.FilePath) == 0)
            {
                // A serviceObject that is not an IiClient throws here. For a checked-out document
                // the old path comes back unchanged, so an empty path makes ViewDocument do
                // nothing.
                localFile = DownloadReadOnlyDocument((IiClient)serviceObject, document, options);
            }

            ViewDocument(localFile);
        }

        public static void View(
                    object serviceObject,
                    string documentProfileJSON,
                    IWOptions options)
        {
            IWDocument document = WDocProfileManager.GetWDocumentFromJson(documentProfileJSON, null);
            // A profile that yields no document is silently ignored.
            if (document != null)
            {
                View(serviceObject, document, options);
            }
        }

        private static void ViewDocument(
            string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            // Launch the associated application to view the file
            StaticMethods.ShellExecute(IntPtr.Zero, "open", filename, null, null, SW_SHOWNORMAL);
        }

        private static string DownloadReadOnlyDocument(
            IiClient service,
            IWDocument document,
            IWOptions options)
        {
            string localFile = document.FilePath;
            // Download the document if it is not checked out
            if (!document.IsCheckedOut)
            {
                localFile = WDocumentManager.GetDocumentFullPath(document, options, false, false);
                // Any file already at the target path is removed before the download writes there.
                FileUtil.DeleteFile(localFile);
                // The document carries the new path, so a later View call finds the downloaded
                // file and skips downloading again.
                document.FilePath = localFile;

                service.GetDocumentFile(document, localFile, false, IWDocumentHistoryType.IW_VIEW);
                // Write a profile XML to the document on disk
                WDocProfileManager.WriteDocumentProfile(document, localFile);
            }

            return localFile;
        }
    }
}
