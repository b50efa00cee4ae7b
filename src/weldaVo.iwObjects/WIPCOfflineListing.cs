/*
 * An offline-listing activity message that carries one offline file, serialized under the "file"
 * key.
 */
using System.Runtime.Serialization;

using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    [DataContractAttribute]
    public class WIPCOfflineListing : WIPCActivity
    {
        [DataMember(Name = "file")]
        public WIPCOfflineFile File { get; set; }

        public WIPCOfflineListing()
            : base()
        {
            // Records the runtime type name, which a derived type would also get.
            TypeFullName = this.GetType().FullName;
            ActivityType = WIPCActivityType.OfflineListing;
        }
    }
}
