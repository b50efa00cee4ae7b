using System;
using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Arguments for profile properties sorting event.
    /// </summary>
    public class WPropertySortingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the WPropertySortingEventArgs class.
        /// </summary>
        /// <param name="attrID">The WSProfile attribute ID.</param>
        /// <param name="order">The sort order.</param>
        public WPropertySortingEventArgs(WSProfileAttributeID attrID, SortOrder order)
        {
            // Both values are set once here and the setters are private, so a handler receiving
            // these arguments cannot change the attribute or order seen by other handlers of the
            // same event.
            AttributeID = attrID;
            SortOrder = order;
        }

        /// <summary>
        /// The WSProfile attribute ID.
        /// </summary>
        public WSProfileAttributeID AttributeID { get; private set; }

        /// <summary>
        /// The sort order.
        /// </summary>
        public SortOrder SortOrder { get; private set; }
    }
}
