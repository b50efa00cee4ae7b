using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Applies a profile that a dialog's page returned to the document and to its local copy.
    /// </summary>
    public class WProfileUpdater
    {
        public static WProfileUpdater Create() => new WProfileUpdater();

        /// <summary>
        /// The document the profile JSON describes, with the checkout and workspace details the
        /// page gave beside it; when a local file is named and exists, its stored profile is
        /// replaced and it becomes the document's file. Null when the profile gives no document.
        /// </summary>
        public virtual IWDocument UpdateProfile(string localFilePath, string profile, string checkoutInfo, string workspaceInfo)
        {
            Log.TraceEnter(localFilePath);
            IWDocument wDoc = WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(profile, null, checkoutInfo, workspaceInfo);
            if (wDoc != null && FileUtil.FileExists(localFilePath) == 1)
            {
                wDoc.FilePath = localFilePath;
                WDocProfileManager.WriteDocumentProfile(wDoc, localFilePath);
            }
            Log.TraceExit(wDoc?.ID);
            return wDoc;
        }
    }
}
