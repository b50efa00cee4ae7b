/*
 * Shows a modal dialog that lets the user edit the names of one or more email items. The items
 * come from DataSource as an IWEmailRenameDataSource, and one WEmailRenameControl row is built per
 * item, up to MaxCount. When the form loads, it picks one of three layouts by item count: single
 * item, many items, or many items with an over-limit warning. The radio buttons then switch
 * between editing each row and one shared group field bound to _groupEmailRenameData. The OK
 * button is re-validated on every text change. DataSource and MaxCount are read during Load, so
 * they must be set before the dialog is shown.
 */
using System;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Common.Properties;
using System.Collections.Generic;
using System.Drawing;
using iwForms.Properties;
using System.Diagnostics.CodeAnalysis;

namespace iwForms
{
	[ExcludeFromCodeCoverage]
	public class WEmailRenameForm : Form, IfiwEmailRenameForm
	{
		private System.ComponentModel.IContainer components;
		private Panel headerPanel;
		private Panel footerPanel;
		private Panel middlePanel;
		private Panel radioPanel;
		private Panel warningParentPanel;
		private Panel warningPanel;
		private Button warningXbutton;
		private Label warningLabel;
		private PictureBox warningPictureBox;
		private Button cancelButton;
		private Button okButton;
		private RadioButton groupRadioButton;
		private RadioButton singleRadioButton;
		private Label renameLabel;
		private Panel linePanel;
		/// <summary>
		/// One shared row, shown only in Group mode; it is validated on its own, apart from the
		/// item rows.
		/// </summary>
		private WEmailRenameControl groupEmailRenameControl;
		/// <summary>
		/// Holds the per-item rows, and its Controls collection is what ValidateSubjects scans in
		/// Individual mode.
		/// </summary>
		private Panel itemsContainerPanel;
		private Panel linePanel1;
		private Label emailCountLabel;
		private ToolTip toolTip;

		/// <summary>
		/// Starts with empty strings; the constructor binds the group row to it, and OnClosed
		/// copies its CurrentValue into the items.
		/// </summary>
		private WEmailRenameData _groupEmailRenameData = new WEmailRenameData(string.Empty, string.Empty);

		/// <summary>
		/// Protected, so callers obtain instances through CreateInstance.
		/// </summary>
		protected WEmailRenameForm()
		{
			InitializeComponent();
			this.groupEmailRenameControl.BindingControl(_groupEmailRenameData);
		}

		/// <summary>
		/// Returns the plugin-loaded implementation when the loader finds one, otherwise a new
		/// instance of this form; the property is settable so callers can substitute the factory.
		/// </summary>
		public static Func<IfiwEmailRenameForm> CreateInstance { get; set; } =
									() => { return WUIPluginLoader.Load<IfiwEmailRenameForm>() ?? new WEmailRenameForm(); };

		/// <summary>
		/// Caps how many rows are built and sized, and any data source with more items than this
		/// gets the warning layout.
		/// </summary>
		public int MaxCount { get; set; } = 50;

		public object DataSource { get; set; }

		public bool IsGroupSelected
		{
			get
			{
				return groupRadioButton.Checked;
			}

			set
			{
				groupRadioButton.Checked = value;
			}
		}

		/// <summary>
		/// Rows must exist before ReLayoutForm sizes the form around them. The group row's handler
		/// is attached after setup, and OK starts disabled if any row is blank.
		/// </summary>
		protected void WEmailRenameForm_Load(object sender, EventArgs e)
		{
			SetImages();
			SetLocalizedStrings();
			AddEmailRenameUserControls();
			ReLayoutForm();

			this.groupEmailRenameControl.TextChanged += Control_TextChanged;
			this.okButton.Enabled = ValidateSubjects();
		}

