/*
 * Runs the save, sync, import, unlock and discard commands against a StandIn library, each test
 * with a local document root of its own. LocalCopy puts a version's content both on the server and
 * where the client keeps it, writes the local profile, and can lock the document first. Stored and
 * Profile read the library's .bin and .json files straight from disk to check what each command
 * changed. One test also runs an agent on a pipe, registered for the current user, to see what the
 * commands report to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;
using static Work.Tests.CommandTests;

namespace Work.Tests
{
    /// <summary>
    /// The save family through the start, against the stand-in: local copies are kept in a
    /// document root of each test's own (XDG_DATA_HOME under Mono).
    /// </summary>
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Full class name of the save command, as CommandTests.Run takes it.
        /// </summary>
        private const string Save = "weldaVo.iwCommands.WFileSaveCmd";
        /// <summary>
        /// Passed by most runs; the forms test and the post-exit check-in runs leave it out.
        /// </summary>
        private const string UnitTest = "weldaVo.UnitTest=1";
        /// <summary>
        /// A GUID in "N" format makes the document root unique for each test instance.
        /// </summary>
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "work-save-" + Guid.NewGuid().ToString("N"));
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly StandIn _standIn = new StandIn();

        public SaveTests()
        {
            // Log is used here before XDG_DATA_HOME changes on the next line.
            Log.Debug("the log stays where it is: " + Log.FileName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        }

        public void Dispose()
        {
            // The StandIn is disposed first, then the variable is restored and the local root
            // removed.
            _standIn.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedDataHome);
            if (Directory.Exists(_dataHome))
                Directory.Delete(_dataHome, true);
        }

        /// <summary>
        /// Returns null when the file is missing, so a test can assert that a version such as 12.3
        /// was never created.
        /// </summary>
        private string Stored(string stem, string ext = ".bin")
        {
            string path = Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents", stem + ext);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private JObject Profile(string stem) => JObject.Parse(Stored(stem, ".json"));

        /// <summary>
        /// The version's content on the server and a copy of it where the client keeps it, with
        /// its profile; checked out to ann on this machine when locked.
        /// </summary>
        private string LocalCopy(string id, string content, bool locked = true)
        {
            // id.Substring(7) drops the "ACTIVE!" prefix, which is 7 characters: "ACTIVE!12.2"
            // becomes "12.2", and the content goes to 12.2.bin.
            File.WriteAllText(Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents", id.Substring(7) + ".bin"), content);
            using (var session = _standIn.Session())
            {
                IWDocumentAgent agent = session.Server.RestAgency.DocumentAgent;
                IWDocument doc = agent.GetDocument(new WPartialDocument(id));
                // The path is the one the client uses for this document's local copy, and its
                // content is made equal to the server's.
                string path = WDocumentManager.GetDocumentFullPath(doc, null, false, true);
                File.WriteAllText(path, content);
                // LockDocument returns the locked document, so the profile written next holds the
                // checkout. Unlocked copies keep the document as fetched.
                doc = locked ? agent.LockDocument(doc, path) : doc;
                WDocProfileManager.WriteDocumentProfile(doc, path);
                return path;
            }
        }

        /// <summary>
        /// The file path and UnitTest come first, followed by the test's own items.
        /// </summary>
        private Dictionary<string, string> SaveFile(string path, params string[] items) =>
            Run(_standIn, Save, new[] { "weldaVo.Local.FileFullName=" + path, UnitTest }.Concat(items).ToArray());

        [Fact]
        public void SaveReplacesTheOriginalSkipsAnUnchangedFileMakesANewVersionOrANewDocument()
        {
            string memo = LocalCopy("ACTIVE!12.2", "memo");
            File.WriteAllText(memo, "memo, edited");
            // The edited copy replaces version 2's content. The document stays checked out, and no
            // version 12.3 appears.
            Assert.Equal("0", SaveFile(memo)["Execute returned"]);
            Assert.Equal("memo, edited", Stored("12.2"));
            Assert.Equal("ann", (string)Profile("12.2")["in_use_by"]);
            Assert.Null(Stored("12.3"));

            // The server's content is dated a day back. The assertion below requires it to stay
            // older than an hour, which proves the unchanged file was not uploaded again even
            // though the save reports ACTIVE!12.2 as updated.
            File.SetLastWriteTimeUtc(Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents", "12.2.bin"), DateTime.UtcNow.AddDays(-1));
            Assert.Equal("ACTIVE!12.2", SaveFile(memo)["weldaVo.UpdatedDocument"]);
            Assert.True(File.GetLastWriteTimeUtc(Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents", "12.2.bin")) < DateTime.UtcNow.AddHours(-1));

            File.WriteAllText(memo, "memo, third");
            var output = SaveFile(memo, "weldaVo.Save.SaveDisposition=iwSaveAsNewVersion");
            Assert.Equal("ACTIVE!12.3", output["weldaVo.NewVersion.Document"]);
            Assert.Equal("memo, third", Stored("12.3"));
            // After a new version the local profile points at 12.3, so the next save goes to that
            // version.
            Assert.Equal("ACTIVE!12.3", WDocProfileManager.GetWDocumentFromPath(memo).ID);

            // A copy elsewhere of the file checked out here is saved from the checked-out file,
            // which stays.
            string copy = Path.Combine(Path.GetDirectoryName(memo), "Memo elsewhere");
            File.WriteAllText(memo, "memo, fourth");
            File.WriteAllText(copy, "memo, fourth");
            WDocProfileManager.WriteDocumentProfile(WDocProfileManager.GetWDocumentFromPath(memo), copy);
            Assert.Equal("0", SaveFile(copy)["Execute returned"]);
            Assert.Equal("memo, fourth", File.ReadAllText(memo));

            // Note.txt has no profile, so saving it creates a new document in the destination.
            // Given ACTIVE!30, the new document's workspace_id is expected to be ACTIVE!20.
            string note = Path.Combine(Path.GetDirectoryName(memo), "Note.txt");
            File.WriteAllText(note, "a note");
            output = SaveFile(note, "DestinationObject=ACTIVE!30");
            Assert.Equal("ACTIVE!13.1", output["weldaVo.NewDocument"]);
            Assert.Equal("a note", Stored("13.1"));
            Assert.Equal("ACTIVE!20", (string)Profile("13.1")["workspace_id"]);
            Assert.Equal("ACTIVE!13.1", WDocProfileManager.GetWDocumentFromPath(note).ID);
        }

        [Fact]
        public void SaveStopsOnAnOlderCopyAnotherUsersLockOrAMissingFile()
        {
            // Version 12.1 is older than the current 12.2 and not locked. The save returns 1 and
            // names "#12v1" in the conflict reason.
            string old = LocalCopy("ACTIVE!12.1", "old memo", locked: false);
            File.WriteAllText(old, "old memo, edited");
            var output = SaveFile(old);
            Assert.Equal("1", output["Execute returned"]);
            Assert.Contains("#12v1", output["weldaVo.ConflictReason"]);
            // Even with the conflict ignored, the older copy is not saved, and 12.1's server
            // content stays the same.
            Assert.Equal("1", SaveFile(old, "weldaVo.IgnoreDocumentConflict=true")["Execute returned"]);
            Assert.Equal("old memo", Stored("12.1"));

            string lease = LocalCopy("ACTIVE!3.1", "lease", locked: false);
            File.WriteAllText(lease, "lease, edited");
            // The server profile is edited on disk to show a checkout by another user.
            var profile = Profile("3.1");
            profile["is_checked_out"] = true;
            profile["in_use_by"] = "bob";
            File.WriteAllText(Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents", "3.1.json"), profile.ToString());
            output = SaveFile(lease);
            Assert.Equal("1", output["Execute returned"]);
            Assert.Contains("another user", output["weldaVo.ConflictReason"]);
            // The conflict check on its own, the save given by its number.
            output = Run(_standIn, "weldaVo.iwCommands.WConflictResolutionCmd", "weldaVo.SelectedWObject=ACTIVE!3.1", "weldaVo.SelectedCommand:int=19", UnitTest);
            Assert.Contains("another user", output["weldaVo.ConflictReason"]);
            // Without the conflict check the file goes to a new document, where it is told to go.
            Assert.Equal("-1", SaveFile(lease, "weldaVo.IgnoreDocumentConflict=true")["Execute returned"]);
            Assert.Equal("ACTIVE!13.1", SaveFile(lease, "weldaVo.IgnoreDocumentConflict=true", "DestinationObject=ACTIVE!30")["weldaVo.NewDocument"]);
            Assert.Equal("lease", Stored("3.1"));

            // A path with no file behind it gives -1 and iwMissingContent.
            output = SaveFile(lease + ".gone");
            Assert.Equal("-1", output["Execute returned"]);
            Assert.Equal(IWCommandExecuteStatus.iwMissingContent, (IWCommandExecuteStatus)Enum.Parse(typeof(IWCommandExecuteStatus), output["CommandExecuteStatus"]));
        }

        [Fact]
        public void SaveAndSyncFromFileChecksInOrOnlyReleasesTheDocument()
        {
            string memo = LocalCopy("ACTIVE!12.2", "memo");
            string lease = LocalCopy("ACTIVE!3.1", "lease");
            File.WriteAllText(memo, "memo, synced");
            // memo was edited, so its content is checked in. Afterwards the server profile no
            // longer has is_checked_out.
            Assert.Equal("ACTIVE!12.2", Sync(memo, out int code)["weldaVo.UpdatedDocument"]);
            Assert.Equal(0, code);
            Assert.Equal("memo, synced", Stored("12.2"));
            Assert.Null(Profile("12.2")["is_checked_out"]);
            // lease is unchanged, so the sync only releases the checkout, on the server and in the
            // local profile alike.
            Sync(lease, out code);
            Assert.Equal(0, code);
            Assert.Null(Profile("3.1")["is_checked_out"]);
            Assert.False(WDocProfileManager.GetWDocumentFromPath(lease).IsCheckedOut);
        }

        /// <summary>
        /// Runs the command-line entry, with server, user and password, in --save-sync mode. The
        /// process exit code comes back through code.
        /// </summary>
        private Dictionary<string, string> Sync(string path, out int code) =>
            Run(out code, "--server", _standIn.Url, "--user", "ann", "--password", "secret", "--save-sync", path);

        [Fact]
        public void SaveWithTheFormsAnswersInTheContextImportsANewDocument()
        {
            string brief = Path.Combine(Directory.CreateDirectory(_dataHome).FullName, "Brief.txt");
            File.WriteAllText(brief, "brief");
            // The new document's name and class come from the NewProfile JSON given in the
            // context.
            var output = Run(_standIn, Save, "weldaVo.Local.FileFullName=" + brief, "DestinationObject=ACTIVE!30",
                "weldaVo.Save.NewProfile={\"name\":\"Brief to counsel\",\"class\":\"DOC\"}");
            Assert.Equal("ACTIVE!13.1", output["weldaVo.NewDocument"]);
            Assert.Equal("Brief to counsel", (string)Profile("13.1")["name"]);
            Assert.Equal("DOC", (string)Profile("13.1")["class"]);
        }

        [Fact]
        public void NewVersionAndDocImportUploadALocalFile()
        {
            string file = Path.Combine(Directory.CreateDirectory(_dataHome).FullName, "Lease.txt");
            File.WriteAllText(file, "lease v2");
            // Uploading a local file as a new version of ACTIVE!3.1 gives ACTIVE!3.2. A missing
            // file fails with -1.
            var output = Run(_standIn, "weldaVo.iwCommands.WNewVersionCmd", "weldaVo.OriginalDocument=ACTIVE!3.1", "weldaVo.Local.FileFullName=" + file, UnitTest);
            Assert.Equal("ACTIVE!3.2", output["weldaVo.NewVersion.Document"]);
            Assert.Equal("lease v2", Stored("3.2"));
            Assert.Equal("-1", Run(_standIn, "weldaVo.iwCommands.WNewVersionCmd", "weldaVo.OriginalDocument=ACTIVE!3.1",
                "weldaVo.Local.FileFullName=" + file + ".gone", UnitTest)["Execute returned"]);

            output = Run(_standIn, "weldaVo.iwCommands.WDocImportCmd", "weldaVo.Local.FileFullName=" + file, "DestinationObject=ACTIVE!30", UnitTest);
            Assert.Equal("ACTIVE!13.1", output["weldaVo.NewDocument"]);
            // An import records the destination as parent_id, here ACTIVE!30.
            Assert.Equal("ACTIVE!30", (string)Profile("13.1")["parent_id"]);
            // Without a destination the import fails with -1 and creates no 14.1. The next import
            // therefore gets 14.1.
            output = Run(_standIn, "weldaVo.iwCommands.WDocImportCmd", "weldaVo.Local.FileFullName=" + file, UnitTest);
            Assert.Equal("-1", output["Execute returned"]);
            Assert.Null(Stored("14.1"));
            // The lock option given as a number: the new document stays checked out.
            Run(_standIn, "weldaVo.iwCommands.WDocImportCmd", "weldaVo.Local.FileFullName=" + file, "DestinationObject=ACTIVE!30", "weldaVo.Save.SaveAsOption=1", UnitTest);
            // SaveAsOption=1 keeps the imported document checked out to the session user.
            Assert.Equal("ann", (string)Profile("14.1")["in_use_by"]);
        }

        [Fact]
        public void UnlockAndDiscardReleaseTheCheckout()
        {
            string memo = LocalCopy("ACTIVE!12.2", "memo");
            string lease = LocalCopy("ACTIVE!3.1", "lease");
            // Unlock releases the checkout on the server and in the local profile, and reports the
            // document as updated.
            var output = Run(_standIn, "weldaVo.iwCommands.WUnlockCmd", "weldaVo.SelectedWObject=ACTIVE!12.2", UnitTest);
            Assert.Equal("ACTIVE!12.2", output["weldaVo.UpdatedDocument"]);
            Assert.Null(Profile("12.2")["is_checked_out"]);
            Assert.False(WDocProfileManager.GetWDocumentFromPath(memo).IsCheckedOut);

            // Discard releases 3.1 and deletes its local copy. A second discard then has nothing
            // to release and fails with -1.
            Assert.Equal("0", Run(_standIn, "weldaVo.iwCommands.WFileDiscardCmd", "weldaVo.SelectedWObject=ACTIVE!3.1", UnitTest)["Execute returned"]);
            Assert.Null(Profile("3.1")["is_checked_out"]);
            Assert.False(File.Exists(lease));
            Assert.Equal("-1", Run(_standIn, "weldaVo.iwCommands.WFileDiscardCmd", "weldaVo.SelectedWObject=ACTIVE!3.1", UnitTest)["Execute returned"]);
        }

        [Fact]
        public void SyncCommitsEachCopyKeepsItCheckedOutAndTheAgentHearsOfIt()
        {
            string memo = LocalCopy("ACTIVE!12.2", "memo");
            string lease = LocalCopy("ACTIVE!3.1", "lease");
            File.WriteAllText(memo, "memo, synced");
            File.WriteAllText(lease, "lease, synced");
            // A unique pipe name is written to the agent settings key, so this test's agent
            // doesn't meet one from another run. The value is deleted in finally.
            string pipe = "work-test-" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(WAgentCommunicator.SettingsKey))
                key.SetValue(WAgentCommunicator.AgentPipeNameValue, pipe);
            try
            {
                var agentOutput = new StringWriter();
                // The agent listens on the pipe and writes what it receives to agentOutput until
                // it is disposed.
                using (new WorkAgent.Agent(agentOutput, pipe))
                {
                    // Both copies are uploaded, and 3.1 remains checked out to the session user.
                    var output = Run(_standIn, "weldaVo.iwCommands.WFileSyncCmd", "weldaVo.SelectedWObjects=ACTIVE!12.2,ACTIVE!3.1",
                        "weldaVo.CalledFromIwlnrl=true", UnitTest);
                    Assert.Equal("0", output["Execute returned"]);
                    Assert.Equal("memo, synced", Stored("12.2"));
                    Assert.Equal("lease, synced", Stored("3.1"));
                    Assert.Equal("ann", (string)Profile("3.1")["in_use_by"]);

                    Assert.Equal("0", Run(_standIn, "weldaVo.iwCommands.WPostAppExitCheckinCmd", "weldaVo.Local.FileFullName=" + memo)["Execute returned"]);
                    // Waits up to 50 × 100 ms = 5 s until the agent has written at least two
                    // newlines, which split into three parts.
                    for (int i = 0; i < 50 && agentOutput.ToString().Split('\n').Length < 3; i++)
                        Thread.Sleep(100);
                    string agent = agentOutput.ToString();
                    Assert.Contains("WIPCActivityEnd", agent);
                    Assert.Contains("\"item_id\":\"ACTIVE!12.2\"", agent);
                    Assert.Contains("\"item_id\":\"ACTIVE!3.1\"", agent);
                    Assert.Contains("WIPCNonIntegratedRequest", agent);
                }
                // Once 3.1 is unlocked, the post-exit check-in of its local copy fails with -1.
                Run(_standIn, "weldaVo.iwCommands.WUnlockCmd", "weldaVo.SelectedWObject=ACTIVE!3.1", UnitTest);
                Assert.Equal("-1", Run(_standIn, "weldaVo.iwCommands.WPostAppExitCheckinCmd", "weldaVo.Local.FileFullName=" + lease)["Execute returned"]);
            }
            finally
            {
                // Removes the pipe name value whether or not the test passed.
                using (var key = Registry.CurrentUser.CreateSubKey(WAgentCommunicator.SettingsKey))
                    key.DeleteValue(WAgentCommunicator.AgentPipeNameValue);
            }
        }

        [Fact]
        public void RelateDocumentsLinksThePdfToItsSource()
        {
            using (_standIn.Session())
            {
                var relate = new WRelateDocumentsCmd();
                // Relating succeeds with 0 and adds ACTIVE!3.1 as the first entry in 12.2's
                // related list. An unknown target returns -1.
                Assert.Equal(0, relate.RelateFixedFormatDocument(new WPartialDocument("ACTIVE!12.2"), new WPartialDocument("ACTIVE!3.1")));
                Assert.Equal("ACTIVE!3.1", (string)Profile("12.2")["related"][0]["id"]);
                Assert.Equal(-1, relate.RelateFixedFormatDocument(new WPartialDocument("ACTIVE!12.2"), new WPartialDocument("ACTIVE!99.1")));
            }
        }
    }
}
