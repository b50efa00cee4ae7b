/*
 * Builds the text that accessibility clients read for one tree-list node. In order, it gives the
 * node's one-based level, its text, and each non-blank column value paired with its header. For a
 * node with children it adds an opened or closed state, with a child count when opened. It then
 * adds the node's one-based position among its siblings and, optionally, an instruction sentence.
 * The instruction flag is static, so EnableInstruction switches it for every node at once.
 */
using System;
using System.Text;
using System.Windows.Forms;
using weldaVo.Common.Properties;

namespace iwForms
{
    public class AdvTreeNodeAccessibleObject : AccessibleObject
    {
        private readonly TreeListViewItem Owner;
        /// <summary>
        /// Shared by all instances and read on every Name request, so a change made through
        /// EnableInstruction applies the next time any node's name is built.
        /// </summary>
        private static bool _bAnnounceInstruction = true;

        public AdvTreeNodeAccessibleObject(TreeListViewItem owner)
        {
            this.Owner = owner;
        }

        public override AccessibleRole Role
        {
            get
            {
                return AccessibleRole.OutlineItem;
            }
        }

        public override string Name
        {
            get
            {
                StringBuilder strBuilder = new StringBuilder();
                // If any step throws, appending stops and the text built up to that point is still
                // returned.
                try
                {
                    // Add node level.
                    strBuilder.Append(string.Format(LocalizableResources.IDS_LEVEL, Owner.Level + 1));

                    // Add node text.
                    strBuilder.Append(" " + Owner.Text + " ");

                    // Append the node columns.
                    GetColumnInfo(Owner, strBuilder);

                    // If the node has children, append its state.
                    if (Owner.ChildrenCount > 0)
                    {
                        // An expanded node announces the opened text plus the count of its direct
                        // Items. A collapsed node announces only the closed text, with no count.
                        strBuilder.Append(Owner.IsExpanded ? " " + LocalizableResources.IDS_OPENED + " " + 
                            string.Format(LocalizableResources.IDS_ITEMS_COUNT, Owner.Items.Count) + " " : LocalizableResources.IDS_CLOSED + " ");
                    }
                    // Append the node position .
                    GetPositionInfo(Owner, strBuilder);

                    if(_bAnnounceInstruction)
                    {
                        strBuilder.Append(LocalizableResources.ADVTREE_ACCESSIBLE_INSTRUCTION + " ");
                    }
                }
                catch
                {
                }
                return strBuilder.ToString();
            }
            // Assignments are ignored, because the name is always rebuilt from the node's current
            // state.
            set
            {
            }
        }

        /// <summary>
        /// The header at index 0 is skipped. Subitems are read from Owner, not from item. The first
        /// header whose index has no matching subitem ends the loop, so every later column is
        /// dropped as well.
        /// </summary>
        private void GetColumnInfo(TreeListViewItem item, StringBuilder strBuilder)
        {
            foreach (ColumnHeader header in item.TreeListView.Columns)
            {
                if (header.Index == 0) continue;

                if (header.Index >= Owner.SubItems.Count)
                {
                    // Overflow check, this shouldn't happen but let's be safe
                    return;
                }
                if (!string.IsNullOrWhiteSpace(Owner.SubItems[header.Index].Text))
                {
                    strBuilder.Append(header.Text + " " + 
                        Owner.SubItems[header.Index].Text + " ");
                }
            }
        }

        /// <summary>
        /// Siblings are the parent's Items, or the tree's top-level Items for a root node, and are
        /// compared by reference. Example: for the third of five siblings, IDS_ITEM_POSITION is
        /// formatted with 3 and 5. A node that is not found adds nothing.
        /// </summary>
        private void GetPositionInfo(TreeListViewItem item, StringBuilder strBuilder)
        {
            TreeListViewItemCollection treeItemCollection;
            TreeListViewItem parentNode = item.Parent;

            if (parentNode != null)
            {
                treeItemCollection = parentNode.Items;
            }
            else
            {
                treeItemCollection = this.Owner.TreeListView.Items;
            }

            for (int index = 0; index < treeItemCollection.Count; index++)
            {
                if (treeItemCollection[index] == item)
                {
                    strBuilder.Append(string.Format(LocalizableResources.IDS_ITEM_POSITION, index + 1, treeItemCollection.Count) + " ");
                    return;
                }
            }
        }

        public static void EnableInstruction(bool bEnable)
        {
            _bAnnounceInstruction = bEnable;
        }
    }
}
