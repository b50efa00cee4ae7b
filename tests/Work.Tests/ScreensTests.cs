/*
 * Tests that create the host's screens and panes through their factory entry points and then act
 * on them as a user would. Rename shows the e-mail rename form modally and polls with a UI timer
 * until the form is visible; it then runs the test's actions, closes the form, and rethrows any
 * failure once ShowForm returns. NamesAfterClicks fills a search view with three rows and raises
 * header clicks through ListView's non-public OnColumnClick. PaneBrowser makes the StandIn server
 * the only known server, with the capabilities given, and returns the browser control the work
 * pane chose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using iwForms;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// The screens and panes made for the add-in host, created through their entry points as the
    /// host creates them (examples/Screens does the same by hand).
    /// </summary>
    public class ScreensTests
    {
        /// <summary>
        /// A plain list that also implements the data source interface, so it can be assigned to
        /// the form; the tests read the names back from each item's CurrentValue.
        /// </summary>
        private sealed class EmailList : List<IWEmailRenameData>, IWEmailRenameDataSource
        {
        }

        /// <summary>
        /// Recursive walk that yields each child and then that child's descendants, so controls
        /// nested in panels are found; the starting control itself is not included.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// Shows the rename form of the e-mails modally and, once it shows, does what a user does;
        /// the form's answer.
        /// </summary>
        private static DialogResult Rename(EmailList mails, Action<Form, List<WEmailRenameControl>, Button> act)
        {
            IfiwEmailRenameForm form = WEmailRenameForm.CreateInstance();
            form.DataSource = mails;
            Exception failure = null;
            // The timer ticks on the message loop that the modal ShowForm runs, so the actions run
            // while the form is open.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var window = (Form)form;
                    if (!window.Visible)
                        return;
                    // The timer is stopped before acting, so a slow action or a nested message
                    // loop cannot start the actions a second time.
                    timer.Stop();
                    try
                    {
                        // Single throws if there is no OK button or more than one; that exception
                        // is captured like any other.
                        act(window, Descendants(window).OfType<WEmailRenameControl>().ToList(),
                            Descendants(window).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK));
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown inside the tick would escape into the message loop.
                        // Storing it lets the test rethrow it after ShowForm returns.
                        failure = ex;
                    }
                    // If the action did not close the form, it is closed here so that ShowForm
                    // returns and the test cannot hang.
                    if (window.Visible)
                        window.Close();
                };
                timer.Start();
                DialogResult result = form.ShowForm();
                // The form is disposed before any rethrow, so a failing test still releases it.
                form.DisposeForm();
                if (failure != null)
                    throw failure;
                return result;
            }
        }

        [Fact]
        public void EmailRenameGivesEachEmailItsNameAndRefusesABlankOne()
        {
            var mails = new EmailList { new WEmailRenameData("m1", "RE: Lease"), new WEmailRenameData("m2", "Draft") };
            bool blankRefused = false;
            var result = Rename(mails, (form, rows, ok) =>
            {
                // A name of only whitespace must disable OK, and the button state is read right
                // after the text is set.
                rows[1].Text = " ";
                blankRefused = !ok.Enabled;
                rows[1].Text = "Lease renewal";
                ok.PerformClick();
            });
            Assert.True(blankRefused);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(new[] { "Lease renewal", "Draft" }, mails.Select(m => m.CurrentValue));
        }

        [Fact]
        public void EmailRenameShowsFiftyAndGroupNamingNamesEveryEmail()
        {
            var mails = new EmailList();
            for (int i = 1; i <= 60; i++)
                mails.Add(new WEmailRenameData("m" + i, "Message " + i));
            int rows = 0;
            string title = null;
            var result = Rename(mails, (form, controls, ok) =>
            {
                title = form.Text;
                // The group control is also a WEmailRenameControl, so it is left out of the row
                // count. With 60 e-mails, 50 rows are expected, while the title counts all 60.
                rows = controls.Count(c => c.Name != "groupEmailRenameControl");
                ((IfiwEmailRenameForm)form).IsGroupSelected = true;
                controls.Single(c => c.Name == "groupEmailRenameControl").Text = "Smith matter";
                ok.PerformClick();
            });
            Assert.Equal(50, rows);
            Assert.Equal("Rename - 60 emails", title);
            Assert.Equal(DialogResult.OK, result);
            Assert.All(mails, m => Assert.Equal("Smith matter", m.CurrentValue));
        }

        /// <summary>
        /// Three workspace results (name, client, matter; the matter column does not sort) in the
        /// view, shown; the names in their order after the column headers given are clicked.
        /// </summary>
        private static string[] NamesAfterClicks(IWWorkspaceSearchView view, params int[] columns)
        {
            view.Columns.Add(new ColumnHeader { Text = "Name", Tag = "name" });
            view.Columns.Add(new ColumnHeader { Text = "Client", Tag = "client" });
            // This header has no Tag; the assertion on column 2 expects the insertion order to
            // stay unchanged.
            view.Columns.Add(new ColumnHeader { Text = "Matter" });
            int sortColumn = 0;
            view.ColumnClick += (s, e) => sortColumn = e.Column;
            // The comparer compares the clicked column's subitems by ordinal text. Sorting by
            // Client gives Acme, Northwind, Smith, which puts the names in the order Lease
            // renewal, Baker estate, Smith v Jones.
            view.Comparer = Comparer<object>.Create((x, y) =>
                string.CompareOrdinal(((ListViewItem)x).SubItems[sortColumn].Text, ((ListViewItem)y).SubItems[sortColumn].Text));
            foreach (var result in new[] { new[] { "Smith v Jones", "Smith", "17" }, new[] { "Lease renewal", "Acme", "42" }, new[] { "Baker estate", "Northwind", "8" } })
            {
                ITreeListViewItem item = view.AddItem(result[0], 0, result[0]);
                item.AddSubItem(result[1]);
                item.AddSubItem(result[2]);
            }
            view.ShowForm();
            try
            {
                var list = Descendants((Form)view).OfType<TreeListViewEx>().Single();
                // OnColumnClick is protected, so reflection is used to raise the click through the
                // list's own handlers, as a real header click would.
                MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (int column in columns)
                    click.Invoke(list, new object[] { new ColumnClickEventArgs(column) });
                return view.Items.Select(i => i.Value).ToArray();
            }
            finally
            {
                // The view is closed even if the list lookup or a click throws.
                view.CloseForm();
            }
        }

        [Fact]
        public void WorkspaceResultsSortByASortableColumnBothWaysAndFilingSuggestionsKeepTheirOrder()
        {
            Assert.Equal(new[] { "Lease renewal", "Baker estate", "Smith v Jones" }, NamesAfterClicks(WorkspaceSearchView.CreateInstance(), 1));
            // A second click on the same column reverses the order: Smith, Northwind, Acme.
            Assert.Equal(new[] { "Smith v Jones", "Baker estate", "Lease renewal" }, NamesAfterClicks(WorkspaceSearchView.CreateInstance(), 1, 1));
            Assert.Equal(new[] { "Smith v Jones", "Lease renewal", "Baker estate" }, NamesAfterClicks(WorkspaceSearchView.CreateInstance(), 2));
            // The filing suggestion view keeps its insertion order even after a click on the
            // sortable Client column.
            Assert.Equal(new[] { "Smith v Jones", "Lease renewal", "Baker estate" }, NamesAfterClicks(WFilingSuggestionView.CreateInstance(), 1));
        }

        /// <summary>
        /// The work pane of a host connected to the stand-in, whose web application has the
        /// capabilities given, as the only known server: the pane's browser once its page loaded.
        /// </summary>
        private static Control PaneBrowser(StandIn standIn, string capabilities)
        {
            // The file is overwritten on each call, so each pane in a test sees only the
            // capabilities passed to that call.
            File.WriteAllText(Path.Combine(standIn.Data, "capabilities.txt"), capabilities);
            var server = standIn.Session().Server;
            // The servers are copied with ToList before removal, because the collection cannot be
            // changed while it is being enumerated. Removing them leaves this server's
            // capabilities as the only ones that count.
            foreach (IWWeldaVoServer other in WServerMgr.Instance.AllServers.Cast<IWWeldaVoServer>().Where(s => s != server).ToList())
                WServerMgr.Instance.AllServers.Remove(other);
            WBrowserControlFactory.Reset();
            IWWorkPaneUserControl pane = WWorkPaneUserControl.CreateWorkPaneUserControl(server, 300, 400, IntPtr.Zero);
            using (var host = new Form())
            {
                pane.AddToControls(host.Controls);
                host.Show();
                string url = server.RestHostUrl + "/work/dialogs/file-picker/?mode=emm&userId=ann";
                pane.ShowPage(url, server.Token as string);
                // Messages are pumped for up to ten seconds while the page loads. On a timeout the
                // loop ends, and the URL assertion below reports the failure instead of the test
                // hanging.
                for (var clock = Stopwatch.StartNew(); !pane.DocumentLoaded && clock.Elapsed.TotalSeconds < 10;)
                    Application.DoEvents();
                Assert.StartsWith(url, pane.GetURL());
                // The browser is taken before UnInitialize, so the caller can still check its
                // type.
                Control browser = ((Control)pane).Controls[0];
                pane.UnInitialize();
                return browser;
            }
        }

        [Fact]
        public void WorkPaneLoadsOnWebView2UnlessAServerLacksEmbeddedChromiumOrTheSettingForcesIt()
        {
            using (var standIn = new StandIn())
            {
                Assert.IsType<WorkWebView2>(PaneBrowser(standIn, "EmbeddedChromiumEngine\nWorkPaneViolationReporting\n"));
                // Without EmbeddedChromiumEngine, the pane falls back to WDotNetBrowser.
                Assert.IsType<WDotNetBrowser>(PaneBrowser(standIn, "WorkPaneViolationReporting\n"));
                const string client = @"Software\weldaVo\Work\10.0\Client";
                // The DWord value 1 makes the pane use WebView2 even with empty capabilities. The
                // finally block deletes the value so later runs are not affected, but the key
                // itself remains.
                using (var key = Registry.CurrentUser.CreateSubKey(client))
                    key.SetValue("EnableWebView2WorkPane", 1, RegistryValueKind.DWord);
                try
                {
                    Assert.IsType<WorkWebView2>(PaneBrowser(standIn, ""));
                }
                finally
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(client, true))
                        key.DeleteValue("EnableWebView2WorkPane");
                }
            }
        }
    }
}
