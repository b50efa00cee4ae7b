/*
 * Shows a small borderless window that sits in the owner form's title bar next to its caption
 * buttons and acts as one more caption button. The Load handler checks its preconditions, works
 * out the button size and an offset from the owner's right edge, prepares the icon for normal or
 * high-contrast display, and then subscribes to the owner's Move, Resize, Activated and FormClosed
 * events. RelocateButton places the window from that offset each time the owner moves, resizes or
 * is activated, and closing the owner closes this window. The picture box mouse handlers share
 * CaptionButtonColor to show hover and pressed states, and raise ButtonClicked when the left
 * button is released inside the button.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace iwForms
{
	public class WBuddyFormButton : Form, IWBuddyFormButton
	{
		private Color HotTrackColor { get; set; }
		private Color ButtonDownColor { get; set; }
		private Size CaptionButtonSize { get; set; }
		/// <summary>
		/// Used by RelocateButton: X is subtracted from the owner's inner right edge and Y is added
		/// to the owner's top.
		/// </summary>
		private Point CaptionButtonOffset { get; set; }
		/// <summary>
		/// Color the picture box shows while the pointer is over it; MouseDown sets it to
		/// ButtonDownColor and MouseUp sets it back to HotTrackColor.
		/// </summary>
		private Color CaptionButtonColor { get; set; }
		private ToolTip ButtonToolTip { get; set; }

		public WBuddyFormButton()
		{
			InitializeComponent();
		}

		#region Properties

		public Icon ButtonImage { get; set; }

		#endregion

		#region Event handling

		public event EventHandler ButtonClicked;

		public string ButtonToolTipText { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Callers must set ButtonImage, and may set ButtonToolTipText, before showing the form
		/// with an owner.
		/// </summary>
		public static IWBuddyFormButton CreateInstance()
		{
			return new WBuddyFormButton();
		}

		private void WBuddyFormButton_Load(object sender, EventArgs e)
		{
			// ButtonImage must be assigned before the form loads.
			if (ButtonImage == null)
			{
				throw new InvalidOperationException("null ButtonImage object");
			}

			// Reduce the icon, ignoring small icon "recommendation"
			ButtonImage = new Icon(ButtonImage, SystemInformation.SmallIconSize);

			// Without an owner whose handle exists, there is nothing to measure, so the button
			// stays hidden and no owner events are hooked.
			if (Owner?.IsHandleCreated != true)
			{
				Visible = false;

				return;
			}

			// Outer height minus client height minus one side border; e.g. a 316x500 owner with a
			// 300x469 client area gives 31 - (16 / 2) = 23.
			int captionHeight =
					Owner.Height - Owner.ClientSize.Height - ((Owner.Width - Owner.ClientSize.Width) / 2);

			if (IsWindows10())
			{
				if (!Owner.MinimizeBox && !Owner.MaximizeBox)
				{
					int edge = captionHeight - SystemInformation.BorderSize.Height - 1;

					int buttonWidth = (int)(edge * 1.2);

					CaptionButtonSize = new Size(buttonWidth, edge);
					// Only the close button is shown, so the offset spans two widths: the close
					// button plus this button.
					CaptionButtonOffset = new Point(buttonWidth * 2, SystemInformation.BorderSize.Height);
				}
				else
				{
					// Estimated size of Windows 10 caption button
					// calculation is based on observed dimensions

					int edge = captionHeight - SystemInformation.BorderSize.Height - 2;

					int buttonWidth = (int)(edge * 1.67);

					CaptionButtonSize = new Size(buttonWidth, edge);
					// Minimize, maximize and close are shown, so the offset spans four widths:
					// three buttons plus this one.
					CaptionButtonOffset = new Point(buttonWidth * 4, SystemInformation.BorderSize.Height + 1);
				}
			}
			else
			{
				// Below Windows 10, DWM reports the bounds of the owner's caption button group; a
				// nonzero HRESULT leaves no bounds, so the button is hidden.
				if (NativeMethods.DwmGetWindowAttribute(Owner.Handle, NativeMethods.DWMWA_CAPTION_BUTTON_BOUNDS, out NativeMethods.RECT rect, Marshal.SizeOf(typeof(NativeMethods.RECT))) != 0)
				{
					Log.Error("Failed to show WBuddyFormButton - NativeMethods.DwmGetWindowAttribute() returned error");

					Visible = false;

					return;
				}

				CaptionButtonSize = SystemInformation.CaptionButtonSize;
				// The group's width plus one button width puts this button just left of the group.
				CaptionButtonOffset =
					new Point((rect.Right - rect.Left) + CaptionButtonSize.Width, SystemInformation.BorderSize.Height * 2);
			}

			SuspendLayout();

			if (!string.IsNullOrEmpty(ButtonToolTipText))
			{
				ButtonToolTip = new ToolTip
				{

					ShowAlways = true
				};

				ButtonToolTip.SetToolTip(pictureBoxButton, ButtonToolTipText);
			}

			if (SystemInformation.HighContrast)
			{
				// No TransparencyKey is set here, so the black background stays visible behind the
				// inverted icon.
				BackColor = Color.Black;

				pictureBoxButton.Image = InvertImage(MakeGrayscale3(ButtonImage.ToBitmap()));

				HotTrackColor = SystemColors.Highlight;
				ButtonDownColor = SystemColors.Highlight;
				CaptionButtonColor = HotTrackColor;
			}
			else
			{
				BackColor = Color.White;
				// White pixels become see-through, so the white background disappears and only the
				// icon shape shows.
				TransparencyKey = Color.White;

				pictureBoxButton.Image = MakeGrayscale3(ButtonImage.ToBitmap());

				HotTrackColor = SystemColors.ControlLight;
				ButtonDownColor = SystemColors.ButtonShadow;
				CaptionButtonColor = HotTrackColor;
			}

			Size = CaptionButtonSize;

			ResumeLayout();

			// Positioning happens only in these handlers, through RelocateButton; Owner_FormClosed
			// removes the hooks again.
			Owner.Move += Owner_Move;
			Owner.Resize += Owner_Resize;
			Owner.Activated += Owner_Activated;
			Owner.FormClosed += Owner_FormClosed;
		}

		/// <summary>
		/// Returns true unless RtlGetVersion succeeds and reports a major version below 10; an
		/// exception also leaves the result true.
		/// </summary>
		private bool IsWindows10()
		{
			bool retVal = true;

			try
			{
				NativeMethods.OSVERSIONINFOEX osVersion = new NativeMethods.OSVERSIONINFOEX
				{
					OSVersionInfoSize = Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEX))
				};

				if (NativeMethods.RtlGetVersion(ref osVersion) == 0 && osVersion.MajorVersion < 10)
				{
					retVal = false;
				}
			}
			catch
			{ }

			return retVal;
		}

		// Convert bitmap to greyscale for use with TransparencyKey method
		private Bitmap MakeGrayscale3(Bitmap original)
		{
			Bitmap newBitmap = new Bitmap(original.Width, original.Height);

			using (Graphics g = Graphics.FromImage(newBitmap))
			{
				// Each output channel is 0.3R + 0.59G + 0.11B - 1, clamped: white gives 0.3 + 0.59
				// + 0.11 - 1 = 0, so visible pixels come out black while alpha is kept.
				System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(
				   new float[][]
				   {
							new float[] {.3f, .3f, .3f, 0, 0},
							new float[] {.59f, .59f, .59f, 0, 0},
							new float[] {.11f, .11f, .11f, 0, 0},
							new float[] {0, 0, 0, 1, 0},
							new float[] {-1, -1, -1, 0, 1}
				   });

				System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();

				attributes.SetColorMatrix(colorMatrix);

				g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
						   0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
			}

			return newBitmap;
		}

		// Invert RGB component of the bitmap for use with TransparencyKey method
		private Bitmap InvertImage(Bitmap original)
		{
			Bitmap newBitmap = new Bitmap(original.Width, original.Height);

			using (Graphics g = Graphics.FromImage(newBitmap))
			{
				// Each channel becomes 1 - value while alpha is kept, so black pixels turn white
				// and transparent pixels stay transparent.
				System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(
				   new float[][]
				   {
						new float[] {-1, 0, 0, 0, 0},
						new float[] {0, -1, 0, 0, 0},
						new float[] {0, 0, -1, 0, 0},
						new float[] {0, 0, 0, 1, 0},
						new float[] {1, 1, 1, 0, 1}
				   });

				System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();

				attributes.SetColorMatrix(colorMatrix);

				g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
						   0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
			}

			return newBitmap;
		}

		/// <summary>
		/// Unhooks every owner event added in Load and then closes this window; failures are logged
		/// rather than thrown.
		/// </summary>
		private void Owner_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				if (Owner != null)
				{
					Owner.Move -= Owner_Move;
					Owner.Resize -= Owner_Resize;
					Owner.Activated -= Owner_Activated;
					Owner.FormClosed -= Owner_FormClosed;
				}

				Close();
			}
			catch (Exception ex)
			{
				Log.PublishException(ExceptionType.eCatchAll, ex, nameof(Owner_FormClosed));
			}
		}

		private void Owner_Activated(object sender, EventArgs e)
		{
			RelocateButton();
		}

		private void Owner_Resize(object sender, EventArgs e)
		{
			RelocateButton();
		}

		private void Owner_Move(object sender, EventArgs e)
		{
			RelocateButton();
		}

		private void RelocateButton()
		{
			if (Owner?.IsHandleCreated == true)
			{
				// (Width + ClientSize.Width) / 2 is the owner's inner right edge: 316 and 300 give
				// 308, from which the offset and 6 more pixels are subtracted.
				Location = new Point(
							   Owner.Location.X + ((Owner.Width + Owner.ClientSize.Width) / 2)
							   - CaptionButtonOffset.X - 6,
							   Owner.Location.Y + CaptionButtonOffset.Y);
			}
		}

		private void PictureBoxButton_MouseEnter(object sender, EventArgs e)
		{
			pictureBoxButton.BackColor = CaptionButtonColor;
		}

		private void PictureBoxButton_MouseLeave(object sender, EventArgs e)
		{
			pictureBoxButton.BackColor = Color.Transparent;
		}

		private void PictureBoxButton_MouseDown(object sender, MouseEventArgs e)
		{
			if (!IsMouseClick(e.Button))
			{
				return;
			}

			// Pressed color stays in effect until MouseUp, so MouseMove shows it only while the
			// pointer is inside.
			CaptionButtonColor = ButtonDownColor;

			if (DisplayRectangle.Contains(e.Location))
			{
				pictureBoxButton.BackColor = CaptionButtonColor;
			}
			else
			{
				pictureBoxButton.BackColor = Color.Transparent;
			}
		}

		private void PictureBoxButton_MouseUp(object sender, MouseEventArgs e)
		{
			if (!IsMouseClick(e.Button))
			{
				return;
			}

			CaptionButtonColor = HotTrackColor;

			// ButtonClicked fires only when the left button is released inside the button;
			// releasing outside cancels the click.
			if (DisplayRectangle.Contains(e.Location))
			{
				pictureBoxButton.BackColor = CaptionButtonColor;

				ButtonClicked?.Invoke(this, EventArgs.Empty);

				// Returns focus to the owner after the click.
				Owner.Focus();
			}
			else
			{
				pictureBoxButton.BackColor = Color.Transparent;
			}
		}

		private bool IsMouseClick(MouseButtons button)
		{
			return (button & MouseButtons.Left) == MouseButtons.Left;
		}

		private void PictureBoxButton_MouseMove(object sender, MouseEventArgs e)
		{
			if (DisplayRectangle.Contains(e.Location))
			{
				pictureBoxButton.BackColor = CaptionButtonColor;
			}
			else
			{
				pictureBoxButton.BackColor = Color.Transparent;
			}
		}

		#endregion

		#region Windows Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBoxButton = new CustomPictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxButton)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxButton
			// 
			this.pictureBoxButton.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBoxButton.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxButton.Margin = new System.Windows.Forms.Padding(6);
			this.pictureBoxButton.Name = "pictureBoxButton";
			this.pictureBoxButton.Size = new System.Drawing.Size(606, 363);
			this.pictureBoxButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxButton.TabIndex = 0;
			this.pictureBoxButton.TabStop = false;
			this.pictureBoxButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PictureBoxButton_MouseDown);
			this.pictureBoxButton.MouseEnter += new System.EventHandler(this.PictureBoxButton_MouseEnter);
			this.pictureBoxButton.MouseLeave += new System.EventHandler(this.PictureBoxButton_MouseLeave);
			this.pictureBoxButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PictureBoxButton_MouseMove);
			this.pictureBoxButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PictureBoxButton_MouseUp);
			this.pictureBoxButton.AccessibleName = weldaVo.Common.Properties.LocalizableResources.IDS_REFRESH;
			// 
			// WBuddyFormButton
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(606, 363);
			this.ControlBox = false;
			this.Controls.Add(this.pictureBoxButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Margin = new System.Windows.Forms.Padding(6);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WBuddyFormButton";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.WBuddyFormButton_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxButton)).EndInit();
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private CustomPictureBox pictureBoxButton;

		/// <summary>
		/// The owner passed here becomes Owner, which Load and RelocateButton depend on.
		/// </summary>
		void IWBuddyFormButton.Show(IWin32Window owner)
		{
			this.Show(owner);
		}
		#endregion
	}
}
