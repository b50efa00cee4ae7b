// The example that does the Office add-in's part (the host, not in this slice) for the screens and
// panes of iwForms made for it: "Screens <name>" creates one through its own entry point, with sample
// data built here, shows it in or over a plain window that stands for the Office program, and
// prints what it returns. Run it under xvfb-run (see the README).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using iwForms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Tools.Host;

namespace Screens
{
    /// <summary>
    /// Each screen is started from the host window's Shown handler, so the host is already on
    /// screen when the screen is positioned over it and given it as owner.
    /// </summary>
    public static class Program
    {
        private static readonly string[] Names =
            { "email-rename", "workspace-search", "filing-suggestion", "message-box", "sync-offline", "work-pane", "tracker-pane" };

        [STAThread]
        public static int Main(string[] args)
        {
            // With no arguments name is null, Names.Contains(null) is false, and the usage text is
            // printed.
            string name = args.FirstOrDefault();
            if (!Names.Contains(name))
            {
                Console.Error.WriteLine("usage: Screens {" + string.Join("|", Names) + "} [options]");
                Console.Error.WriteLine("  email-rename [COUNT]      COUNT e-mails (2 by default; over 50 shows the limit)");
                Console.Error.WriteLine("  work-pane [--no-chromium] the server lacks the embedded Chromium capability");
                // Exit code 2 marks bad usage; every other run returns 0, even when the screen
                // failed, because that failure is only printed to standard output.
                return 2;
            }
            Application.EnableVisualStyles();
            weldaVo.iwCommands.ResourceInitializer.InitializeLocale();
            var host = new Form { Text = "Office (Screens " + name + ")", Size = new Size(1000, 700), StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };
            // An exception while showing is printed and the host is closed, so that
            // Application.Run returns instead of leaving an empty window open.
            host.Shown += (s, e) =>
            {
                try { Show(name, args.Skip(1).ToArray(), host); }
                catch (Exception ex) { Console.WriteLine($"failed: {ex}"); host.Close(); }
            };
            // Application.Run blocks until the host closes: the modal screens close it as they
            // return, the search views close it when they close, and the panes leave it open until
            // the user closes it.
            Application.Run(host);
            return 0;
        }

        private static void Show(string name, string[] options, Form host)
        {
            switch (name)
            {
                // A COUNT that is not a number makes int.Parse throw; the Shown handler catches
                // that and prints it as "failed".
                case "email-rename": EmailRename(options.Length > 0 ? int.Parse(options[0]) : 2, host); host.Close(); break;
                // Both search screens go through the same code, since each is used only through
                // IWWorkspaceSearchView.
                case "workspace-search": WorkspaceSearch(WorkspaceSearchView.CreateInstance(), host); break;
                case "filing-suggestion": WorkspaceSearch(WFilingSuggestionView.CreateInstance(), host); break;
                case "message-box": MessageBox(host); host.Close(); break;
                case "sync-offline": SyncOffline(host); host.Close(); break;
                // The tracker pane always runs with the embedded Chromium capability, because it
                // ignores the options.
                case "work-pane": Pane(host, options.Contains("--no-chromium"), false); break;
                case "tracker-pane": Pane(host, false, true); break;
            }
        }

        /// <summary>
        /// The e-mails of a filing, as the add-in hands them to the rename form.
        /// </summary>
        private sealed class EmailList : List<IWEmailRenameData>, IWEmailRenameDataSource
        {
        }

        /// <summary>
        /// The first two e-mails take the sample subjects and the rest are "Message n": with a
        /// COUNT of 3 the ids are mail1 to mail3 and the third subject is "Message 3".
        /// </summary>
        private static void EmailRename(int count, Form host)
        {
            string[] subjects = { "RE: Lease renewal, 5th Avenue", "Smith v Jones - draft agreement" };
            var mails = new EmailList();
            for (int i = 0; i < count; i++)
                mails.Add(new WEmailRenameData("mail" + (i + 1), i < subjects.Length ? subjects[i] : "Message " + (i + 1)));
            IfiwEmailRenameForm form = WEmailRenameForm.CreateInstance();
            form.DataSource = mails;
            // The form is modal, and its result and IsGroupSelected are read before DisposeForm;
            // the new names are printed only on OK.
            DialogResult result = form.ShowForm(host);
            Console.WriteLine($"{result}, {(form.IsGroupSelected ? "group" : "individual")} naming");
            if (result == DialogResult.OK)
                foreach (IWEmailRenameData mail in mails)
                    Console.WriteLine($"{mail.ID}: {mail.CurrentValue}");
            form.DisposeForm();
        }

