/*
 * Opens the web dialogs through the start and closes each one from a WinForms timer. RunAndClose
 * starts a 200 ms timer before calling CommandTests.Run. On each tick the timer scans the open
 * baseWebForm windows and finds the first WebView2 among all nested controls through Descendants.
 * Once that browser's Source is an http or https address, it records the address and closes the
 * form. Tests then check the recorded address, which is null when no form reached a page, and the
 * printed results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using weldaVo.IWInterfaces;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// The web dialogs from the start: each opens over the WebView2 stand-in, navigates to its page
    /// and is closed as a user closes its window.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Runs the start; the first web dialog that shows is closed once its browser has reached a
        /// page. The printed lines, and the address the dialog's browser was at (null: none showed).
        /// </summary>
        internal static Dictionary<string, string> RunAndClose(StandIn standIn, out string address, string progId, params string[] items)
        {
            string seen = null;
            // A System.Windows.Forms.Timer ticks through the thread's message loop, so ticks
            // arrive only while the command pumps messages, as it does while a form is shown.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the forms first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (var form in Application.OpenForms.OfType<iwForms.baseWebForm>().ToList())
                    {
                        var view = Descendants(form).OfType<WebView2>().FirstOrDefault();
                        // "== true" turns the null from a form without a WebView2 into false.
                        // StartsWith("http") accepts http and https addresses but not an address
                        // such as about:blank.
                        if (view?.Source.AbsoluteUri.StartsWith("http") == true)
                        {
                            // If several forms close during one run, seen keeps the address of the
                            // last one.
                            seen = view.Source.AbsoluteUri;
                            form.Close();
                        }
                    }
                };
                timer.Start();
                // The timer is already running when the command starts, so it can close a form the
                // command shows while Run is still blocked.
                var output = CommandTests.Run(standIn, progId, items);
                address = seen;
                return output;
            }
        }

        private static IWCommandExecuteStatus Status(Dictionary<string, string> output) =>
            (IWCommandExecuteStatus)Enum.Parse(typeof(IWCommandExecuteStatus), output["CommandExecuteStatus"]);

        /// <summary>
        /// Depth-first listing: each child control is followed by all of its own descendants.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void FilePickerShowsItsPageAndClosingCancels()
        {
            using (var standIn = new StandIn())
            {
                // The input URL carries mode=open. The page shown must be the StandIn's
                // file-picker path with that mode, and closing gives SelectedActionID -1 and null
                // objects.
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WShowFilePickerFromUrlCmd",
                    "weldaVo.FilePicker.InputUrl=https://picker/?mode=open&title=Open&actions=Open@1", "weldaVo.ParentWindow:ptr=0");
                Assert.StartsWith(standIn.Url + "/api/work/dialogs/file-picker/?", address);
                Assert.Contains("mode=open", address);
                Assert.StartsWith("{ SelectedActionID = -1, SelectedWObjects = (null)", output["weldaVo.FilePicker.FormReturnResults"]);
            }
        }

        [Fact]
        public void OpenWithoutDocumentsShowsTheOpenFormAndClosingCancels()
        {
            using (var standIn = new StandIn())
            {
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WFileOpenCmd");
                Assert.StartsWith(standIn.Url + "/api/work/dialogs/file-picker/?", address);
                Assert.Contains("mode=open", address);
                // Closing the open form returns 1 with a cancelled status.
                Assert.Equal("1", output["Execute returned"]);
                Assert.Equal(IWCommandExecuteStatus.iwCommandExecuteCancelled, Status(output));
            }
        }

        [Fact]
        public void FilePickerOfAnUnknownModeReturnsNoResultBeforeAFormShows()
        {
            using (var standIn = new StandIn())
            {
                // With mode=print no form shows, so the address stays null, Execute returns 1, and
                // the results print as "(null)".
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WShowFilePickerFromUrlCmd",
                    "weldaVo.FilePicker.InputUrl=https://picker/?mode=print", "weldaVo.ParentWindow:ptr=0");
                Assert.Null(address);
                Assert.Equal("1", output["Execute returned"]);
                Assert.Equal("(null)", output["weldaVo.FilePicker.FormReturnResults"]);
            }
        }

        [Fact]
        public void BrowseShowsThePickerInBrowseModeAndClosingCancels()
        {
            using (var standIn = new StandIn())
            {
                // Browse opens the picker with mode=browse. Closing gives IW_COMMAND_CANCELLED,
                // and no SelectedCommand is published.
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WBrowseCmd");
                Assert.Contains("/api/work/dialogs/file-picker/?", address);
                Assert.Contains("mode=browse", address);
                Assert.Equal("1", output["Execute returned"]);
                Assert.Equal(IWCommandExecuteStatus.IW_COMMAND_CANCELLED, Status(output));
                Assert.False(output.ContainsKey("weldaVo.SelectedCommand"));
            }
        }

        [Fact]
        public void PropertiesShowTheDocumentsPageAndClosingChangesNothing()
        {
            using (var standIn = new StandIn())
            {
                // The document's id is the first query parameter of the properties page. Closing
                // returns 0 and publishes no new document path.
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WDocPropertiesCmd", "weldaVo.SelectedWObject=ACTIVE!12.1");
                Assert.StartsWith(standIn.Url + "/api/work/dialogs/document-properties/?id=ACTIVE!12.1&", address);
                Assert.Equal("0", output["Execute returned"]);
                Assert.False(output.ContainsKey("weldaVo.GetNewDocumentPath"));
            }
        }

        [Fact]
        public void VersionsShowTheDocumentsPageAndClosingOpensNothing()
        {
            using (var standIn = new StandIn())
            {
                // The versions page also carries the id first. Closing returns 0 and publishes no
                // selected objects.
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WDocVersionsCmd", "weldaVo.SelectedWObject=ACTIVE!12.2");
                Assert.StartsWith(standIn.Url + "/api/work/dialogs/versions/?id=ACTIVE!12.2&", address);
                Assert.Equal("0", output["Execute returned"]);
                Assert.False(output.ContainsKey("weldaVo.SelectedWObjects"));
            }
        }

        [Fact]
        public void PropertiesOfADocumentTheServerDoesNotHaveShowNoDialog()
        {
            using (var standIn = new StandIn())
            {
                // The server has no ACTIVE!99.1, so no dialog opens. Execute returns 1, yet the
                // status is completed.
                var output = RunAndClose(standIn, out string address, "weldaVo.iwCommands.WDocPropertiesCmd",
                    "weldaVo.SelectedWObject=ACTIVE!99.1", "weldaVo.UnitTest=1");
                Assert.Null(address);
                Assert.Equal("1", output["Execute returned"]);
                Assert.Equal(IWCommandExecuteStatus.iwCmdExecuteStatusCompleted, Status(output));
            }
        }
    }
}
