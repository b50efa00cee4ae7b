/*
 * Exposes a TreeListViewEx control to accessibility clients as an outline. Its children are the
 * control's list items, and each child is answered by that item's own AccessibilityObject.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace iwForms
{
    public class AdvTreeAccessibleObject : Control.ControlAccessibleObject
    {
        private readonly TreeListViewEx advTree = null;
        public AdvTreeAccessibleObject(Control owner)
            : base(owner)
        {
            advTree = (TreeListViewEx)owner;
        }

        public override AccessibleRole Role
        {
            get
            {
                return AccessibleRole.Outline;
            }
        }

        public override int GetChildCount()
        {
            return advTree.ItemsCount;
        }

        public override AccessibleObject GetChild(int index)
        {
            WTreeListViewItem wItem = null;
            try
            {
                ListView view = this.advTree;
                // An index at or past Items.Count leaves wItem null. So does any exception from
                // the lookup or the cast, such as a negative index. In those cases the method
                // returns null instead of throwing.
                if (index < view.Items.Count)
                {
                    wItem = (WTreeListViewItem)view.Items[index];
                }
            }
            catch
            {
            }
            if (wItem != null)
            {
                return wItem.AccessibilityObject;
            }
            else
            {
                return null;
            }
        }
    }
}