        /// <summary>
        /// Workspace results as the add-in's search finds them: name, client, matter, the date it
        /// was last used (sortable as text, year first).
        /// </summary>
        private static readonly string[][] Workspaces =
        {
            new[] { "Smith v Jones", "Smith", "2024-0117", "2024-05-02" },
            new[] { "Lease renewal, 5th Avenue", "Acme Realty", "2023-0342", "2024-04-18" },
            new[] { "Baker estate", "Baker", "2022-0088", "2023-11-30" },
            new[] { "Merger review", "Northwind", "2024-0201", "2024-05-06" },
        };

        private static void WorkspaceSearch(IWWorkspaceSearchView view, Form host)
        {
            // The images the view asks for: the gear (0), the descending (1) and ascending (2)
            // arrows of a sorted column, and the icons of workspaces (3) and folders (4).
            foreach (string glyph in new[] { "⚙", "▼", "▲", "▣", "▢" })
                view.ImageList.Images.Add(Glyph(glyph, view.ImageList.ImageSize));
            // Each column's Tag holds its caption text.
            foreach (string column in new[] { "Name", "Client", "Matter", "Last used" })
                view.Columns.Add(new ColumnHeader { Text = column, Width = 150, Tag = column });
            int sortColumn = 0;
            // The comparer reads sortColumn each time it compares, so it sorts by whichever column
            // was clicked last.
            view.ColumnClick += (s, e) => sortColumn = e.Column;
            // The comparison is on text, so the "Last used" dates order correctly because they are
            // written year first; every item the view sorts must be a ListViewItem, or the cast
            // throws.
            view.Comparer = Comparer<object>.Create((x, y) => string.Compare(
                ((ListViewItem)x).SubItems[sortColumn].Text, ((ListViewItem)y).SubItems[sortColumn].Text, StringComparison.CurrentCulture));
            // One answer a run: the view asks to hide again as it closes.
            bool answered = false;
            view.ItemSelected += (s, e) =>
            {
                // answered is set before CloseForm, so the hide request raised while the view
                // closes does not also print "nothing picked".
                answered = true;
                Console.WriteLine($"picked: {view.SelectedItem.Value} ({view.SelectedItem.Context})");
                view.CloseForm();
            };
            view.HideRequest += (s, e) =>
            {
                if (!answered)
                    Console.WriteLine("nothing picked");
                // Setting answered here means that a second hide request prints nothing more.
                answered = true;
                view.CloseForm();
            };
            view.Expand += (s, e) =>
            {
                var item = (ITreeListViewItem)s;
                // Only the first expansion adds the one "Correspondence" folder (image 4, with an
                // empty column); later expansions find a child and add nothing.
                if (item.Items.Length == 0)
                    item.AddItem("Correspondence", 4, item.Context + "/Correspondence").AddSubItem("");
            };
            ((Form)view).FormClosed += (s, e) => host.Close();
            ((Form)view).Location = host.PointToScreen(new Point(40, 40));
            // The view is shown without blocking, so the search text and the timer below are set
            // up while it is already visible.
            view.ShowForm(host);
            // The search runs while the view shows its progress; its results come a second later.
            view.SearchText = "s";
            var timer = new Timer { Interval = 1000 };
            timer.Tick += (s, e) =>
            {
                // Disposing the timer on its first tick stops it, so the results are added only
                // once.
                timer.Dispose();
                view.BeginUpdate();
                for (int i = 0; i < Workspaces.Length; i++)
                {
                    // The items get the workspace image 3 and contexts "ACTIVE!20" to "ACTIVE!23";
                    // BeginUpdate and EndUpdate add all of them in one redraw.
                    ITreeListViewItem item = view.AddItem(Workspaces[i][0], 3, "ACTIVE!" + (20 + i));
                    foreach (string text in Workspaces[i].Skip(1))
                        item.AddSubItem(text);
                }
                view.EndUpdate();
                view.ShowProgress(false, "No workspaces match your search.");
            };
            timer.Start();
        }

