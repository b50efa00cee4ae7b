/*
 * Shows workspace search results in a borderless, resizable popup built around a tree list, and
 * passes user actions on as events to the code that runs the search. A caller sets SearchText,
 * which shows the progress picture and raises SearchTextChanged. Results then arrive through
 * AddItem, and ShowProgress(false, message) shows that message when nothing was found. Calls may
 * come from worker threads; they are marshalled to the UI thread with Invoke. The last window size
 * is kept in a static shared by every instance and reapplied by ShowForm. Column clicks toggle a
 * ListViewItemComparer, and a small gear list view is kept beside the column headers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System.Collections.Generic;
using System.Collections;

namespace iwForms
{
	[ExcludeFromCodeCoverage]
	public partial class WorkspaceSearchView : WResizableNoBorderForm, IfiwWorkspaceSearchForm
	{
		/// <summary>
		/// WM_HSCROLL with SB_LEFT is sent in OnVisibleChanged to scroll the list back to its left
		/// edge each time the form is shown.
		/// </summary>
		private const uint WM_HSCROLL = 0x0114;
		private const int SB_LEFT = 6;
		/// <summary>
		/// Header image indexes into the tree's small image list; the gear header uses index 0 of
		/// the same list.
		/// </summary>
		private const int DescendingImageIndex = 1;
		private const int AscendingImageIndex = 2;

		/// <summary>
		/// Raised by RemoveSortingIndicator while it edits headers, so any ColumnWidthChanged fired
		/// during that loop is not forwarded, though the gear is still repositioned.
		/// </summary>
		private bool SuppressOnWidthChangeEvent { get; set; }
        /// <summary>
        /// Static, so a size recorded by one instance carries over to later ShowForm calls on any
        /// instance; (0,0) means no size recorded yet.
        /// </summary>
        private static Size CurrentSize { get; set; } = new Size(0, 0);
		private string searchtext = string.Empty;
		public event EventHandler SearchTextChanged;
		public event EventHandler ItemSelected;
		public event EventHandler Expand;
		public event EventHandler HideRequest;
		public event System.ComponentModel.CancelEventHandler ContextMenuOpening;
		public event MouseEventHandler ColumnHeaderRightClick;
		public event ColumnWidthChangedEventHandler ColumnWidthChanged;
		public event ColumnReorderedEventHandler ColumnReordered;
		public event ColumnClickEventHandler ColumnClick;
        public event EventHandler GearClick;


        /// <summary>
        /// Protected, so other code gets instances through the static CreateInstance factory or a
        /// subclass.
        /// </summary>
        protected WorkspaceSearchView()
		{
			InitializeComponent();
		}

		public ListView.ColumnHeaderCollection Columns
		{
			get { return this.treeListView1.Columns; }
		}

		public string SearchText
		{
			get { return this.searchtext; }
			// No check against the old value: setting the same text again still shows progress and
			// raises SearchTextChanged. ShowProgress(true) also hides the info label.
			set
			{
				this.searchtext = value;
				this.ShowProgress(true);
				SearchTextChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public ITreeListViewItem SelectedItem
		{
			get
			{
				// MultiSelect is false, so only the first selected item matters; null when nothing
				// is selected or the item is not an ITreeListViewItem.
				if (this.treeListView1.SelectedItems.Count > 0)
				{
					return this.treeListView1.SelectedItems[0] as ITreeListViewItem;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The getter returns the ListViewItemComparer wrapper, but the setter replaces only its
		/// inner comparer, so reading after writing gives a different object. If the view's
		/// comparer is not a ListViewItemComparer, setting does nothing.
		/// </summary>
		public IComparer Comparer
		{
			get
			{
				return this.treeListView1.Comparer;
			}
			set
			{
				var comparer = this.treeListView1.Comparer as ListViewItemComparer;
                if(comparer != null)
				    comparer.Comparer = value;
            }
		}

		protected override void OnLoad(EventArgs e)
		{
			// Runs first because it may shrink base.Size, and the tree size below is computed from
			// it.
			EnsureShowInWorkingArea();
			// Anchored here, after the designer layout, so the tree follows every later resize of
			// the form.
			this.treeListView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// Does not respect the border style, we have set it to single
			this.treeListView1.Size = new Size(this.Size.Width - this.BorderWidth, this.Height - this.BorderWidth);

			this.labelSearchInfo.Font = this.treeListView1.Font;
			this.labelSearchInfo.BackColor = this.treeListView1.BackColor;

			//disable sorting support in the treelistview control
			this.treeListView1.Items.SortOrderRecursively = SortOrder.None;

			//attach image list to context menu strip
			this.contextMenuStrip1.ImageList = this.treeListView1.SmallImageList;
			// Reads the image size from SmallImageList, so that list must be set before Load; the
			// designer sets it to imageList1.
			this.contextMenuStrip1.ImageScalingSize = this.treeListView1.SmallImageList.ImageSize;

            this.InitializeGearListView(this.listViewGear);
            // Base Load runs last so Load subscribers see the fully configured form.
            base.OnLoad(e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// On each show, sorting is reset and header arrows are cleared, so new results appear
			// in the order added until a column is clicked. The comparer's own SortOrder is not
			// reset, so the next click toggles from whatever the last click left.
			if (this.Visible == true)
			{
				this.treeListView1.Items.Sortable = false; //We wish to remove these to a sorter object, but its not worth the effort
				this.treeListView1.Items.SortOrder = SortOrder.None;
				this.treeListView1.Sorting = SortOrder.None;
				RemoveSortingIndicator();
				//Scroll the list back to its left edge.
				NativeMethods.SendMessage(treeListView1.Handle, WM_HSCROLL, (IntPtr)SB_LEFT, IntPtr.Zero);
			}
		}

		public new Font Font
		{
			get { return this.treeListView1.Font; }
			set { this.treeListView1.Font = value; }
		}

		/// <summary>
		/// Hides Form.Size: the setter only records CurrentSize and does not resize the window;
		/// ShowForm applies it. The getter returns the recorded size, or the live size when none is
		/// recorded.
		/// </summary>
		public new Size Size
		{
			get
			{
				if (CurrentSize == new Size(0, 0))
					return base.Size;
				else
					return CurrentSize;
			}
			set { CurrentSize = value; }
		}

		public ImageList ImageList
		{
			get { return this.imageList1; }
		}

		#region Interface Methods

		/// <summary>
		/// Non-modal show; the result is OK whatever happens.
		/// </summary>
		public DialogResult ShowForm()
		{
			if (CurrentSize != new Size(0, 0))
				base.Size = CurrentSize;

			Show();

			return DialogResult.OK;
		}

		public new bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// Only the setter is marshalled to the UI thread; the getter reads base.Visible on
				// the calling thread.
				if (InvokeRequired)
					Invoke(new Action(() => base.Visible = value));
				else
					base.Visible = value;
			}
		}

		public DialogResult ShowForm(IWin32Window owner)
		{
			if (CurrentSize != new Size(0, 0))
				base.Size = CurrentSize;

			Show(owner);

			return DialogResult.OK;
		}

		public void CloseForm()
		{
			Close();
		}

		public void DisposeForm()
		{
			Dispose();
		}

		public ITreeListViewItem AddItem(string text, Int32 imageindex, object context)
		{
			//Clicking on close button while searching throws exception. VSTS:1055044
			if (IsDisposed)
				return null;

			// The item is built on the calling thread, and only the Add is marshalled. After
			// adding, the info label is hidden, since results now exist.
			var item = new WTreeListViewItem(text, context, imageindex);
			if (InvokeRequired)
				Invoke(new Action(() => this.treeListView1.Items.Add(item)));
			else
				this.treeListView1.Items.Add(item);

			this.ShowSearchInfo(false);
			return item;
		}

		public void Clear()
		{
			if (IsDisposed)
				return;

			// ShowProgress(false) would show the empty info label if the list is already empty, so
			// ShowSearchInfo(false) follows to keep it hidden before the items are cleared.
			if (this.InvokeRequired)
				Invoke(new Action(() =>
				{
					ShowProgress(false);
					ShowSearchInfo(false);
					treeListView1.Items.Clear();
				}));
			else
			{
				ShowProgress(false);
				ShowSearchInfo(false);
				treeListView1.Items.Clear();
			}
		}

		Point IfiwWorkspaceSearchForm.Location
		{
			get { return Location; }
			set { Location = value; }
		}

		#endregion Interface Methods

		#region Event Handlers

		private void treeListView1_DoubleClick(object sender, EventArgs e)
		{
			// ItemSelected carries no item; handlers read SelectedItem.
			if (this.treeListView1.SelectedItems.Count > 0)
			{
				ItemSelected?.Invoke(this, EventArgs.Empty);
			}
		}

		private void treeListView1_BeforeExpand(object sender, TreeListViewCancelEventArgs e)
		{
			// The item being expanded is the sender and the original args are passed along, so a
			// handler can act on that item before it opens, for example by filling its children.
			this.Expand?.Invoke(e.Item, e);
		}

		private void treeListView1_ColumnHeaderRightClick(object sender, MouseEventArgs e)
		{
			this.ColumnHeaderRightClick?.Invoke(sender, e);
		}

		private void treeListView1_KeyUp(object sender, KeyEventArgs e)
		{
			// The form does not hide itself: Escape clears progress feedback and asks the owner
			// through HideRequest.
			if (e.KeyCode == Keys.Escape)
			{
				ShowProgress(false);
				ShowSearchInfo(false);
				HideRequest?.Invoke(this, e);
			}
			else if (e.KeyCode == Keys.Return)
			{
				// Return reuses the double-click path, so it raises ItemSelected only when a row
				// is selected.
				treeListView1_DoubleClick(sender, e);
			}
		}

		#endregion Event Handlers

		#region Progress Feedback

		public void ShowProgress(bool show, string message)
		{
			if (this.treeListView1.InvokeRequired == true)
				this.treeListView1.Invoke(new Action(() => this.pictureBox1.Visible = show));
			else
				this.pictureBox1.Visible = show;

			// The label appears only when progress ends with no items. The private overload passes
			// an empty message, so it shows an empty label rather than the designer text.
			if ((!show) && (this.treeListView1.Items.Count == 0))
			{
				this.ShowSearchInfo(true, message);
			}
			else
			{
				this.ShowSearchInfo(false);
			}
		}

		private void ShowProgress(bool show)
		{
			ShowProgress(show, string.Empty);
		}

		private void ShowSearchInfo(bool show, string message)
		{
			// A null message becomes empty text, so the label never holds null.
			if (this.treeListView1.InvokeRequired)
				this.treeListView1.Invoke(new Action(() =>
														{
															labelSearchInfo.Visible = show;
															labelSearchInfo.Text = message ?? string.Empty;
														}));
			else
			{
				labelSearchInfo.Visible = show;
				labelSearchInfo.Text = message ?? string.Empty;
			}
		}

		private void ShowSearchInfo(bool show)
		{
			ShowSearchInfo(show, string.Empty);
		}


        #endregion

        /// <summary>
        /// Set only by activation events; with ShowWithoutActivation true, showing the form leaves
        /// it false until the user activates the window.
        /// </summary>
        public bool Active { get; private set; }

        protected override bool ShowWithoutActivation
        {
            get
            {
                // MSDN docs say this property is ignored for top level windows. 
                // We override it in a case we ever want to set TopLevel = false.
                return true;
            }
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Active = true;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // Losing focus (for example, clicking elsewhere) raises HideRequest; whether the popup
            // actually hides is up to the subscriber.
            Active = false;
            this.HideRequest?.Invoke(this, EventArgs.Empty);
        }

        public ITreeListViewItem[] Items
        {
            get
            {
                // A new snapshot array of top-level items only; children are reached through each
                // item's Items.
                List<ITreeListViewItem> items = new List<ITreeListViewItem>();
                foreach (ITreeListViewItem item in this.treeListView1.Items)
                {
                    items.Add(item);
                }

                return items.ToArray();
            }
        }

        /// <summary>
        /// This create delegate is used by talk team to create the object.
        /// </summary>
        public static Func<IWWorkspaceSearchView> CreateInstance { get; set; } = () => WUIPluginLoader.Load<IfiwWorkspaceSearchForm>() ?? new WorkspaceSearchView() { TopLevel = true };

        private void treeListView1_Resize(object sender, EventArgs e)
        {
            // Skipped until the handle exists, so sizes set during InitializeComponent do not
            // overwrite the shared CurrentSize. The tree is anchored to the form, so its resize
            // tracks the form size.
            if (this.IsHandleCreated)
            {
                WorkspaceSearchView.CurrentSize = base.Size;
            }

            this.UpdateGearLocation();
        }

        /// <summary>
        ///  This will remove deleted item, it is used by clm team
        /// </summary>
        /// <param name="item"> Removed item </param>
        public void Remove(ITreeListViewItem item)
        {
            // Unlike AddItem, this is not marshalled, so it must be called on the UI thread.
            treeListView1.Items.Remove(item as TreeListViewItem);
        }

        /// <summary>
        /// Column width change
        /// </summary>
        /// <param name="sender"> Parent </param>
        /// <param name="e"> Args </param>
        private void OnColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (!this.SuppressOnWidthChangeEvent)
            {
                this.ColumnWidthChanged?.Invoke(sender, e);
            }

            this.UpdateGearLocation();
        }

        private void OnContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu opens only for a selected row whose Context is non-null; otherwise opening
            // is cancelled and no menu appears.
            if (this.SelectedItem?.Context != null)
            {
                this.ContextMenuOpening?.Invoke(sender, e);
            }
            else
            {
                e.Cancel = true;
            }
        }
        #region Column Sorting

        private void OnColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            this.ColumnReordered?.Invoke(sender, e);
        }

        /// <summary>
        /// this function will be raised whenever column value changes
        /// </summary>
        /// <param name="sender"> Parent object </param>
        /// <param name="e"> Arguments </param>
        protected virtual void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Subscribers decide through args.Sortable, and only columns with a non-null Tag sort.
            // The toggle turns Ascending into Descending and anything else into Ascending. The
            // comparer's order is shared across columns: after column 2 is left Descending,
            // clicking column 3 gives Ascending.
            var args = new WSColumnClickEventArgs(e.Column);
            this.ColumnClick?.Invoke(sender, args);
            var column = this.treeListView1.Columns[e.Column];
            if (args.Sortable && (column.Tag != null))
            {
                var comparer = this.treeListView1.Comparer as ListViewItemComparer;
                if (comparer != null)
                {
                    comparer.Column = e.Column;
                    if (comparer.SortOrder == SortOrder.Ascending)
                    {
                        comparer.SortOrder = SortOrder.Descending;
                    }
                    else
                    {
                        comparer.SortOrder = SortOrder.Ascending;
                    }

                    this.SetSortingIndicator(column, comparer.SortOrder);
                    // Sortable is turned on only here; non-sortable clicks and each show turn it
                    // off again.
                    this.treeListView1.Items.Sortable = true;
                }
            }
            else
            {
                this.treeListView1.Items.Sortable = false;
            }
        }

        /// <summary>
        /// This function will display arrow indicator in Column
        /// </summary>
        /// <param name="column"> Column </param>
        /// <param name="order"> Sorting order </param>
        private void SetSortingIndicator(ColumnHeader column, SortOrder order)
        {
            // Clears every tagged header first, so at most one header shows an arrow.
            this.RemoveSortingIndicator();
            if (column != null)
            {
                switch (order)
                {
                    case SortOrder.None:
                        column.ImageIndex = -1;
                        break;
                    case SortOrder.Descending:
                        column.ImageIndex = DescendingImageIndex;
                        break;
                    case SortOrder.Ascending:
                        column.ImageIndex = AscendingImageIndex;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// This will remove Arrow indicator
        /// </summary>
        private void RemoveSortingIndicator()
        {
            // Only tagged (sortable) headers are touched; each loses its image and returns to left
            // alignment.
            this.SuppressOnWidthChangeEvent = true;
            foreach (ColumnHeader column in this.treeListView1.Columns)
            {
                if (column.Tag != null)
                {
                    column.ImageIndex = -1;
                    column.TextAlign = HorizontalAlignment.Left;
                }
            }

            this.SuppressOnWidthChangeEvent = false;
        }

        #endregion

        /*
		 * Ensures that the search view appears within the visible signifier of the user's screen. The method
		 * checks out the possibly cross-cutting areas of the WSF with the working area of the screen, the size
		 * thereof, and resets the current size and the size of the WSF.
		 */

        private void EnsureShowInWorkingArea()
        {
            /* 
             * Observation: The width and height of the search view includes the space for borders (since this in a non-resizable border
             * form, this is possibly a constant of say three pixels). When the PointToScreen method is called for the control, it returns
             * the point in (x, y) axes at the top left corner of the client area (the drawing area within the window), and not the starting 
             * edge and point of the window itself. Hence, this brings the idea that when the point obtained from this function is added to
             * the Size of the control, it exceeds the bounds of the WSF but lies within the working area by the size of the border. 
            */
            var origin = this.PointToScreen(new Point(0, 0));
            // PointToScreen maps client coordinates, so this is the client origin plus the whole
            // window size, which overshoots the window by the border.
            var bottomRight = this.PointToScreen(new Point(base.Size.Width, base.Size.Height));
            var rect = new Rectangle(origin, base.Size);
            var workingArea = Screen.FromControl(this).WorkingArea;

            // Example: working area 1920x1040, origin (1700,800), size 480x353. The bottom-right
            // (2180,1153) falls outside, the overlap is 220x240, and minus 3 gives 217x237, which
            // is stored and applied. When the origin is outside, the size is kept but still
            // reduced by 3.
            if (!workingArea.Contains(bottomRight)) //try to fit at least part of form
            {
                Size newBounds = base.Size;
                if (workingArea.Contains(origin))
                {
                    newBounds = Rectangle.Intersect(workingArea, rect).Size;
                }

                newBounds -= new Size(3, 3); //to show the non-resizable border
                WorkspaceSearchView.CurrentSize = newBounds;
                base.Size = newBounds;
            }
        }

        #region Update and EndUpdate

        /// <summary>
        /// Pair with EndUpdate; both are marshalled to the tree's thread.
        /// </summary>
        public void BeginUpdate()
        {
            if (this.treeListView1.InvokeRequired)
            {
                this.treeListView1.Invoke(new Action(() => { this.treeListView1.BeginUpdate(); }));
            }
            else
            {
                this.treeListView1.BeginUpdate();
            }
        }

        public void EndUpdate()
        {
            if (this.treeListView1.InvokeRequired)
            {
                this.treeListView1.Invoke(new Action(() => { this.treeListView1.EndUpdate(); }));
            }
            else
            {
                this.treeListView1.EndUpdate();
            }
        }

        #endregion

        #region Gear Control

        /// <summary>
        /// The one header, with image 0 and empty text, turns the gear into a clickable icon whose
        /// clicks become GearClick.
        /// </summary>
        private void InitializeGearListView(ListView control)
        {
            this.listViewGear.SmallImageList = this.treeListView1.SmallImageList;
            control.Visible = true;
            control.Columns.Add(new ColumnHeader() { ImageIndex = 0, Text = string.Empty });
        }

        /// <summary>
        /// Places the gear at the end of the column headers, or pins it to the right edge when the
        /// columns overflow. With a horizontal scrollbar, it sits inside the right border, left of
        /// any vertical bar, and is anchored right. Otherwise it goes at the total column width,
        /// pulled in if it would overlap the vertical bar. Example: width 444, gear 31, columns 300
        /// and no bars gives x=300. With columns 430, 461 is more than 444, so x = 430 -
        /// BorderWidth - 31.
        /// </summary>
        private void UpdateGearLocation()
        {
            int totalWidth = 0;
            foreach (ColumnHeader header in this.treeListView1.Columns)
            {
                totalWidth += header.Width;
            }

            bool vsScrool = false;
            bool hisScrool = false;
            // Scrollbar presence is read from the tree window's live style bits, not from the
            // control's properties.
            int style = NativeMethods.GetWindowLong(this.treeListView1.Handle, NativeMethods.GWL_STYLE);
            vsScrool = (((style & NativeMethods.WS_VSCROLL) == NativeMethods.WS_VSCROLL) || ((style & NativeMethods.WS_VSCROLL) == NativeMethods.WS_VSCROLL));
            hisScrool = (((style & NativeMethods.WS_HSCROLL) == NativeMethods.WS_HSCROLL) || ((style & NativeMethods.WS_HSCROLL) == NativeMethods.WS_HSCROLL));
            int x = this.treeListView1.Width - this.listViewGear.Width - SystemInformation.BorderSize.Width;
            if (hisScrool)
            {
                if (vsScrool)
                {
                    x = x - SystemInformation.VerticalScrollBarWidth;
                }

                this.listViewGear.Location = new Point(x, this.listViewGear.Location.Y);
                this.listViewGear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            }
            else
            {
                x = totalWidth;
                if (vsScrool)
                {
                    if ((this.treeListView1.Width - SystemInformation.VerticalScrollBarWidth) < ((totalWidth + this.listViewGear.Width)))
                    {
                        x = this.treeListView1.Width - SystemInformation.VerticalScrollBarWidth - this.listViewGear.Width;
                        this.listViewGear.Location = new Point(x, this.listViewGear.Location.Y);
                        this.listViewGear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                    }
                    else
                    {
                        this.listViewGear.Location = new Point(x, this.listViewGear.Location.Y);
                        this.listViewGear.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    }
                }
                else
                {
                    if (this.treeListView1.Width < ((totalWidth + this.listViewGear.Width)))
                    {
                        x = (totalWidth - this.BorderWidth) - this.listViewGear.Width;
                    }

                    this.listViewGear.Location = new Point(x, this.listViewGear.Location.Y);
                    this.listViewGear.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }
            }
        }

        /// <summary>
        /// The sender is the gear list view.
        /// </summary>
        private void listViewGear_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            this.GearClick?.Invoke(sender, e);
        }
        #endregion
    }

    /// <summary>
    /// A tree node whose Tag holds the caller's context object; its child collection has sorting
    /// turned off when it is built.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class WTreeListViewItem : TreeListViewItem, ITreeListViewItem
	{
		internal WTreeListViewItem(string value, object context, Int32 imageindex) : base(value, imageindex)
		{
			this.Tag = context;
			//Disable sorting
			this.Items.Sortable = false;
			this.Items.SortOrder = SortOrder.None;
			this.Items.SortOrderRecursively = SortOrder.None;
		}

		public object Context { get { return this.Tag; } }

		public string Value { get { return this.Text; } }

		#region ITreeListViewItem Members

		/// <summary>
		/// A snapshot of direct children only, as a new array on each read.
		/// </summary>
		ITreeListViewItem[] ITreeListViewItem.Items
		{
			get 
			{
				List<ITreeListViewItem> items = new List<ITreeListViewItem>();
				foreach (ITreeListViewItem item in this.Items)
				{
					items.Add(item);
				}

				return items.ToArray();
			}
		}

		ITreeListViewItem ITreeListViewItem.Parent
		{
			get { return this.Parent as ITreeListViewItem; }
		}

		public ITreeListViewItem AddItem(string value, int imageindex, object context)
		{
			var item = new WTreeListViewItem(value, context, imageindex);
			// When the node is not yet in a tree, TreeListView is null and the child is added
			// directly on the calling thread.
			if (this.TreeListView?.InvokeRequired ?? false)
				this.TreeListView?.Invoke(new Action(() => this.Items.Add(item)));
			else
				this.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Subitems fill the columns after the first, in the order added.
		/// </summary>
		public void AddSubItem(string value)
		{
			if (this.TreeListView?.InvokeRequired ?? false)
				this.TreeListView.Invoke(new Action(() => this.SubItems.Add(value)));
			else
				this.SubItems.Add(value);	
		}

		public void Clear()
		{
			if (this.TreeListView?.InvokeRequired ?? false)
				this.TreeListView.Invoke(new Action(() => this.Items.Clear()));
			else
				this.Items.Clear();
		}

		public void Remove(ITreeListViewItem item)
		{
			// Not marshalled, unlike AddItem and Clear.
			this.Items.Remove(item as TreeListViewItem);
		}

		public void RemoveSubItem(int index)
		{
			// Indexes at or beyond Count are ignored; a negative index is passed straight to
			// RemoveAt.
			if (index < this.SubItems.Count)
				this.SubItems.RemoveAt(index);
		}

        #endregion

        #region ITreeListViewItem

        string ITreeListViewItem.FullPath
        {
            get
            {
                return this.FullPath;
            }
        }

        void ITreeListViewItem.Expand()
        {
            this.Expand();
        }

        Font ITreeListViewItem.Font
        {
            get
            {
                return this.Font;
            }
            set
            {
                this.Font = value;
            }
        }

        #endregion
    }

	/// <summary>
	/// A tree list view that reports right-clicks on the column header as an event and can keep its
	/// horizontal scrollbar from appearing.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class TreeListViewEx : TreeListView
	{
		private const int WM_NCCALCSIZE = 0x0083;

		public event MouseEventHandler ColumnHeaderRightClick;
		public bool HScrollable { get; set; }

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_CONTEXTMENU:
					// WM_CONTEXTMENU's wParam is the window that was right-clicked; any window
					// other than the list itself, such as its header, raises
					// ColumnHeaderRightClick instead of the default menu. The point is in screen
					// coordinates.
					if (this.Handle != m.WParam)
					{
						var pt = GetPoint(m.LParam);
						ColumnHeaderRightClick?.Invoke(this, new MouseEventArgs(MouseButtons.Right, 1, pt.X, pt.Y, 0));
					}
					else
						base.WndProc(ref m);
					break;
				case WM_NCCALCSIZE:
					// Before the non-client area is calculated, WS_HSCROLL is cleared when
					// HScrollable is false, so no room is reserved for that bar; the designer sets
					// HScrollable true here.
					int style = NativeMethods.GetWindowLong(this.Handle, NativeMethods.GWL_STYLE);
					bool hsrlBarExists = (((style & NativeMethods.WS_HSCROLL) == NativeMethods.WS_HSCROLL) || ((style & NativeMethods.WS_HSCROLL) == NativeMethods.WS_HSCROLL));
					if (hsrlBarExists && (!this.HScrollable))
						NativeMethods.SetWindowLong(this.Handle, NativeMethods.GWL_STYLE, style & ~NativeMethods.WS_HSCROLL);
					base.WndProc(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private static Point GetPoint(IntPtr _xy)
		{
			// The low 16 bits hold x and the high 16 bits hold y, each read as signed so negative
			// monitor coordinates survive. For example, 0xFFF60064 gives (100, -10). On 64-bit,
			// only the low 32 bits are used.
			int value32 = IntPtr.Size == 8 ? (int)(uint)_xy.ToInt64() : _xy.ToInt32();
			short x = (short)value32;
			short y = (short)((uint)value32 >> 16);
			return new Point(x, y);
		}
	}

    /// <summary>
    /// Sort comparer used by the view: it returns 0 (no reordering) unless an inner comparer is set
    /// and SortOrder is not None.
    /// </summary>
    class ListViewItemComparer : ITreeListViewItemComparer
    {
        public System.Collections.IComparer Comparer { get; set; } = null;
        public int Column { get; set; }

        public int Compare(object x, object y)
        {
            int compareResult = 0;
            if (this.Comparer != null)
            {
                if (this.SortOrder != SortOrder.None)
                {
                    compareResult = this.Comparer.Compare(x, y);
                }

                if (this.SortOrder == SortOrder.Descending && compareResult != 0)
                {
                    // Descending flips the sign to a unit value: an inner result of -5 becomes 1,
                    // and 7 becomes -1; Ascending passes -5 through unchanged.
                    compareResult = (compareResult < 0) ? 1 : -1;
                }
            }

            return compareResult;
        }

        #region IListViewItemComparer Members

        /// <summary>
        /// Defaults to Ascending, though the designer sets the view's instance to None.
        /// </summary>
        public SortOrder SortOrder { get; set; } = SortOrder.Ascending;
        #endregion
    }
}
