/*
 * An offline-listing activity with no file member. The constructor records its own type name and
 * the OfflineListing activity kind.
 */
using System.Runtime.Serialization;

using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    [DataContractAttribute]
    public class WIPCOfflineListingEmpty : WIPCActivity
    {
        public WIPCOfflineListingEmpty()
            : base()
        {
            TypeFullName = this.GetType().FullName;
            ActivityType = WIPCActivityType.OfflineListing;
        }
    }
}
