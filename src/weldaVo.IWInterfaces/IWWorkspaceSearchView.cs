using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// An entry of the workspace search list; entries may hold entries of their own.
    /// </summary>
    public interface ITreeListViewItem
    {
        /// <summary>
        /// The object the entry stands for.
        /// </summary>
        object Context { get; }

        string Value { get; }

        ITreeListViewItem[] Items { get; }

        ITreeListViewItem Parent { get; }

        string FullPath { get; }

        Font Font { get; set; }

        ITreeListViewItem AddItem(string value, int imageindex, object context);

        void AddSubItem(string value);

        void Clear();

        void Remove(ITreeListViewItem item);

        void RemoveSubItem(int index);

        void Expand();
    }

    /// <summary>
    /// The popup that lists the workspaces matching what the user types, with columns the user
    /// can sort, resize and reorder.
    /// </summary>
    public interface IWWorkspaceSearchView : IfiwForm
    {
        event EventHandler SearchTextChanged;
        event EventHandler ItemSelected;
        event EventHandler Expand;
        event EventHandler HideRequest;
        event CancelEventHandler ContextMenuOpening;
        event MouseEventHandler ColumnHeaderRightClick;
        event ColumnWidthChangedEventHandler ColumnWidthChanged;
        event ColumnReorderedEventHandler ColumnReordered;
        event ColumnClickEventHandler ColumnClick;
        event EventHandler GearClick;

        ListView.ColumnHeaderCollection Columns { get; }

        /// <summary>
        /// Setting it shows the progress picture and raises SearchTextChanged.
        /// </summary>
        string SearchText { get; set; }

        ITreeListViewItem SelectedItem { get; }

        ITreeListViewItem[] Items { get; }

        IComparer Comparer { get; set; }

        Font Font { get; set; }

        Size Size { get; set; }

        ImageList ImageList { get; }

        bool Visible { get; set; }

        bool Active { get; }

        ITreeListViewItem AddItem(string text, int imageindex, object context);

        void Remove(ITreeListViewItem item);

        void Clear();

        /// <summary>
        /// Shows or hides the progress picture; message is shown when the list stays empty.
        /// </summary>
        void ShowProgress(bool show, string message);

        void BeginUpdate();

        void EndUpdate();
    }

    /// <summary>
    /// The workspace search popup, placed by its owner.
    /// </summary>
    public interface IfiwWorkspaceSearchForm : IWWorkspaceSearchView
    {
        Point Location { get; set; }
    }

    /// <summary>
    /// The popup that lists the filing suggestions; a plug-in may supply its own.
    /// </summary>
    public interface IfiwFilingSuggestionForm : IfiwWorkspaceSearchForm
    {
    }
}
