/*
 * Builds a borderless, DPI-scaled dialog in code, all in the constructor. It holds a title, two
 * message lines, a close X, a checkbox and OK/Cancel buttons in a bottom bar. Every position and
 * size passes through the Scaled* helpers, which multiply by ScaleFactor. ScaleFactor is the
 * screen DPI divided by 96; it is computed once via CreateGraphics and cached until a
 * display-settings change clears it. ShowDialog places the box relative to its owner and returns
 * the result set by the button handlers. The system event subscription made in the constructor is
 * removed in Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using weldaVo.Utilities;
using Microsoft.Win32;

namespace iwForms
{
    public sealed class ModernMessageBox : System.Windows.Forms.Form
    {
        private const string SegoeUiFont = "Segoe UI";
        private const string SegoeUiSemiboldFont = "Segoe UI Semibold";

        private const int DefaultWidth = 475;
        private const int DefaultHeight = 275;

        /// <summary>
        /// Null until ScaleFactor first computes it, and reset to null when display settings
        /// change.
        /// </summary>
        private SizeF? _scaleFactor;
        private IContainer components;

        #region Convenience methods and properties

        /// <summary>
        /// Convert.ToInt32 rounds halves to even. At 150% scale, 42 becomes 63 and 1 becomes 2 (1.5
        /// rounds to 2); at 125%, 1 becomes 1.
        /// </summary>
        private int ScaledWidth(int width) => Convert.ToInt32(width * ScaleFactor.Width);

        private int ScaledHeight(int height) => Convert.ToInt32(height * ScaleFactor.Height);

        private Size ScaledSize(int width, int height)
        {
            SizeF scaleFactor = ScaleFactor;
            int scaledWidth = Convert.ToInt32(width * scaleFactor.Width);
            int scaledHeight = Convert.ToInt32(height * scaleFactor.Height);

            return new Size(scaledWidth, scaledHeight);
        }

        private Point ScaledPoint(int abscissa, int ordinate)
        {
            SizeF scaleFactor = ScaleFactor;
            int scaledAbscissa = Convert.ToInt32(abscissa * scaleFactor.Width);
            int scaledOrdinate = Convert.ToInt32(ordinate * scaleFactor.Height);

            return new Point(scaledAbscissa, scaledOrdinate);
        }

        private System.Windows.Forms.Padding ScaledPadding(int left, int top, int right, int bottom)
        {
            SizeF scaleFactor = ScaleFactor;
            int scaledLeft = Convert.ToInt32(left * scaleFactor.Width);
            int scaledTop = Convert.ToInt32(top * scaleFactor.Height);
            int scaledRight = Convert.ToInt32(right * scaleFactor.Width);
            int scaledBottom = Convert.ToInt32(bottom * scaleFactor.Height);

            return new System.Windows.Forms.Padding(scaledLeft, scaledTop, scaledRight, scaledBottom);
        }

        /// <summary>
        /// Returns true if a checkbox in displayed and checked
        /// </summary>
        public bool CheckBoxChecked { get; set; }

        #endregion

        #region Construction and display

        /// <summary>
        /// Initializes a new instance of a <see cref="ModernMessageBox"/> containing three buttons
        /// </summary>
        /// <param name="caption">The <see cref="ModernMessageBox"/> title</param>
        /// <param name="messagePartOne">The top portion of the main <see cref="ModernMessageBox"/> message (in regular font)</param>
        /// <param name="messagePartTwo">The middle portion of the main <see cref="ModernMessageBox"/> message (in semi-bold font; optional)</param>
        public ModernMessageBox(string caption, string messagePartOne, string messagePartTwo, string okButtonText,
            string cancelButtonText, string checkBoxText)
        {

            {
                // InitializeComponent sets ClientSize to the unscaled defaults. AdjustDimensions
                // below overwrites Width and Height with the scaled values.
                InitializeComponent();

                BackColor = ThemeManager.StandardColors.ControlFace;

                // Prevent window resizing
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                ControlBox = false;

                Text = caption;

                // Must run before the controls are built, because the close button's X position is
                // taken from ClientSize.Width. At 96 DPI, width 475 puts it at x = 433.
                AdjustDimensions();

                // Close button
                var closeButton = new CloseButton
                {
                    Size = ScaledSize(12, 12),
                    Location = new Point(ClientSize.Width - ScaledWidth(42), ScaledHeight(24)),
                    Cursor = System.Windows.Forms.Cursors.Hand
                };
                // Setting Cancel before Close makes ShowDialog return Cancel, the same result as
                // the Cancel button.
                closeButton.Click += (sender, e) =>
                {
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    Close();
                };
                Controls.Add(closeButton);

                // Title
                var titleLabel = new System.Windows.Forms.Label
                {
                    Font = new Font(new FontFamily(SegoeUiSemiboldFont), 16f, FontStyle.Regular, GraphicsUnit.Point,
                        (byte)0),
                    Text = caption,
                    Location = ScaledPoint(24, 14),
                    AutoSize = true,
                    ForeColor = ThemeManager.StandardColors.ControlText
                };
                Controls.Add(titleLabel);

                // Message
                var messagePartOneLabel = new System.Windows.Forms.Label
                {
                    Font = new Font(new FontFamily(SegoeUiFont), 10f, FontStyle.Regular,
                        GraphicsUnit.Point, (byte)0),
                    Text = messagePartOne,
                    Location = ScaledPoint(24, 84),
                    AutoSize = true,
                    ForeColor = ThemeManager.StandardColors.ControlText
                };
                Controls.Add(messagePartOneLabel);

                var messagePartTwoLabel = new System.Windows.Forms.Label
                {
                    Font = new Font(new FontFamily(SegoeUiSemiboldFont), 10f, FontStyle.Regular,
                        GraphicsUnit.Point, (byte)0),
                    Text = messagePartTwo,
                    Location = ScaledPoint(24, 120),
                    AutoSize = true,
                    ForeColor = ThemeManager.StandardColors.ControlText
                };
                Controls.Add(messagePartTwoLabel);

                // Panel bar on the bottom
                int panelHeight = ScaledHeight(58);
                // The bottom bar starts at 58 scaled pixels tall but auto-sizes, so its final
                // height follows its contents and the padding.
                var panel = new System.Windows.Forms.Panel
                {
                    Dock = System.Windows.Forms.DockStyle.Bottom,
                    AutoSize = true,
                    AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                    Padding = ScaledPadding(24, 10, 10, 10),
                    Size = new Size(Size.Width, panelHeight)
                };

                var flowPanel = new System.Windows.Forms.FlowLayoutPanel
                {
                    Dock = System.Windows.Forms.DockStyle.Fill,
                    FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft,
                    AutoSize = true,
                    AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink
                };

                var okButton = new ModernButton
                {
                    Font = new Font(new FontFamily(SegoeUiSemiboldFont), 10f, FontStyle.Regular, GraphicsUnit.Point,
                        (byte)0),
                    Text = okButtonText,
                    ForeColor = ThemeManager.StandardColors.HighlightText,
                    BackColor = ThemeManager.StandardColors.HotTrack,
                    BorderColor = ThemeManager.StandardColors.HotTrack,
                    BorderSize = ScaledWidth(1),
                    BorderRadius = ScaledWidth(8)
                };
                // Setting DialogResult on a modal form ends ShowDialog, so no explicit Close is
                // needed.
                okButton.Click += (sender, args) => { DialogResult = System.Windows.Forms.DialogResult.OK; };

                var cancelButton = new ModernButton
                {
                    Font = new Font(new FontFamily(SegoeUiSemiboldFont), 10f, FontStyle.Regular, GraphicsUnit.Point,
                        (byte)0),
                    Text = cancelButtonText,
                    ForeColor = ThemeManager.StandardColors.ControlText,
                    BackColor = ThemeManager.StandardColors.ButtonFace,
                    BorderColor = ThemeManager.StandardColors.ButtonBorderInactive,
                    BorderSize = ScaledWidth(1),
                    BorderRadius = ScaledWidth(8)
                };
                cancelButton.Click += (sender, args) => { DialogResult = System.Windows.Forms.DialogResult.Cancel; };

                // The flow runs right to left, so the first-added Cancel button sits at the right
                // edge and OK lands to its left.
                flowPanel.Controls.Add(cancelButton);
                flowPanel.Controls.Add(okButton);

                var checkBox = new System.Windows.Forms.CheckBox 
                { 
                    Font = new Font(new FontFamily(SegoeUiFont), 10f, FontStyle.Regular, GraphicsUnit.Point,
                        (byte)0),
                    Text = checkBoxText,
                    ThreeState = false,
                    Dock = System.Windows.Forms.DockStyle.Left,
                    AutoSize = true,
                    ForeColor = ThemeManager.StandardColors.ControlText
                };

                // CheckBoxChecked mirrors the box only through this handler, so it stays false
                // unless the user changes the box.
                checkBox.CheckedChanged += (sender, args) => 
                { 
                    CheckBoxChecked = checkBox.Checked;
                };

                panel.Controls.Add(checkBox);
                panel.Controls.Add(flowPanel);
                Controls.Add(panel);

            }

            // Extends the window frame one pixel into the bottom of the client area through DWM.
            // The handle it needs already exists, because ScaleFactor called CreateGraphics above.
            DropShadow.ApplyShadows(this);
            // SystemEvents is static, so this subscription holds a reference to the form until
            // Dispose removes it.
            SystemEvents.DisplaySettingsChanged += OnSystemEventsDisplaySettingsChanged;
        }

        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form owner)
        {
            // Centres the box horizontally over the owner, 36 scaled pixels below the owner's top.
            // For example, owner Left 100 and Width 1000 with a 475-wide box gives left = 100 +
            // 262 = 362.
            int left = owner.Left + (owner.Width - Width) / 2;
            int top = owner.Top + ScaledHeight(36);
            Location = new Point(left, top);
            // Manual is required, or WinForms would ignore the Location just set and position the
            // form itself.
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Utils.SetCornerRadius(this, 8);
            // Stores the result so the DialogResult property matches the value returned.
            DialogResult = base.ShowDialog(owner);
            return DialogResult;
        }

        #endregion

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            using (var pen = new Pen(ThemeManager.StandardColors.ScrollBar, 1.0f))
            {
                // Two separators sit 62 scaled pixels below the top and the same distance above
                // the bottom. At 96 DPI with Height 275, they are at y = 62 and y = 213.
                int titleY = ScaledHeight(62);
                int panelY = Height - titleY;
                e.Graphics.DrawLine(pen, 0, titleY, Width, titleY);
                e.Graphics.DrawLine(pen, 0, panelY, Width, panelY);
            }
        }

        private void OnSystemEventsDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Clearing the cache makes the next Scaled* call re-read the DPI. AdjustDimensions
            // then resizes only the form itself; child controls keep the positions computed at
            // construction.
            _scaleFactor = null;
            AdjustDimensions();
        }

        private SizeF ScaleFactor
        {
            get
            {
                if (_scaleFactor.HasValue)
                    return _scaleFactor.Value;

                // CreateGraphics creates the window handle if it does not exist yet, so the first
                // Scaled* call in the constructor also creates the handle.
                using (Graphics graphics = CreateGraphics())
                {
                    // 96 DPI gives a factor of 1.0, and 144 DPI gives 1.5, in each axis
                    // separately.
                    _scaleFactor = new SizeF(graphics.DpiX / 96, graphics.DpiY / 96);
                    return _scaleFactor.Value;
                }
            }
        }

        private void AdjustDimensions()
        {
            Width = ScaledWidth(DefaultWidth);
            Height = ScaledHeight(DefaultHeight);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler here pairs with the subscription in the constructor.
                SystemEvents.DisplaySettingsChanged -= OnSystemEventsDisplaySettingsChanged;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses the unscaled defaults; the real size comes from AdjustDimensions, which the
        /// constructor calls right after this.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(DefaultWidth, DefaultHeight);
            Text = "ModernMessageBox";
        }
    }
}
