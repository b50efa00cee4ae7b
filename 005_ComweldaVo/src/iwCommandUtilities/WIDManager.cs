using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Objects known only by their ids.
    /// </summary>
    public static class WIDManager
    {
        /// <summary>
        /// The object the id names: a document for "DATABASE!number.version", else an object of
        /// the id's library; null for no id.
        /// </summary>
        public static IWObject GetPartialObjectInfoFromID(string id) => WObject.FromID(id);
    }
}
