/*
 * Supplies an accessibility object for a control that reports its name straight from that
 * control's AccessibleName.
 */
using System.Windows.Forms;

namespace iwForms
{
    class EmailRenameFormAccessibilityObject : System.Windows.Forms.Control.ControlAccessibleObject
    {
        public EmailRenameFormAccessibilityObject(Control owner) : base(owner)
        {
        }

        /// <summary>
        /// Setting Name writes AccessibleName on the owner, so later reads see the new value.
        /// </summary>
        public override string Name
        {
            get { return Owner.AccessibleName; }
            set { Owner.AccessibleName = value; }
        }
    }
}
