/*
 * Runs the listing and audit commands through CommandTests.Run, each test on a fresh StandIn
 * disposed at the end. The listing tests read back the ReturnedObjects output as a bracketed,
 * comma-separated id list. The audit tests open a session and read the version's history through
 * the document agent.
 */
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// The user's lists (WRequestOnlineObjectsCmd) and the audit trail (WDocAuditCmd) through the
    /// start, against the stand-in's data (see StandIn).
    /// </summary>
    public class OnlineObjectsTests
    {
        /// <summary>
        /// Full type names, since CommandTests.Run here takes the command's full class name.
        /// </summary>
        private const string Request = "weldaVo.iwCommands.WRequestOnlineObjectsCmd";
        private const string Audit = "weldaVo.iwCommands.WDocAuditCmd";

        /// <summary>
        /// Returns only ReturnedObjects, for example "[ACTIVE!7.1, ACTIVE!30]".
        /// </summary>
        private static string Listed(StandIn standIn, params string[] items) =>
            CommandTests.Run(standIn, Request, items)["ReturnedObjects"];

        [Fact]
        public void RequestOnlineObjectsListsTheUsersObjectsByType()
        {
            using (var standIn = new StandIn())
            {
                Assert.Equal("[ACTIVE!7.1]", Listed(standIn, "weldaVo.Browse.ObjectType=1", "weldaVo.Browse.NumberofDays=7"));
                Assert.Equal("[ACTIVE!7.1]", Listed(standIn, "weldaVo.Browse.ObjectType=2"));
                Assert.Equal("[ACTIVE!20]", Listed(standIn, "weldaVo.Browse.ObjectType=3"));
                Assert.Equal("[ACTIVE!30]", Listed(standIn, "weldaVo.Browse.ObjectType=4"));
                Assert.Equal("[ACTIVE!20]", Listed(standIn, "weldaVo.Browse.ObjectType=7"));
                // Type 8 returns two objects. Offset=1 on the next line drops the first, leaving
                // "[ACTIVE!30]".
                Assert.Equal("[ACTIVE!7.1, ACTIVE!30]", Listed(standIn, "weldaVo.Browse.ObjectType=8"));
                Assert.Equal("[ACTIVE!30]", Listed(standIn, "weldaVo.Browse.ObjectType=8", "weldaVo.Browse.Offset=1"));
                // Type 5 returns the object given as SelectedWObject.
                Assert.Equal("[ACTIVE!12.2]", Listed(standIn, "weldaVo.Browse.ObjectType=5", "weldaVo.SelectedWObject=ACTIVE!12.2"));
            }
        }

        [Fact]
        public void RequestOnlineObjectsFailsForAnUnknownDocumentOrNoType()
        {
            using (var standIn = new StandIn())
            {
                // ACTIVE!99.1 does not exist in the library, so the status reports that a failure
                // was shown to the user.
                var output = CommandTests.Run(standIn, Request, "weldaVo.Browse.ObjectType=5", "weldaVo.SelectedWObject=ACTIVE!99.1");
                Assert.Equal(IWCommandExecuteStatus.IW_COMMAND_STATUS_FAILURE_UI_DISPLAYED, Status(output));
                // A null ReturnedObjects comes back as the text "(null)".
                Assert.Equal("(null)", output["ReturnedObjects"]);

                // With no items at all the command returns -1 and lists nothing.
                output = CommandTests.Run(standIn, Request);
                Assert.Equal("-1", output["Execute returned"]);
                Assert.Equal("(null)", output["ReturnedObjects"]);
            }
        }

        [Fact]
        public void DocAuditWritesTheEntryToTheVersionsHistory()
        {
            using (var standIn = new StandIn())
            {
                // The ":int" suffix on the item name marks its value as an integer. Pages and
                // comments are passed as plain strings.
                var output = CommandTests.Run(standIn, Audit, "weldaVo.SelectedWObject=ACTIVE!12.2", "weldaVo.AuditTrailType:int=2",
                    "weldaVo.AuditPrintedPages=3", "weldaVo.AuditComments=for the hearing", "weldaVo.UnitTest=1");
                Assert.Equal("0", output["Execute returned"]);
                // A new session reads the history back from the library the command wrote to.
                using (var session = standIn.Session())
                {
                    var agent = session.Server.RestAgency.DocumentAgent;
                    // Assert.Single also checks that the audit wrote exactly one entry.
                    var entry = Assert.Single(agent.GetDocumentHistory(new WPartialDocument("ACTIVE!12.2")));
                    // The test expects audit type 2 to be recorded as DOC_HISTORY_PRINT.
                    Assert.Equal(IWDocumentHistoryType.DOC_HISTORY_PRINT, entry.activity_code);
                    Assert.Equal(3, entry.pages_printed);
                    Assert.Equal("for the hearing", entry.comments);
                    // History is kept per version: 12.1 of the same document has no entries.
                    Assert.Empty(agent.GetDocumentHistory(new WPartialDocument("ACTIVE!12.1")));
                }
            }
        }

        [Fact]
        public void DocAuditWritesNothingWithoutATypeOrForAnUnknownDocument()
        {
            using (var standIn = new StandIn())
            {
                // Without AuditTrailType the command is not executable and returns -1.
                var output = CommandTests.Run(standIn, Audit, "weldaVo.SelectedWObject=ACTIVE!12.2", "weldaVo.UnitTest=1");
                Assert.Equal("-1", output["Execute returned"]);
                Assert.Equal(IWCommandExecuteStatus.iwCmdNotExecutable, Status(output));

                // With a type but an unknown document it also fails, and the next check confirms
                // no entry went to ACTIVE!12.2 either.
                output = CommandTests.Run(standIn, Audit, "weldaVo.SelectedWObject=ACTIVE!99.1", "weldaVo.AuditTrailType:int=1", "weldaVo.UnitTest=1");
                Assert.Equal("-1", output["Execute returned"]);
                using (var session = standIn.Session())
                    Assert.Empty(session.Server.RestAgency.DocumentAgent.GetDocumentHistory(new WPartialDocument("ACTIVE!12.2")));
            }
        }

        /// <summary>
        /// Maps the status name in the output back to the enum; Enum.Parse throws on a name the
        /// enum lacks.
        /// </summary>
        private static IWCommandExecuteStatus Status(Dictionary<string, string> output) =>
            (IWCommandExecuteStatus)System.Enum.Parse(typeof(IWCommandExecuteStatus), output["CommandExecuteStatus"]);
    }
}
