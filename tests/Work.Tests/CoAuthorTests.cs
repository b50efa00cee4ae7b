/*
 * Runs the co-authoring commands through WorkToolsHost against a StandIn server. In that server,
 * document ACTIVE!40.1 is written as checked out to a shared online path. Run sets
 * COAUTHOR_STANDIN_NOTIFY for one call and goes through DialogTests.RunAndClose, so any web form a
 * command shows is closed; it always appends UnitTest=1. Status parses the printed status name.
 * WithoutExtension renames the coauthoring folder beside the host assembly for one check and puts
 * it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools.Host;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// The co-authoring commands through the start, with the extension stand-in
    /// (coauthoring/imanextcoauthor.dll) and the server stand-in, where ACTIVE!40.1 is checked out
    /// by ann to a shared online copy.
    /// </summary>
    public class CoAuthorTests
    {
        /// <summary>
        /// items[0] is a class name that gets the weldaVo.iwCommands. prefix; the remaining items
        /// pass through, and UnitTest=1 is added last. The notify value is passed on as given, or
        /// null.
        /// </summary>
        private static Dictionary<string, string> Run(string notify, params string[] items)
        {
            // Environment variables are process-wide, so the value is set only around this one run
            // and cleared in the finally block, where it would otherwise reach later tests.
            Environment.SetEnvironmentVariable("COAUTHOR_STANDIN_NOTIFY", notify);
            try
            {
                using (var standIn = new StandIn())
                {
                    // Writes the document's JSON into the StandIn's data folder under
                    // libraries/ACTIVE/documents. Each Run creates a fresh StandIn, so this is
                    // repeated on every call.
                    File.WriteAllText(Path.Combine(standIn.Data, "libraries", "ACTIVE", "documents", "40.1.json"),
                        "{\"name\":\"Shared memo\",\"is_checked_out\":true,\"in_use_by\":\"ann\",\"checkout_path\":\"https://share.test/ann/memo.docx\"}");
                    // A save form that the check-in's upload shows is closed, as a user closes it.
                    return DialogTests.RunAndClose(standIn, out _, "weldaVo.iwCommands." + items[0], items.Skip(1).Concat(new[] { "weldaVo.UnitTest=1" }).ToArray());
                }
            }
            finally
            {
                // Setting the variable to null removes it from the process environment.
                Environment.SetEnvironmentVariable("COAUTHOR_STANDIN_NOTIFY", null);
            }
        }

        /// <summary>
        /// Enum.Parse throws if the printed name is not a member, and the dictionary lookup throws
        /// if no status line was printed.
        /// </summary>
        private static IWCommandExecuteStatus Status(Dictionary<string, string> output) =>
            (IWCommandExecuteStatus)Enum.Parse(typeof(IWCommandExecuteStatus), output["CommandExecuteStatus"]);

        [Fact]
        public void WorklistRunsTheExtensionWithoutASelectionAndItsActionsRunTheProjectsCommands()
        {
            // The notify value asks for two actions on ACTIVE!40.1, a stop and a revision compare,
            // and both results are checked below.
            var output = Run("CoauthorStop:ACTIVE!40.1,RevisionCompare:ACTIVE!40.1", "WCoAuthorWorklistCmd");
            Assert.Equal("0", output["Execute returned"]);
            // The worklist runs with no selected object; the printed session appears as
            // "(session)".
            Assert.Contains("SelectedIManSession = (session)", output["CoAuthorWorklistCmd.Execute"]);
            // Stopping runs the extension's check-in, which asks where to upload; the form is closed.
            Assert.Equal("ACTIVE!40.1 from " + Path.Combine(Path.GetTempPath(), "imanextcoauthor", "ACTIVE_40.1.txt") + " gave no new document",
                output["CoAuthorCheckinCmd.CheckinAsNewDocument"]);
            // Revisions of a type no Office program compares are not compared.
            Assert.EndsWith("could not be compared", output["CoAuthorWorklistCmd.RevisionCompare"]);
        }

        [Fact]
        public void HistorysShareActionReachesNrlWithTheDocumentsLinkFile()
        {
            // The start as its own program, so that nrl.exe, which the action starts, prints into its output.
            using (var standIn = new StandIn())
            {
                File.WriteAllText(Path.Combine(standIn.Data, "libraries", "ACTIVE", "documents", "40.1.json"),
                    "{\"name\":\"Shared memo\",\"is_checked_out\":true,\"in_use_by\":\"ann\",\"checkout_path\":\"https://share.test/ann/memo.docx\"}");
                // The variable is set on this child process's start info, so only the separate
                // host process sees it, unlike Run, which sets it in the test process.
                var start = standIn.HostProcess("weldaVo.iwCommands.WCoAuthorHistoryCmd", "weldaVo.SelectedWObject=ACTIVE!40.1", "weldaVo.UnitTest=1");
                start.EnvironmentVariables["COAUTHOR_STANDIN_NOTIFY"] = "CoauthorShare";
                string output;
                // ReadToEnd returns only once the child has closed its standard output, so all nrl
                // lines are in the string.
                using (var host = Process.Start(start))
                    output = host.StandardOutput.ReadToEnd();
                Assert.Contains("CoAuthorHistoryCmd.CoauthorShare: ACTIVE!40.1\n", output);
                Assert.Contains("nrl: /imanextcoauthor.coauthorsharecmd /l ", output);
                // The nrl output must carry the StandIn URL's authority, that is its host and
                // port.
                Assert.Contains("nrl: | " + new Uri(standIn.Url).Authority + "\n", output);
                Assert.Contains(":!database:ACTIVE:!document:40,1:", output);
            }
        }

        [Fact]
        public void CheckinIsCancelledWhileTheServerStillHasTheDocumentCoauthored()
        {
            // ACTIVE!40.1 is still marked checked out in its JSON, so the check-in returns -1 with
            // CMDEXESTAT_CANCELLED. ACTIVE!12.2 gets no such file and returns 0.
            var output = Run(null, "WCoAuthorCheckinCmd", "weldaVo.SelectedWObject=ACTIVE!40.1");
            Assert.Equal("-1", output["Execute returned"]);
            Assert.Equal(IWCommandExecuteStatus.CMDEXESTAT_CANCELLED, Status(output));

            output = Run(null, "WCoAuthorCheckinCmd", "weldaVo.SelectedWObject=ACTIVE!12.2");
            Assert.Equal("0", output["Execute returned"]);
        }

        [Fact]
        public void ConnectingCommandsNeedASelectedDocument()
        {
            // Share with a selected document returns 0. Unlock without one returns -1 with a
            // Failed status.
            Assert.Equal("0", Run(null, "WCoAuthorShareCmd", "weldaVo.SelectedWObject=ACTIVE!40.1")["Execute returned"]);
            var output = Run(null, "WCoAuthorUnlockCmd");
            Assert.Equal("-1", output["Execute returned"]);
            Assert.Equal(IWCommandExecuteStatus.Failed, Status(output));
        }

        /// <summary>
        /// Runs the check with the extension's folder moved away.
        /// </summary>
        private static void WithoutExtension(Action check)
        {
            // The folder is found next to the host assembly; CodeBase is a file URI, so it is
            // converted to a local path. Renaming it to ".off" makes the extension unloadable, and
            // the finally block moves it back even when the check throws.
            string folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(WorkToolsHost).Assembly.CodeBase).LocalPath), "coauthoring");
            Directory.Move(folder, folder + ".off");
            try
            {
                check();
            }
            finally
            {
                Directory.Move(folder + ".off", folder);
            }
        }

        [Fact]
        public void AnExtensionThatCannotBeLoadedFailsTheOutlookConnector() => WithoutExtension(() =>
        {
            // Without the extension, the connector fails and publishes no GraphAuthToken.
            var output = Run(null, "WOutlookGraphConnectorCmd", "weldaVo.MailboxID=ann@example.test", "weldaVo.MAPIEntryID=00000000A1B2C3D4");
            Assert.Equal("-1", output["Execute returned"]);
            Assert.Equal(IWCommandExecuteStatus.Failed, Status(output));
            Assert.False(output.ContainsKey("weldaVo.GraphAuthToken"));
        });

        [Fact]
        public void AnExtensionThatCannotBeLoadedFailsTheWorklistAndHistory() => WithoutExtension(() =>
        {
            var output = Run(null, "WCoAuthorWorklistCmd");
            Assert.Equal("-1", output["Execute returned"]);
            // The worklist reports PluginFailed, and the history command also returns -1.
            Assert.Equal(IWCommandExecuteStatus.PluginFailed, Status(output));
            Assert.Equal("-1", Run(null, "WCoAuthorHistoryCmd", "weldaVo.SelectedWObject=ACTIVE!40.1")["Execute returned"]);
        });

        [Fact]
        public void OutlookGraphConnectorMapsTheMailToAGraphIdAndReturnsTheToken()
        {
            // With a mailbox and an entry ID, the connector prints a MailGraphID and a token
            // starting "standin-". The second run has neither item and prints no MailGraphID, but
            // still prints a token.
            var output = Run(null, "WOutlookGraphConnectorCmd", "weldaVo.MailboxID=ann@example.test", "weldaVo.MAPIEntryID=00000000A1B2C3D4");
            Assert.Equal("AAAAAKGyw9Q", output["weldaVo.MailGraphID"]);
            Assert.StartsWith("standin-", output["weldaVo.GraphAuthToken"]);

            output = Run(null, "WOutlookGraphConnectorCmd");
            Assert.False(output.ContainsKey("weldaVo.MailGraphID"));
            Assert.StartsWith("standin-", output["weldaVo.GraphAuthToken"]);
        }
    }
}
