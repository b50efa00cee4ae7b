/*
 * Builds a fixed-size dialog from an IWInsertPages object and pre-selects the insert location and
 * target page from its current values. Only OK runs Save, which copies the location, the page
 * choice and the page number back into that object, so Cancel leaves it unchanged. CreateInstance
 * is the factory callers use, so a test can supply another IWInsertPagesForm in its place.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The dialog that asks where pages go into a PDF: before or after its first page, its last
    /// page or a page the user numbers. OK writes the choice into the pages it was given.
    /// </summary>
    public class WInsertPagesForm : Form, IWInsertPagesForm
    {
        /// <summary>
        /// Creates the dialog for the pages; a test may put another dialog in its place.
        /// </summary>
        public static Func<IWInsertPages, IWInsertPagesForm> CreateInstance { get; set; } = pages => new WInsertPagesForm(pages);

        private readonly IWInsertPages _pages;
        private readonly ComboBox _location = new ComboBox { Name = "location", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly RadioButton _first = new RadioButton { Name = "first", Text = "First", AutoSize = true };
        private readonly RadioButton _last = new RadioButton { Name = "last", Text = "Last", AutoSize = true };
        private readonly RadioButton _nth = new RadioButton { Name = "page", Text = "Page", AutoSize = true };
        private readonly NumericUpDown _pageNo = new NumericUpDown { Name = "pageNo", Size = new Size(60, 22) };

        public WInsertPagesForm(IWInsertPages pages)
        {
            _pages = pages;
            Text = "Insert Pages";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(330, 190);

            var file = new Label { Text = "File: " + pages.FileName, AutoSize = true, Location = new Point(12, 12) };
            var locationLabel = new Label { Text = "Location:", AutoSize = true, Location = new Point(12, 44) };
            _location.Items.AddRange(new object[] { "Before", "After" });
            // Only Location 1 shows "After"; every other value, including out-of-range ones, shows
            // "Before". Because Save writes the index back, a Location of 5 comes back as 0.
            _location.SelectedIndex = pages.Location == 1 ? 1 : 0;
            _location.Location = new Point(90, 40);
            var page = new GroupBox { Text = "Page", Location = new Point(12, 72), Size = new Size(306, 76) };
            _first.Location = new Point(10, 20);
            _last.Location = new Point(10, 46);
            _nth.Location = new Point(120, 20);
            _pageNo.Minimum = 1;
            // Minimum is already 1, and a Maximum of at least 1 keeps the range valid even for a
            // file that reports zero pages.
            _pageNo.Maximum = Math.Max(1, pages.Pages);
            // Clamps the stored page into 1..Maximum: with 10 pages, a PageNo of 25 shows 10 and a
            // PageNo of 0 shows 1.
            _pageNo.Value = Math.Min(_pageNo.Maximum, Math.Max(1, pages.PageNo));
            // The spinner belongs to the form, not the group box, and sits level with the "Page"
            // radio (group top 72 plus radio offset 20).
            _pageNo.Location = new Point(192, 90);
            var of = new Label { Text = "of " + pages.Pages, AutoSize = true, Location = new Point(258, 94) };
            page.Controls.AddRange(new Control[] { _first, _last, _nth });
            _first.Checked = pages.FirstPage;
            _last.Checked = pages.LastPage && !pages.FirstPage;
            _nth.Checked = pages.PageNth && !pages.FirstPage && !pages.LastPage;
            _first.Checked |= !_last.Checked && !_nth.Checked;
            _pageNo.Enabled = _nth.Checked;
            _nth.CheckedChanged += (s, e) => _pageNo.Enabled = _nth.Checked;

            var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(162, 156) };
            var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(243, 156) };
            // The click handler runs before the OK button's DialogResult closes the dialog, so the
            // values are saved by the time ShowForm returns.
            ok.Click += (s, e) => Save();
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { file, locationLabel, _location, _pageNo, of, page, ok, cancel });
        }

        public DialogResult ShowForm() => ShowDialog();

        public void DisposeForm() => Dispose();

        /// <summary>
        /// All five values are written whichever radio is checked, so PageNo is overwritten even
        /// when First or Last is chosen.
        /// </summary>
        private void Save()
        {
            _pages.Location = _location.SelectedIndex;
            _pages.FirstPage = _first.Checked;
            _pages.LastPage = _last.Checked;
            _pages.PageNth = _nth.Checked;
            _pages.PageNo = (int)_pageNo.Value;
        }
    }
}