		/// <summary>
		/// Wired only to the Individual button's CheckedChanged, which still fires when Group is
		/// picked because the two buttons share a panel. Without an IWEmailRenameDataSource, it
		/// returns and leaves the layout and OK state unchanged.
		/// </summary>
		protected void OnCheckedChanged(object sender, EventArgs e)
		{
			IWEmailRenameDataSource items = DataSource as IWEmailRenameDataSource;
			if (items == null)
				return;

			int count = items.Count;
			if (IndividualRenameChecked())
			{
				LayoutMutipleItems(count);
			}
			else
			{
				LayoutApplyAll();
			}

			this.okButton.Enabled = ValidateSubjects();
		}

		/// <summary>
		/// In Group mode, the single group value overwrites every item's CurrentValue as the form
		/// closes.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if (this.groupRadioButton.Checked)
			{
				IWEmailRenameDataSource items = DataSource as IWEmailRenameDataSource;
				if (items != null)
				{
					foreach (IWEmailRenameData itemdata in items)
					{
						itemdata.CurrentValue = _groupEmailRenameData.CurrentValue;
					}
				}
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// okButton carries DialogResult.OK, so resetting it to None keeps the modal dialog open
		/// when a name is blank.
		/// </summary>
		private void OkButton_Click(object sender, EventArgs e)
		{
			if (!ValidateSubjects())
			{
				this.DialogResult = DialogResult.None;
				return;
			}
		}

		/// <summary>
		/// Null, empty or single-item sources all count as 1. With MaxCount 50, 30 items gives the
		/// multi-row layout and 80 gives the warning layout, sized for 50 rows.
		/// </summary>
		private void ReLayoutForm()
		{
			int count = 1;
			IWEmailRenameDataSource items = DataSource as IWEmailRenameDataSource;
			if (items != null && items.Count > 1)
			{
				count = items.Count;
			}

			if (count == 1)
			{
				LayoutSingleItem();
			}
			else if (count <= MaxCount)
			{
				LayoutMutipleItems(count);
			}
			else
			{
				LayoutMultipleItemsWithWarning(count);
			}

			SetMinimumSize();
		}

		protected virtual void ShowWarning(bool bShow)
		{
			warningParentPanel.Visible = bShow;
		}

		protected virtual void ShowRadioControls(bool bShow)
		{
			this.radioPanel.Visible = bShow;
		}

		protected virtual void ShowGroupEmailRenameControl(bool bShow)
		{
			this.groupEmailRenameControl.Visible = bShow;
		}

		protected virtual void ShowCount(bool bShow)
		{
			emailCountLabel.Visible = bShow;
		}

		protected virtual void ShowItems(bool bShow)
		{
			itemsContainerPanel.Visible = bShow;
		}

		private void LayoutSingleItem()
		{
			this.SuspendLayout();
			SetSingleViewHeight();
			ShowCount(false);
			ShowWarning(false);
			ShowRadioControls(false);
			ShowGroupEmailRenameControl(false);
			ShowItems(true);
			this.ResumeLayout();
		}

		/// <summary>
		/// Fits the header, the footer, one row and the count label.
		/// </summary>
		private void SetSingleViewHeight()
		{
			this.ClientSize = new Size(this.ClientSize.Width, this.headerPanel.Height +
												this.footerPanel.Height +
												groupEmailRenameControl.Height +
												this.emailCountLabel.Height);
		}

		/// <summary>
		/// The warning reappears here whenever the item count exceeds MaxCount, including on a
		/// switch back from Group mode.
		/// </summary>
		private void LayoutMutipleItems(int count)
		{
			count = count > MaxCount ? MaxCount : count;
			this.itemsContainerPanel.SuspendLayout();
			SetMultipleItemsViewHeight(count);
			ShowCount(false);
			ShowWarning(MaximumExceeded());
			this.ShowRadioControls(true);
			ShowGroupEmailRenameControl(false);
			ShowItems(true);
			this.itemsContainerPanel.ResumeLayout();
		}

        /// <summary>
        /// Keeps the form at least half its current width and tall enough for one row.
        /// </summary>
        private void SetMinimumSize()
        {
			this.MinimumSize = new Size(this.Width/2, this.headerPanel.Height +
												this.footerPanel.Height +
												this.groupEmailRenameControl.Height +
												this.emailCountLabel.Height);

		}

		/// <summary>
		/// For example, a header of 16, a footer of 41, 3 rows of 36, a radio panel of 35 and a
		/// count label of 13 give 213. The result is capped at 70% of the working area, so a
		/// 1000-pixel area caps it at 700. Multiplying before dividing keeps the integer percentage
		/// exact.
		/// </summary>
		private void SetMultipleItemsViewHeight(int count)
		{
			Size addSize = new Size();
			addSize.Width = this.ClientSize.Width;
			addSize.Height = this.headerPanel.Height + this.footerPanel.Height +
					(this.groupEmailRenameControl.Height * count) +
					this.radioPanel.Height +
					this.emailCountLabel.Height;

			if (MaximumExceeded())
			{
				addSize.Height += this.warningParentPanel.Height;
			}

			if (addSize.Height > System.Windows.Forms.Screen.FromControl(this).WorkingArea.Height * 70 / 100)
			{
				addSize.Height = (System.Windows.Forms.Screen.FromControl(this).WorkingArea.Height * 70 / 100);
			}
			this.ClientSize = addSize;
		}

		private void LayoutMultipleItemsWithWarning(int count)
		{
			count = count > MaxCount ? MaxCount : count;
			this.SuspendLayout();
			SetMultipleItemsWithWarningViewHeight(count);
			ShowCount(false);
			ShowWarning(true);
			this.ShowRadioControls(true);
			ShowGroupEmailRenameControl(false);
			ShowItems(true);
			this.ResumeLayout();
			this.AccessibleName = warningLabel.Text;
		}

		/// <summary>
		/// Starts from the current ClientSize to keep its width; unlike the plain multi-row height,
		/// it leaves out the count label.
		/// </summary>
		private void SetMultipleItemsWithWarningViewHeight(int count)
		{
			Size addSize = this.ClientSize;
			addSize.Height = this.headerPanel.Height + this.footerPanel.Height + 
							(this.groupEmailRenameControl.Height * count) + 
							this.radioPanel.Height;
			addSize.Height += this.warningParentPanel.Height;
			if (addSize.Height > System.Windows.Forms.Screen.FromControl(this).WorkingArea.Height * 70 / 100)
			{
				addSize.Height = (System.Windows.Forms.Screen.FromControl(this).WorkingArea.Height * 70 / 100);
			}
			this.ClientSize = addSize;
		}

		/// <summary>
		/// Sizes for a single group row, and leaves the radio panel and count label as they are.
		/// </summary>
		private void LayoutApplyAll()
		{
			this.SuspendLayout();

			Size clientSize = new Size();
			clientSize.Width = this.ClientSize.Width;
			clientSize.Height = this.headerPanel.Height + this.footerPanel.Height + this.groupEmailRenameControl.Height + this.radioPanel.Height + this.emailCountLabel.Height;
			this.ClientSize = clientSize;

			ShowGroupEmailRenameControl(true);
			ShowWarning(false);
			ShowItems(false);

			this.ResumeLayout();
		}

		/// <summary>
		/// Rows are docked Top, and the control added last docks first at the top. Adding them in
		/// reverse push order therefore puts item 1 at the top, matching its TabIndex of 1.
		/// </summary>
		private void AddEmailRenameUserControls()
		{
			if (DataSource == null) return;

			Stack<Control> listOfControls = new Stack<Control>();

			int index = 1;
			WEmailRenameControl firstUserControl = null;
			foreach (IWEmailRenameData data in DataSource as IWEmailRenameDataSource)
			{
				if (index > MaxCount)
					break;
				WEmailRenameControl userControl = new WEmailRenameControl(data) { Dock = DockStyle.Top, TabStop = true, TabIndex = index };
				if (index == 1)
				{
					firstUserControl = userControl;
				}
				listOfControls.Push(userControl);
				index++;
			}

			this.itemsContainerPanel.SuspendLayout();
			foreach (Control c in listOfControls)
			{
				WEmailRenameControl control = c as WEmailRenameControl;

				if (control != null)
				{
					c.TextChanged += Control_TextChanged;
					this.itemsContainerPanel.Controls.Add(control);
				}
			}

			// Focuses the first item's row when the dialog opens.
			this.ActiveControl = firstUserControl;
			this.itemsContainerPanel.ResumeLayout();
		}

		private void Control_TextChanged(object sender, EventArgs e)
		{
			this.okButton.Enabled = ValidateSubjects();
		}

		private bool MaximumExceeded()
		{
			IWEmailRenameDataSource items = DataSource as IWEmailRenameDataSource;
			return (items != null && items.Count > MaxCount);
		}

		/// <summary>
		/// Virtual so derived forms can change which mode counts as Individual.
		/// </summary>
		protected virtual bool IndividualRenameChecked()
		{
			return singleRadioButton.Checked;
		}

		/// <summary>
		/// Converts the icon resources to bitmaps at the system small-icon size.
		/// </summary>
		void SetImages()
		{
			this.warningPictureBox.Image = new Icon(Resources.Warn, SystemInformation.SmallIconSize).ToBitmap();
			this.warningXbutton.Image = new Icon(Resources.Close, SystemInformation.SmallIconSize).ToBitmap();
		}

		/// <summary>
		/// With 3 items, the title becomes RENAME plus " - " and NUM_EMAILS formatted with 3; with
		/// one item, it stays plain RENAME.
		/// </summary>
		private void SetLocalizedStrings()
		{
			int count = 0;
			IWEmailRenameDataSource items = DataSource as IWEmailRenameDataSource;
			if (items != null)
			{
				count = items.Count;
			}

			Text = LocalizableResources.RENAME;
			if (count > 1)
			{
				Text = Text + " - " + string.Format(LocalizableResources.NUM_EMAILS, count);
			}

			emailCountLabel.Text = string.Format(LocalizableResources.NUM_EMAILS, count);

			warningLabel.Text = string.Format(LocalizableResources.EMAIL_RENAMING_WARNING, MaxCount);
			warningLabel.AccessibleName = warningLabel.Text;
			renameLabel.Text = LocalizableResources.RENAME + ":";
			singleRadioButton.Text = LocalizableResources.INDIVIDUAL;
			singleRadioButton.AccessibleName = LocalizableResources.EMAIL_RENAMING_INDIVIDUAL;
			groupRadioButton.Text = LocalizableResources.GROUP;
			groupRadioButton.AccessibleName = LocalizableResources.EMAIL_RENAMING_GROUP;
			this.toolTip.SetToolTip(this.singleRadioButton, LocalizableResources.EMAIL_RENAMING_INDIVIDUAL);
			this.toolTip.SetToolTip(this.groupRadioButton, LocalizableResources.EMAIL_RENAMING_GROUP);
			okButton.Text = LocalizableResources.RENAMEANDFILE;
			cancelButton.Text = LocalizableResources.btnCancel;
		}

		protected bool ValidateSubjects()
		{
			return ValidateSubjects(this.itemsContainerPanel.Controls);
		}

		/// <summary>
		/// Group mode checks only the group row; Individual mode checks every row in the given
		/// collection. It marks each blank or whitespace-only row with SetError(true). For example,
		/// rows "a" and "  " flag the second row and return false.
		/// </summary>
		protected bool ValidateSubjects(Control.ControlCollection controls)
		{
			bool bValid = true;
			if (!IndividualRenameChecked() && string.IsNullOrWhiteSpace(this.groupEmailRenameControl.Text))
			{
				bValid = false;
				this.groupEmailRenameControl.SetError(true);
			}
			else if (IndividualRenameChecked())
			{
				foreach(object c in controls)
				{
					WEmailRenameControl control = c as WEmailRenameControl;
					if (control != null)
					{
						if (string.IsNullOrWhiteSpace(control.Text))
						{
							bValid = false;
							control.SetError(true);
						}
					}
				}
			}

			return bValid;
		}

		/// <summary>
		/// Supplies a custom accessibility object for this form.
		/// </summary>
		protected override AccessibleObject CreateAccessibilityInstance()
		{
			return new EmailRenameFormAccessibilityObject(this);
		}

		public DialogResult ShowForm()
		{
			return ShowDialog();
		}

		public DialogResult ShowForm(IWin32Window owner)
		{
			return ShowDialog(owner);
		}

		public void CloseForm()
		{
			Close();
		}

		/// <summary>
		/// Goes through the public Dispose, which disposes components via the override below.
		/// </summary>
		public void DisposeForm()
		{
			base.Dispose();
		}

		/// <summary>
		/// components owns the tooltip created in InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Controls on the same docked parent are added in reverse visual order, so the last added,
		/// such as headerPanel, docks first at the top.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.headerPanel = new System.Windows.Forms.Panel();
			this.linePanel = new System.Windows.Forms.Panel();
			this.emailCountLabel = new System.Windows.Forms.Label();
			this.footerPanel = new System.Windows.Forms.Panel();
			this.linePanel1 = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.middlePanel = new System.Windows.Forms.Panel();
			this.itemsContainerPanel = new System.Windows.Forms.Panel();
			this.radioPanel = new System.Windows.Forms.Panel();
			this.groupRadioButton = new System.Windows.Forms.RadioButton();
			this.singleRadioButton = new System.Windows.Forms.RadioButton();
			this.renameLabel = new System.Windows.Forms.Label();
			this.warningParentPanel = new System.Windows.Forms.Panel();
			this.warningPanel = new System.Windows.Forms.Panel();
			this.warningXbutton = new System.Windows.Forms.Button();
			this.warningLabel = new System.Windows.Forms.Label();
			this.warningPictureBox = new System.Windows.Forms.PictureBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.groupEmailRenameControl = new WEmailRenameControl();
			this.headerPanel.SuspendLayout();
			this.footerPanel.SuspendLayout();
			this.middlePanel.SuspendLayout();
			this.radioPanel.SuspendLayout();
			this.warningParentPanel.SuspendLayout();
			this.warningPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// headerPanel
			// 
			this.headerPanel.BackColor = System.Drawing.SystemColors.Window;
			this.headerPanel.Controls.Add(this.linePanel);
			this.headerPanel.Controls.Add(this.emailCountLabel);
			this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerPanel.Location = new System.Drawing.Point(0, 0);
			this.headerPanel.Margin = new System.Windows.Forms.Padding(2);
			this.headerPanel.Name = "headerPanel";
			this.headerPanel.Size = new System.Drawing.Size(590, 16);
			this.headerPanel.TabIndex = 0;
			// 
			// linePanel
			// 
			this.linePanel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.linePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.linePanel.Location = new System.Drawing.Point(0, 0);
			this.linePanel.Margin = new System.Windows.Forms.Padding(2);
			this.linePanel.Name = "linePanel";
			this.linePanel.Size = new System.Drawing.Size(590, 1);
			this.linePanel.TabIndex = 3;
			// 
			// emailCountLabel
			// 
			this.emailCountLabel.AutoSize = true;
			this.emailCountLabel.Location = new System.Drawing.Point(6, -1);
			this.emailCountLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.emailCountLabel.Name = "emailCountLabel";
			this.emailCountLabel.Size = new System.Drawing.Size(46, 13);
			this.emailCountLabel.TabIndex = 1;
			this.emailCountLabel.Text = "5 Emails";
			// 
			// footerPanel
			// 
			this.footerPanel.BackColor = System.Drawing.SystemColors.Control;
			this.footerPanel.Controls.Add(this.linePanel1);
			this.footerPanel.Controls.Add(this.cancelButton);
			this.footerPanel.Controls.Add(this.okButton);
			this.footerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.footerPanel.Location = new System.Drawing.Point(0, 243);
			this.footerPanel.Margin = new System.Windows.Forms.Padding(2);
			this.footerPanel.Name = "footerPanel";
			this.footerPanel.Size = new System.Drawing.Size(590, 41);
			this.footerPanel.TabIndex = 2;
			// 
			// linePanel1
			// 
			this.linePanel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.linePanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.linePanel1.Location = new System.Drawing.Point(0, 0);
			this.linePanel1.Name = "linePanel1";
			this.linePanel1.Size = new System.Drawing.Size(590, 1);
			this.linePanel1.TabIndex = 2;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.AutoSize = true;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(513, 10);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(2);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(56, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.AutoSize = true;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(411, 10);
			this.okButton.Margin = new System.Windows.Forms.Padding(2);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(85, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "Rename && File";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// middlePanel
			// 
			this.middlePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.middlePanel.BackColor = System.Drawing.SystemColors.Window;
			this.middlePanel.Controls.Add(this.itemsContainerPanel);
			this.middlePanel.Controls.Add(this.groupEmailRenameControl);
			this.middlePanel.Controls.Add(this.radioPanel);
			this.middlePanel.Controls.Add(this.warningParentPanel);
			this.middlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.middlePanel.Location = new System.Drawing.Point(0, 16);
			this.middlePanel.Margin = new System.Windows.Forms.Padding(2);
			this.middlePanel.Name = "middlePanel";
			this.middlePanel.Size = new System.Drawing.Size(590, 227);
			this.middlePanel.TabIndex = 3;
			// 
			// itemsContainerPanel
			// 
			this.itemsContainerPanel.AutoScroll = true;
			this.itemsContainerPanel.AutoSize = true;
			this.itemsContainerPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.itemsContainerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemsContainerPanel.Location = new System.Drawing.Point(0, 118);
			this.itemsContainerPanel.Margin = new System.Windows.Forms.Padding(2);
			this.itemsContainerPanel.Name = "itemsContainerPanel";
			this.itemsContainerPanel.Size = new System.Drawing.Size(590, 109);
			this.itemsContainerPanel.TabIndex = 3;
			// 
			// radioPanel
			// 
			this.radioPanel.BackColor = System.Drawing.SystemColors.Window;
			this.radioPanel.Controls.Add(this.groupRadioButton);
			this.radioPanel.Controls.Add(this.singleRadioButton);
			this.radioPanel.Controls.Add(this.renameLabel);
			this.radioPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.radioPanel.Location = new System.Drawing.Point(0, 47);
			this.radioPanel.Margin = new System.Windows.Forms.Padding(2);
			this.radioPanel.Name = "radioPanel";
			this.radioPanel.Size = new System.Drawing.Size(590, 35);
			this.radioPanel.TabIndex = 1;
			// 
			// groupRadioButton
			// 
			this.groupRadioButton.AutoSize = true;
			this.groupRadioButton.Location = new System.Drawing.Point(214, 6);
			this.groupRadioButton.Margin = new System.Windows.Forms.Padding(2);
			this.groupRadioButton.Name = "groupRadioButton";
			this.groupRadioButton.Size = new System.Drawing.Size(54, 17);
			this.groupRadioButton.TabIndex = 2;
			this.groupRadioButton.Text = "Group";
			this.groupRadioButton.UseVisualStyleBackColor = true;
			// 
			// singleRadioButton
			// 
			this.singleRadioButton.AutoSize = true;
			this.singleRadioButton.Checked = true;
			this.singleRadioButton.Location = new System.Drawing.Point(106, 6);
			this.singleRadioButton.Margin = new System.Windows.Forms.Padding(2);
			this.singleRadioButton.Name = "singleRadioButton";
			this.singleRadioButton.Size = new System.Drawing.Size(70, 17);
			this.singleRadioButton.TabIndex = 1;
			this.singleRadioButton.TabStop = true;
			this.singleRadioButton.Text = "Individual";
			this.singleRadioButton.UseVisualStyleBackColor = true;
			this.singleRadioButton.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
			// 
			// renameLabel
			// 
			this.renameLabel.AutoSize = true;
			this.renameLabel.Location = new System.Drawing.Point(13, 7);
			this.renameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.renameLabel.Name = "renameLabel";
			this.renameLabel.Size = new System.Drawing.Size(50, 13);
			this.renameLabel.TabIndex = 0;
			this.renameLabel.Text = "Rename:";
			// 
			// warningParentPanel
			// 
			this.warningParentPanel.BackColor = System.Drawing.SystemColors.Window;
			this.warningParentPanel.Controls.Add(this.warningPanel);
			this.warningParentPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.warningParentPanel.Location = new System.Drawing.Point(0, 0);
			this.warningParentPanel.Margin = new System.Windows.Forms.Padding(2);
			this.warningParentPanel.Name = "warningParentPanel";
			this.warningParentPanel.Size = new System.Drawing.Size(590, 47);
			this.warningParentPanel.TabIndex = 0;
			this.warningParentPanel.Visible = false;
			// 
			// warningPanel
			// 
			this.warningPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.warningPanel.BackColor = System.Drawing.SystemColors.Info;
			this.warningPanel.Controls.Add(this.warningXbutton);
			this.warningPanel.Controls.Add(this.warningLabel);
			this.warningPanel.Controls.Add(this.warningPictureBox);
			this.warningPanel.Location = new System.Drawing.Point(7, 5);
			this.warningPanel.Margin = new System.Windows.Forms.Padding(2);
			this.warningPanel.Name = "warningPanel";
			this.warningPanel.Size = new System.Drawing.Size(572, 32);
			this.warningPanel.TabIndex = 0;
			// 
			// warningXbutton
			// 
			this.warningXbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.warningXbutton.FlatAppearance.BorderSize = 0;
			this.warningXbutton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.warningXbutton.Location = new System.Drawing.Point(549, 3);
			this.warningXbutton.Margin = new System.Windows.Forms.Padding(2);
			this.warningXbutton.Name = "warningXbutton";
			this.warningXbutton.Size = new System.Drawing.Size(24, 21);
			this.warningXbutton.TabIndex = 2;
			this.warningXbutton.UseVisualStyleBackColor = true;
			this.warningXbutton.Visible = false;
			// 
			// warningLabel
			// 
			this.warningLabel.Location = new System.Drawing.Point(46, 9);
			this.warningLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.warningLabel.Name = "warningLabel";
			this.warningLabel.Size = new System.Drawing.Size(413, 15);
			this.warningLabel.TabIndex = 1;
			this.warningLabel.Text = "Maximum exceeded. Only 10 selected; additional files will not processed.";
			// 
			// warningPictureBox
			// 
			this.warningPictureBox.Location = new System.Drawing.Point(14, 6);
			this.warningPictureBox.Margin = new System.Windows.Forms.Padding(2);
			this.warningPictureBox.Name = "warningPictureBox";
			this.warningPictureBox.Size = new System.Drawing.Size(24, 21);
			this.warningPictureBox.TabIndex = 0;
			this.warningPictureBox.TabStop = false;
			// 
			// groupEmailRenameControl
			// 
			this.groupEmailRenameControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.groupEmailRenameControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupEmailRenameControl.Location = new System.Drawing.Point(0, 82);
			this.groupEmailRenameControl.Margin = new System.Windows.Forms.Padding(2);
			this.groupEmailRenameControl.Name = "groupEmailRenameControl";
			this.groupEmailRenameControl.Size = new System.Drawing.Size(590, 36);
			this.groupEmailRenameControl.TabIndex = 2;
			this.groupEmailRenameControl.Visible = false;
			// 
			// WEmailRenameForm
			// 
			this.AcceptButton = this.okButton;
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Alert;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(590, 284);
			this.Controls.Add(this.middlePanel);
			this.Controls.Add(this.footerPanel);
			this.Controls.Add(this.headerPanel);
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WEmailRenameForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Rename";
			this.Load += new System.EventHandler(this.WEmailRenameForm_Load);
			this.headerPanel.ResumeLayout(false);
			this.headerPanel.PerformLayout();
			this.footerPanel.ResumeLayout(false);
			this.footerPanel.PerformLayout();
			this.middlePanel.ResumeLayout(false);
			this.middlePanel.PerformLayout();
			this.radioPanel.ResumeLayout(false);
			this.radioPanel.PerformLayout();
			this.warningParentPanel.ResumeLayout(false);
			this.warningPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
