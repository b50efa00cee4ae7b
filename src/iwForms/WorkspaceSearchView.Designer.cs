namespace iwForms
{
	partial class WorkspaceSearchView
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ImageList imageList1;
		internal TreeListViewEx treeListView1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem dummy;
		private System.Windows.Forms.Label labelSearchInfo;
		private System.Windows.Forms.ListView listViewGear;
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ListViewItemComparer listViewItemComparer1 = new ListViewItemComparer();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkspaceSearchView));
			this.treeListView1 = new TreeListViewEx();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.labelSearchInfo = new System.Windows.Forms.Label();
			this.listViewGear = new System.Windows.Forms.ListView();
			this.dummy = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// treeListView1
			// 
			this.treeListView1.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.treeListView1.AllowColumnReorder = true;
			this.treeListView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			listViewItemComparer1.Column = 0;
			listViewItemComparer1.Comparer = null;
			listViewItemComparer1.SortOrder = System.Windows.Forms.SortOrder.None;
			this.treeListView1.Comparer = listViewItemComparer1;
			this.treeListView1.ContextMenuStrip = this.contextMenuStrip1;
			this.treeListView1.HideSelection = false;
			this.treeListView1.HScrollable = true;
			this.treeListView1.Location = new System.Drawing.Point(0, 0);
			this.treeListView1.MultiSelect = false;
			this.treeListView1.Name = "treeListView1";
			this.treeListView1.ShowItemToolTips = true;
			this.treeListView1.ShowPlusMinusLines = false;
			this.treeListView1.Size = new System.Drawing.Size(444, 341);
			this.treeListView1.SmallImageList = this.imageList1;
			this.treeListView1.Sorting = System.Windows.Forms.SortOrder.None;
			this.treeListView1.TabIndex = 0;
			this.treeListView1.UseCompatibleStateImageBehavior = false;
			this.treeListView1.ColumnHeaderRightClick += new System.Windows.Forms.MouseEventHandler(this.treeListView1_ColumnHeaderRightClick);
			this.treeListView1.BeforeExpand += new System.Windows.Forms.TreeListViewCancelEventHandler(this.treeListView1_BeforeExpand);
			this.treeListView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			this.treeListView1.ColumnReordered += new System.Windows.Forms.ColumnReorderedEventHandler(this.OnColumnReordered);
			this.treeListView1.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.OnColumnWidthChanged);
			this.treeListView1.DoubleClick += new System.EventHandler(this.treeListView1_DoubleClick);
			this.treeListView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeListView1_KeyUp);
			this.treeListView1.Resize += new System.EventHandler(this.treeListView1_Resize);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.ImageList = this.treeListView1.SmallImageList;
			this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(16, 16);
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.dummy});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuStripOpening);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(210, 146);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(60, 60);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Visible = false;
			// 
			// labelSearchInfo
			// 
			this.labelSearchInfo.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSearchInfo.AutoSize = true;
			this.labelSearchInfo.Location = new System.Drawing.Point(152, 58);
			this.labelSearchInfo.Name = "labelSearchInfo";
			this.labelSearchInfo.Size = new System.Drawing.Size(177, 13);
			this.labelSearchInfo.TabIndex = 2;
			this.labelSearchInfo.Text = "No Workspaces match your search.";
			this.labelSearchInfo.Visible = false;
			// 
			// listViewGear
			// 
			this.listViewGear.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.listViewGear.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewGear.HideSelection = false;
			this.listViewGear.Location = new System.Drawing.Point(446, 1);
			this.listViewGear.MultiSelect = false;
			this.listViewGear.Name = "listViewGear";
			this.listViewGear.Scrollable = false;
			this.listViewGear.Size = new System.Drawing.Size(31, 22);
			this.listViewGear.TabIndex = 3;
			this.listViewGear.UseCompatibleStateImageBehavior = false;
			this.listViewGear.View = System.Windows.Forms.View.Details;
			this.listViewGear.Visible = false;
			this.listViewGear.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewGear_ColumnClick);
			// 
			// dummy
			// 
			this.dummy.Name = "dummy";
			this.dummy.Size = new System.Drawing.Size(180, 22);
			this.dummy.Text = "dummy";
			// 
			// WorkspaceSearchView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(480, 353);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.listViewGear);
			this.Controls.Add(this.labelSearchInfo);
			this.Controls.Add(this.treeListView1);
			this.Margin = new System.Windows.Forms.Padding(6);
			this.Name = "WorkspaceSearchView";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.contextMenuStrip1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
