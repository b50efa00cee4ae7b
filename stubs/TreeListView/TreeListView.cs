// Stands for the TreeListView control library (a ListView whose items hold items of their own),
// which the workspace search popup of iwForms is built on and which no package serves: a stand-in
// written for this project. The library puts its types in System.Windows.Forms, where iwForms looks
// for them.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace System.Windows.Forms
{
    /// <summary>
    /// Asks whether an item may expand; setting Cancel keeps it closed.
    /// </summary>
    public delegate void TreeListViewCancelEventHandler(object sender, TreeListViewCancelEventArgs e);

    public class TreeListViewCancelEventArgs : CancelEventArgs
    {
        public TreeListViewCancelEventArgs(TreeListViewItem item)
        {
            Item = item;
        }

        public TreeListViewItem Item { get; }
    }

    /// <summary>
    /// Orders the items of one level by a column.
    /// </summary>
    public interface ITreeListViewItemComparer : IComparer
    {
        SortOrder SortOrder { get; set; }

        int Column { get; set; }
    }

    /// <summary>
    /// The items of one level, in their order; while Sortable, they are kept in the order of the
    /// list's comparer (which holds the column and the direction).
    /// </summary>
    public class TreeListViewItemCollection : IEnumerable<TreeListViewItem>
    {
        private readonly List<TreeListViewItem> _items = new List<TreeListViewItem>();
        private readonly TreeListViewItem _owner;
        private readonly TreeListView _list;

        internal TreeListViewItemCollection(TreeListView list, TreeListViewItem owner)
        {
            _list = list;
            _owner = owner;
        }

        public int Count => _items.Count;

        public TreeListViewItem this[int index] => _items[index];

        /// <summary>
        /// Setting it sorts the level by the list's comparer.
        /// </summary>
        public bool Sortable
        {
            get => _sortable;
            set
            {
                _sortable = value;
                if (value && Sort())
                {
                    TreeListView?.ShowRows();
                }
            }
        }

        private bool _sortable = true;

        public SortOrder SortOrder { get; set; } = SortOrder.None;

        /// <summary>
        /// Sets the order of this level and of every level below it.
        /// </summary>
        public SortOrder SortOrderRecursively
        {
            get => SortOrder;
            set
            {
                SortOrder = value;
                foreach (TreeListViewItem item in _items)
                {
                    item.Items.SortOrderRecursively = value;
                }
            }
        }

        public void Add(TreeListViewItem item)
        {
            item.Attach(_owner, _owner?.TreeListView ?? _list);
            _items.Add(item);
            if (Sortable)
            {
                Sort();
            }
            TreeListView?.ShowRows();
        }

        /// <summary>
        /// Orders the level by the list's comparer, keeping the order of items it finds equal;
        /// false when the list has no comparer.
        /// </summary>
        private bool Sort()
        {
            ITreeListViewItemComparer comparer = TreeListView?.Comparer;
            if (comparer == null)
            {
                return false;
            }
            List<TreeListViewItem> sorted = _items.OrderBy(i => i, Comparer<TreeListViewItem>.Create(comparer.Compare)).ToList();
            _items.Clear();
            _items.AddRange(sorted);
            return true;
        }

        public void Remove(TreeListViewItem item)
        {
            if (item != null && _items.Remove(item))
            {
                item.Attach(null, null);
                TreeListView?.ShowRows();
            }
        }

        public void Clear()
        {
            foreach (TreeListViewItem item in _items)
            {
                item.Attach(null, null);
            }
            _items.Clear();
            TreeListView?.ShowRows();
        }

        private TreeListView TreeListView => _owner?.TreeListView ?? _list;

        public IEnumerator<TreeListViewItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// An item of a TreeListView; its own items show below it, indented, while it is expanded.
    /// </summary>
    public class TreeListViewItem : ListViewItem
    {
        public TreeListViewItem(string value, int imageIndex) : base(value, imageIndex)
        {
            Items = new TreeListViewItemCollection(null, this);
        }

        public TreeListViewItemCollection Items { get; }

        public TreeListViewItem Parent { get; private set; }

        public TreeListView TreeListView { get; private set; }

        public bool IsExpanded { get; private set; }

        /// <summary>
        /// 0 for a top-level item.
        /// </summary>
        public int Level => Parent == null ? 0 : Parent.Level + 1;

        public int ChildrenCount => Items.Count;

        /// <summary>
        /// The texts of the item and its parents, from the top, joined by "\".
        /// </summary>
        public string FullPath => Parent == null ? Text : Parent.FullPath + "\\" + Text;

        /// <summary>
        /// What a screen reader tells about the item.
        /// </summary>
        public virtual AccessibleObject AccessibilityObject => new ItemAccessibleObject(this);

        /// <summary>
        /// Shows the item's own items, unless a BeforeExpand handler cancels.
        /// </summary>
        public void Expand()
        {
            if (IsExpanded)
            {
                return;
            }
            var args = new TreeListViewCancelEventArgs(this);
            TreeListView?.OnBeforeExpand(args);
            if (!args.Cancel)
            {
                IsExpanded = true;
                TreeListView?.ShowRows();
            }
        }

        public void Collapse()
        {
            if (IsExpanded)
            {
                IsExpanded = false;
                TreeListView?.ShowRows();
            }
        }

        internal void Attach(TreeListViewItem parent, TreeListView list)
        {
            Parent = parent;
            TreeListView = list;
            foreach (TreeListViewItem item in Items)
            {
                item.Attach(this, list);
            }
        }

        private class ItemAccessibleObject : AccessibleObject
        {
            private readonly TreeListViewItem _item;

            public ItemAccessibleObject(TreeListViewItem item)
            {
                _item = item;
            }

            public override string Name { get => _item.Text; set { } }

            public override AccessibleRole Role => AccessibleRole.OutlineItem;
        }
    }

    /// <summary>
    /// A details ListView that shows a tree: the top-level items, and below each expanded item its
    /// own items, indented by level. Double-clicking an item or pressing Right expands it, Left
    /// collapses it.
    /// </summary>
    public class TreeListView : ListView
    {
        public TreeListView()
        {
            View = View.Details;
            FullRowSelect = true;
            Items = new TreeListViewItemCollection(this, null);
        }

        /// <summary>
        /// The top-level items.
        /// </summary>
        public new TreeListViewItemCollection Items { get; }

        /// <summary>
        /// The comparer that orders the items of a level.
        /// </summary>
        public ITreeListViewItemComparer Comparer { get; set; }

        /// <summary>
        /// The same comparer: the tree orders its levels itself, so the base list never sorts its
        /// rows; setting null leaves the list unsorted.
        /// </summary>
        public new IComparer ListViewItemSorter
        {
            get => Comparer;
            set => Comparer = value as ITreeListViewItemComparer;
        }

        public bool ShowPlusMinusLines { get; set; }

        /// <summary>
        /// The number of rows shown (the items of expanded levels).
        /// </summary>
        public int ItemsCount => base.Items.Count;

        public event TreeListViewCancelEventHandler BeforeExpand;

        protected internal virtual void OnBeforeExpand(TreeListViewCancelEventArgs e)
        {
            BeforeExpand?.Invoke(this, e);
        }

        /// <summary>
        /// Puts the rows of the items shown in the base list.
        /// </summary>
        internal void ShowRows()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(ShowRows));
                return;
            }
            base.BeginUpdate();
            base.Items.Clear();
            foreach (TreeListViewItem item in Items)
            {
                AddRow(item);
            }
            base.EndUpdate();
        }

        private void AddRow(TreeListViewItem item)
        {
            item.IndentCount = item.Level;
            base.Items.Add(item);
            if (item.IsExpanded)
            {
                foreach (TreeListViewItem child in item.Items)
                {
                    AddRow(child);
                }
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            (SelectedItems.Count > 0 ? SelectedItems[0] as TreeListViewItem : null)?.Expand();
            base.OnDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var item = SelectedItems.Count > 0 ? SelectedItems[0] as TreeListViewItem : null;
            if (item != null && e.KeyCode == Keys.Right)
            {
                item.Expand();
            }
            else if (item != null && e.KeyCode == Keys.Left)
            {
                item.Collapse();
            }
            base.OnKeyDown(e);
        }
    }
}
