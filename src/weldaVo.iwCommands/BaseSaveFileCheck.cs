/*
 * Finds server documents by ID, resolves a document's latest version, and reports whether a local
 * copy is modified. GetLatestVersion calls GetDocument once to reload a profile whose latest flag
 * gives no usable answer, and again to fetch the version named by Latest.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    public abstract class BaseSaveFileCheck
    {
        /// <summary>
        /// Returns null for an empty ID, when the command returns no objects, or when its first
        /// returned object is not an IWDocument.
        /// </summary>
        protected IWDocument GetDocument(IWWeldaVoServer server, string id, bool getProfileOnly)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            IWObject obj = new WObject(null, id, server?.Display_name);
            IWContextItems ContextItems = new WContextItems
            {
                {"weldaVo.SelectedWObject", obj}
            };

            WRequestOnlineObjectsCmd onlineCmd = new WRequestOnlineObjectsCmd()
            {
                BrowseObjectType = getProfileOnly ? IWEnumBrowseObjectType.IW_EBOT_PROFILE : IWEnumBrowseObjectType.IW_EBOT_DOC,
                SelectedDoc = obj,
                weldaVoServer = server,
                ContextItems = ContextItems
            };

            onlineCmd.Execute();

            if (onlineCmd.ReturnedObjects?.Count > 0 && onlineCmd.ReturnedObjects.Item(0) is IWDocument doc)
            {
                return doc;
            }
            return null;
        }

        protected virtual IWDocument GetLatestVersion(ref IWDocument ServerDoc, IWDocument latestServerVersion)
        {
            if (latestServerVersion != null)
                return latestServerVersion;

            if (ServerDoc == null)
            {
                return null;
            }

            // An IsLatest of -1, or 0 with an empty Latest, gives no usable answer. The profile is
            // therefore reloaded, and the new object replaces ServerDoc through ref, so the caller
            // sees the replacement too.
            if (ServerDoc.IsLatest == -1 || (ServerDoc.IsLatest == 0 && string.IsNullOrEmpty(ServerDoc.Latest)))
            {
                ServerDoc = GetDocument(ServerDoc.Server, ServerDoc.ID, true);
            }

            if (ServerDoc == null) return null;
            if (ServerDoc.IsLatest == 1) return ServerDoc; //If the doc is latest

            return GetDocument(ServerDoc.Server, ServerDoc.Latest, true); //If the doc is not latest, get the latest version of the doc
        }

        protected bool IsLocalFileModified(IWDocument localDoc, bool? fileModified)
        {
            if (fileModified == null)
            {
                // Only a null fileModified triggers the document-manager check; a supplied value
                // is returned unchanged.
                fileModified = Com.weldaVo.iwCommandUtilities.WDocumentManager.IsWorkSiteFileModified(localDoc, WServerMgr.Instance.Options);
            }

            return fileModified.Value;
        }
    }
}
