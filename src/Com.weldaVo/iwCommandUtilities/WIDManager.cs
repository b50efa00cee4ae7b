using System.Collections;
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
        /// The object an id ("DATABASE!number.version") names, with its library, number and
        /// version taken from the id (see WDocumentManager.GetPartialDocumentInfoFromID); null for
        /// no id.
        /// </summary>
        public static IWObject GetPartialObjectInfoFromID(string id) => WDocumentManager.GetPartialDocumentInfoFromID(id);

        /// <summary>
        /// The objects of the command's context item of that name: the objects it holds, or those
        /// its ids name (one id, or a list of them); null when it holds none.
        /// </summary>
        public static IWObjects GetSelectedObjects(IWCommand wCmd, string contextName)
        {
            object selected = wCmd?.ContextItems?.ObjectByName(contextName);
            if (selected is IWObjects objects)
                return objects.Count > 0 ? objects : null;
            var found = new WObjects();
            foreach (object item in selected is string || selected is IWObject ? new[] { selected } : selected as IEnumerable ?? new object[0])
            {
                IWObject wObject = item as IWObject ?? GetPartialObjectInfoFromID(item as string);
                if (wObject != null)
                    found.AddItem(wObject);
            }
            return found.Count > 0 ? found : null;
        }
    }
}