        private static Image Glyph(string text, Size size)
        {
            // The bitmap takes the image list's size, and the font is 60 % of its height in
            // pixels; a 16-pixel list gets a 9.6-pixel glyph, drawn one pixel to the left.
            var bitmap = new Bitmap(size.Width, size.Height);
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, size.Height * 0.6f, GraphicsUnit.Pixel))
                g.DrawString(text, font, Brushes.DimGray, -1, 0);
            return bitmap;
        }

        private static void MessageBox(Form host)
        {
            var box = new ModernMessageBox("Save changes", "The document Memo to staff (12.1) has changed.",
                "Save it as a new version?", "Save", "Discard", "Do not ask again");
            // The box is modal, and CheckBoxChecked is read before Dispose.
            DialogResult result = box.ShowDialog(host);
            Console.WriteLine($"{result}, do not ask again: {box.CheckBoxChecked}");
            box.Dispose();
        }

        /// <summary>
        /// The add-in's own offline control: the documents to keep offline, and its buttons.
        /// </summary>
        private static void SyncOffline(Form host)
        {
            var control = new UserControl { Size = new Size(420, 260) };
            // The items are strings, so CheckedItems can be cast to string when the result is
            // printed; only the first item starts checked.
            var list = new CheckedListBox { Location = new Point(12, 36), Size = new Size(396, 170), CheckOnClick = true };
            list.Items.AddRange(new object[] { "Memo to staff (12.2)", "Lease (3.1)", "Agenda (7.1)" });
            list.SetItemChecked(0, true);
            // A button whose DialogResult is set gives that result to the form holding the
            // control, which ends the modal ShowForm.
            var ok = new Button { Text = "Sync", Location = new Point(252, 220), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Location = new Point(334, 220), DialogResult = DialogResult.Cancel };
            control.Controls.AddRange(new Control[] { new Label { Text = "Keep these documents offline:", Location = new Point(12, 12), AutoSize = true }, list, ok, cancel });
            IfiwSyncOfflineForm form = iwSyncOfflineForm.CreateInstance(control);
            // The form's client area is made the control's size, 420 by 260.
            form.ClientSize = control.Size;
            if (form is Form window)
                window.Text = "Sync offline";
            form.Location = host.PointToScreen(new Point(100, 100));
            DialogResult result = form.ShowForm(host);
            // The checked items are read after the form closes but before DisposeForm.
            Console.WriteLine($"{result}: {string.Join(", ", list.CheckedItems.Cast<string>())}");
            form.DisposeForm();
        }

        /// <summary>
        /// The work pane (or the tracker pane) beside the host's window, connected to a server
        /// stand-in started here on sample data.
        /// </summary>
        private static void Pane(Form host, bool noChromium, bool tracker)
        {
            // A new temporary folder for each run holds the server's sample data; it is deleted
            // when the host closes.
            string data = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "libraries", "ACTIVE"));
            // The user and password here are the ones the session below logs on with.
            File.WriteAllText(Path.Combine(data, "users.txt"), "ann secret Ann Smith\n");
            // With --no-chromium the capabilities list holds only WorkPaneViolationReporting.
            File.WriteAllText(Path.Combine(data, "capabilities.txt"), (noChromium ? "" : "EmbeddedChromiumEngine\n") + "WorkPaneViolationReporting\n");
            // Port 0 lets the system choose a free port; the listener is stopped so that the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new WorkServer.Server(port, data);
            server.Start();
            // The server is stopped and its folder removed only when the host window closes.
            host.FormClosed += (s, e) => { server.Stop(); Directory.Delete(data, true); };

            var session = new WHostSession("http://127.0.0.1:" + port, "ann", "secret");
            // When logon fails, the error is printed and the host stays open without a pane.
            if (!session.Logon())
            {
                Console.WriteLine(session.LastError);
                return;
            }
            IWWeldaVoServer work = session.Server;
            // Both panes are 360 by 660, the width of the side panel; only the work pane is given
            // the server and the host's window handle.
            IWWorkPaneUserControl pane = tracker ? WTrackerPaneUserControl.CreateTrackerPaneUserControl(360, 660)
                : WWorkPaneUserControl.CreateWorkPaneUserControl(work, 360, 660, host.Handle);
            var side = new Panel { Dock = DockStyle.Right, Width = 360, BorderStyle = BorderStyle.FixedSingle };
            host.Controls.Add(side);
            pane.AddToControls(side.Controls);
            // The pane's page, as the work pane's preloader names it, for the signed-in user.
            string url = work.RestHostUrl + work.WebUrlPrefix + "/dialogs/file-picker/?locale=en-US&"
                + (tracker ? "from=outlook&dms=" + Uri.EscapeDataString(work.Url) : "mode=emm")
                + "&userId=" + work.LoginUserID + "&customerId=" + work.CustomerID;
            // UseMnemonic is off so that the '&' characters of the URL show in the label as
            // written.
            var label = new Label { Dock = DockStyle.Top, Height = 60, Padding = new Padding(8), UseMnemonic = false };
            host.Controls.Add(label);
            // The token is passed only when it is a string; any other type gives null.
            pane.ShowPage(url, work.Token as string);
            // The page loads once the pane's browser is ready: then the host tells where it is.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The timer checks every 200 ms and does nothing until the pane reports its
                // document loaded; disposing it then stops the checks.
                if (!pane.DocumentLoaded)
                    return;
                timer.Dispose();
                // The browser is taken to be the pane's first child control; when the pane has
                // none, the type name in the label is empty.
                Control browser = ((Control)pane).Controls.Cast<Control>().FirstOrDefault();
                label.Text = $"{(tracker ? "tracker" : "work")} pane on {browser?.GetType().FullName}, loaded {pane.GetURL()}";
                Console.WriteLine(label.Text);
            };
            timer.Start();
        }
    }
}
