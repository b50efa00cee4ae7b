using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Objects known only by their ids.
    /// </summary>
    public static class WIDManager
    {
        /// <summary>
        /// The object an id ("DATABASE!number.version") names, with its library, number and
        /// version taken from the id (see WDocumentManager.GetPartialDocumentInfoFromID); null for
        /// no id.
        /// </summary>
        public static IWObject GetPartialObjectInfoFromID(string id) => WDocumentManager.GetPartialDocumentInfoFromID(id);
    }
}
