using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;
using static Work.Tests.CommandTests;

namespace Work.Tests
{
    /// <summary>
    /// Documents kept locally: their profiles in the files' alternate streams, offline ids, .nrl
    /// links. Each test gets its own local document root (XDG_DATA_HOME under Mono).
    /// </summary>
    public class LocalDocumentTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named root.
        /// </summary>
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "work-local-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor changes the variable, so Dispose can restore it; a null
        /// value removes the variable again.
        /// </summary>
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public LocalDocumentTests()
        {
            // Runs before XDG_DATA_HOME is redirected; the message records the log file name as it
            // stands at that point.
            Log.Debug("the log stays where it is: " + Log.FileName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        }

        public void Dispose()
        {
            // Restored first, so a failed delete still leaves the environment as it was.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedDataHome);
            // Some tests never create a file, so the folder may not exist.
            if (Directory.Exists(_dataHome))
                Directory.Delete(_dataHome, true);
        }

        // A file in a workspace folder of the document root, with a profile when doc is given.
        private static string LocalFile(string name, WDocument doc = null)
        {
            // CreateDirectory also returns a folder that already exists, so several files can
            // share ACTIVE within one test.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(SysWorkFolder.DocumentRoot, "ACTIVE")).FullName, name);
            File.WriteAllText(path, "content of " + name);
            // Without doc the file has no profile, which is how tests build files that read as no
            // document.
            if (doc != null)
                WDocProfileManager.WriteDocumentProfile(doc, path);
            return path;
        }

        /// <summary>
        /// Every test document has the description "Memo" and extension docx; isVirtual and
        /// virtualId set up the offline cases.
        /// </summary>
        private static WDocument Doc(string id, bool isVirtual = false, string virtualId = null) =>
            new WPartialDocument(id) { Description = "Memo", DocExtension = "docx", IsVirtual = isVirtual, VirtualID = virtualId };

        private static string Nrl(string moniker, bool unicode = false)
        {
            // A random name lets one test create several links without them overwriting each
            // other.
            string path = Path.Combine(Directory.CreateDirectory(SysWorkFolder.DocumentRoot).FullName, Guid.NewGuid().ToString("N") + ".nrl");
            // The layout is the server line, the moniker, then a [Version] section. unicode writes
            // UTF-16 with a byte order mark; otherwise the file is UTF-8 without one.
            File.WriteAllText(path, "127.0.0.1\r\n" + moniker + "\r\n[Version]\r\nLatest=Y\r\n", unicode ? Encoding.Unicode : new UTF8Encoding(false));
            return path;
        }

        [Fact]
        public void DocProfileMgrWritesReadsAndDeletesTheProfileOfALocalFile()
        {
            using var standIn = new StandIn();
            // Both files start with no profile.
            string memo = LocalFile("Memo (12.1).docx"), lease = LocalFile("Lease (3.1).pdf");
            // Each call names the file and the operation; extra inputs such as the selected object
            // are appended.
            Dictionary<string, string> Profile(string file, string op, params string[] more) => Run(standIn, "weldaVo.iwCommands.WDocProfileMgrCmd",
                new[] { "weldaVo.Local.FileFullName=" + file, "weldaVo.ADS.Operation=" + op }.Concat(more).ToArray());
            Assert.Equal("0", Profile(memo, "Write", "weldaVo.SelectedWObject=ACTIVE!12.1")["Execute returned"]);
            Assert.Equal("ACTIVE!12.1", Profile(memo, "Read")["weldaVo.SelectedWObject"]);
            Assert.Equal("Memo to staff", WDocProfileManager.GetWDocumentFromPath(memo).Description);
            Profile(memo, "Delete");
            Assert.False(Profile(memo, "Read").ContainsKey("weldaVo.SelectedWObject"));
            // A file with no profile reads as no document; a missing file or an unknown operation fails.
            Assert.False(Profile(lease, "Read").ContainsKey("weldaVo.SelectedWObject"));
            // The ".gone" path does not exist.
            Assert.Equal("-1", Profile(lease + ".gone", "Read")["Execute returned"]);
            // "Copy" is not one of the operations that succeed above.
            Assert.Equal("-1", Profile(lease, "Copy")["Execute returned"]);
        }

        [Fact]
        public void MakeAsPortableFileTakesAVirtualDocumentOffline()
        {
            using var standIn = new StandIn();
            // A virtual ID equal to the ID marks a new document, as in
            // OfflineIdsTellNewDocumentsFromNewVersions.
            string budget = LocalFile("Budget (13.1).xlsx", Doc("ACTIVE!13.1", true, "ACTIVE!13.1"));
            string memo = LocalFile("Memo (12.1).docx", Doc("ACTIVE!12.1"));
            const string cmd = "weldaVo.iwCommands.WMakeAsPortableFileCmd";
            Assert.Equal("offline!0.0", Run(standIn, cmd, "weldaVo.Local.FileFullName=" + budget)["weldaVo.SelectedWObject"]);
            Assert.Equal(WPortableManager.PortableDocumentType.OfflineNewDocument,
                WPortableManager.GetPortableDocumentType(WDocProfileManager.GetWDocumentFromPath(budget)));
            Assert.Equal("-1", Run(standIn, cmd, "weldaVo.Local.FileFullName=" + memo)["Execute returned"]);
        }

        [Fact]
        public void PortableBrowseListsRecentDocumentsAndWorkspacesOffline()
        {
            using var standIn = new StandIn();
            // Both files get profiles; Notes.txt below gets none and must not appear in the list.
            string older = LocalFile("Memo (12.1).docx", Doc("ACTIVE!12.1")), newer = LocalFile("Lease (3.1).pdf", Doc("ACTIVE!3.1"));
            LocalFile("Notes.txt");
            // Write times are set in the future, Lease later than Memo, so the expected order is
            // Lease first.
            File.SetLastWriteTime(older, DateTime.Now.AddHours(1));
            File.SetLastWriteTime(newer, DateTime.Now.AddHours(2));
            WWorkspaceProfileManager.WriteWorkspaceProfile(new WWorkspace { ID = "ACTIVE!20", Database = "ACTIVE", Name = "Smith v Jones" });
            standIn.Stop();
            const string cmd = "weldaVo.iwCommands.WPortableBrowseCmd";
            Assert.Equal("[ACTIVE!3.1, ACTIVE!12.1]", Run(standIn, cmd, "weldaVo.Browse.ObjectType=1")["weldaVo.SelectedWObjects"]);
            // NumberofItems=1 keeps only the newest document.
            Assert.Equal("[ACTIVE!3.1]", Run(standIn, cmd, "weldaVo.Browse.ObjectType=1", "weldaVo.Browse.NumberofItems=1")["weldaVo.SelectedWObjects"]);
            // The portable workspace for new documents shows while no server is logged in.
            string workspaces = Run(standIn, cmd, "weldaVo.Browse.ObjectType=3")["weldaVo.SelectedWObjects"];
            Assert.Contains("ACTIVE!20", workspaces);
            Assert.Contains("offline!0", workspaces);
        }

        [Fact]
        public void ResolveDocumentLinkFindsTheHighestVersionOfTheMatch()
        {
            using var standIn = new StandIn();
            Func<string, Dictionary<string, string>> search = custom3 => Run(standIn, "weldaVo.iwCommands.WResolveDocumentLinkCmd",
                "weldaVo.Selected.ServerName=" + new Uri(standIn.Url).Authority, "weldaVo.ResolveDocumentLinkMethod=Profile.Search",
                "weldaVo.DocumentProfileSearchDatabase=ACTIVE", "weldaVo.DocumentProfileSearch.CUST3=" + custom3);
            // According to the test name, C1 matches several versions and the highest, 12.2, is
            // returned.
            Assert.Equal("ACTIVE!12.2", search("C1")["weldaVo.SelectedWObject"]);
            Assert.Equal("ACTIVE!3.1", search("C2")["weldaVo.SelectedWObject"]);
            // An unknown document: no match, no selected object.
            var output = search("C9");
            Assert.Equal("-1", output["Execute returned"]);
            Assert.False(output.ContainsKey("weldaVo.SelectedWObject"));
        }

        [Fact]
        public void DownloadNrlGivesTheWebLinkAndTheToken()
        {
            using var standIn = new StandIn();
            const string cmd = "weldaVo.iwCommands.WDownloadNrlDocumentCmd";
            // In the moniker, "12,2" is the document number and version; the link uses "12.2".
            var output = Run(standIn, cmd, "weldaVo.Nrl.FileName=" + Nrl("!nrtdms:0:!session:127.0.0.1:!database:ACTIVE:!document:12,2:"));
            Assert.Equal("https://127.0.0.1/work/link/d/ACTIVE!12.2", output["weldaVo.Return.FileName"]);
            Assert.False(string.IsNullOrEmpty(output["weldaVo.Server.Token"]));
            // A folder moniker "ordinary,77" links to folder 77. This file is written in UTF-16.
            Assert.Equal("https://127.0.0.1/work/link/f/ACTIVE!77",
                Run(standIn, cmd, "weldaVo.Nrl.FileName=" + Nrl("!nrtdms:0:!database:ACTIVE:!folder:ordinary,77:", true))["weldaVo.Return.FileName"]);
            // A malformed moniker gives no link and fails; so does a library no server has.
            var malformed = Run(standIn, cmd, "weldaVo.Nrl.FileName=" + Nrl("!nrtdms:0:!database:ACTIVE:!document:12:"));
            Assert.False(malformed.ContainsKey("weldaVo.Return.FileName"));
            Assert.Equal("-1", malformed["Execute returned"]);
            Assert.Equal("-1", Run(standIn, cmd, "weldaVo.Nrl.FileName=" + Nrl("!nrtdms:0:!database:NOLIB:!document:1,1:"))["Execute returned"]);
        }

        [Fact]
        public void ProfileRoundTripsAndItsBackupRestoresALostStream()
        {
            // The profile is written to the file's alternate stream.
            string memo = LocalFile("Memo (12.2).docx", Doc("ACTIVE!12.2"));
            var read = WDocProfileManager.GetWDocumentFromPath(memo);
            // The ID splits into number 12 and version 2.
            Assert.Equal(new object[] { "ACTIVE!12.2", "Memo", 12L, 2L }, new object[] { read.ID, read.Description, read.DocNum, read.VersionNumber });
            WDocProfileManager.BackupDocumentProfile(memo);
            // Deleting the stream file leaves only the backup made just above.
            File.Delete(WADSManager.GetAlternateStreamName(memo, "weldavo.prf")); // an editor saved the file anew
            // The ID is still read after the stream is gone, from the backup.
            Assert.Equal("ACTIVE!12.2", WDocProfileManager.GetWDocumentFromPath(memo).ID);
            WDocProfileManager.RestoreDocumentProfile(memo, true);
            Assert.True(File.Exists(WADSManager.GetAlternateStreamName(memo, "weldavo.prf")));
            // After the restore, nothing remains under the writable stream name.
            Assert.False(File.Exists(WADSManager.GetWritableAltStreamName(memo, "weldavo.prf")));
            // With the backup gone, a later profile is the one read.
            WDocProfileManager.WriteDocumentProfile(Doc("ACTIVE!12.3"), memo);
            Assert.Equal("ACTIVE!12.3", WDocProfileManager.GetWDocumentFromPath(memo).ID);
            // A profile given as an array of one profile object is read from that object.
            File.WriteAllText(WADSManager.GetAlternateStreamName(memo, "weldavo.prf"), "{\"data\":[{\"id\":\"ACTIVE!12.4\",\"name\":\"Memo\"}]}");
            Assert.Equal("ACTIVE!12.4", WDocProfileManager.GetWDocumentFromPath(memo).ID);
            // No profile, or a file outside the document root: no document.
            Assert.Null(WDocProfileManager.GetWDocumentFromPath(LocalFile("Lease.pdf")));
            string outside = Path.Combine(_dataHome, "Memo copy.docx");
            File.Copy(memo, outside);
            // The copy sits outside the document root, so no profile is read for it.
            Assert.Null(WDocProfileManager.GetWDocumentFromPath(outside));
        }

        [Fact]
        public void NrlParsesFilesAndMonikersAndRefusesMalformedOnes()
        {
            var nrl = new ParseNrl();
            // A UTF-16 file parses; the session element supplies the server.
            Assert.True(nrl.Parse(Nrl("!nrtdms:0:!session:127.0.0.1:!database:ACTIVE:!document:12,2:", true)));
            Assert.Equal(new[] { "127.0.0.1", "ACTIVE", "ACTIVE!12.2" }, new[] { nrl.Server, nrl.Database, nrl.LinkObject.ID });
            Assert.Equal(ParseNrl.NrlType.Document, nrl.LinkType);
            nrl = new ParseNrl();
            // A "page" element is parsed as a workspace.
            Assert.True(nrl.ParseMoniker("!nrtdms:0:!database:ARCHIVE:!page:55:"));
            Assert.Equal(ParseNrl.NrlType.Workspace, nrl.LinkType);
            Assert.Equal("ARCHIVE!55", nrl.LinkObject.ID);
            // A document with no version throws instead of returning false.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ParseNrl().Parse(Nrl("!nrtdms:0:!database:ACTIVE:!document:12:")));
            // A moniker without the leading "!nrtdms" element also throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ParseNrl().ParseMoniker("database:ACTIVE:"));
            Assert.False(new ParseNrl().ParseMoniker(""));
            string tiny = Nrl("");
            // A file holding only one character is too short to parse and gives false.
            File.WriteAllText(tiny, "x");
            Assert.False(new ParseNrl().Parse(tiny));
        }

        /// <summary>
        /// Rows show that an ID without a library yields an empty library and number 0 but keeps
        /// its version, and that "ACTIVE!20", which has no version, yields an empty library and
        /// zeros.
        /// </summary>
        [Theory]
        [InlineData("ACTIVE!12.3", "ACTIVE", 12, 3)]
        [InlineData("12.3", "", 0, 3)]
        [InlineData("ACTIVE!20", "", 0, 0)]
        [InlineData("", "", 0, 0)]
        public void IdsSplitIntoLibraryNumberAndVersion(string id, string db, long num, long ver)
        {
            Assert.Equal(db, WDocProfileManager.GetDBNumVerFromID(id, out long n, out long v));
            Assert.Equal(new[] { num, ver }, new[] { n, v });
            // GetVersionFromID must agree with the version from the full split.
            Assert.Equal(ver, WDocProfileManager.GetVersionFromID(id));
        }

        [Fact]
        public void OfflineIdsTellNewDocumentsFromNewVersions()
        {
            var newDoc = Doc("ACTIVE!13.1", true, "ACTIVE!13.1");
            // The virtual ID differs from the ID, which marks a new version rather than a new
            // document.
            var newVersion = Doc("ACTIVE!12.2", true, "ACTIVE!12.3");
            // Before MakeOffline the type is Unknown.
            Assert.Equal(WPortableManager.PortableDocumentType.Unknown, WPortableManager.GetPortableDocumentType(newDoc));
            Assert.True(newDoc.MakeOffline() && newVersion.MakeOffline());
            // A new document becomes offline!0.0; a new version keeps its number as offline!12.0.
            Assert.Equal(new[] { "offline!0.0", "offline!12.0" }, new[] { newDoc.VirtualID, newVersion.VirtualID });
            Assert.Equal(WPortableManager.PortableDocumentType.OfflineNewDocument, WPortableManager.GetPortableDocumentType(newDoc));
            Assert.Equal(WPortableManager.PortableDocumentType.OfflineNewVersion, WPortableManager.GetPortableDocumentType(newVersion));
            // An offline ID with a nonzero number counts as a new version.
            Assert.Equal(WPortableManager.PortableDocumentType.OfflineNewVersion,
                WPortableManager.GetPortableDocumentType(new WDocument { ID = "offline!42.0", Database = "offline" }));
            Assert.Equal(WPortableManager.PortableDocumentType.OnlineDocument, WPortableManager.GetPortableDocumentType(Doc("ACTIVE!12.1")));
            Assert.False(Doc("ACTIVE!12.1").MakeOffline());
            // "OFFLINE!0" in capitals is still recognised as the portable workspace.
            Assert.True(WPortableManager.IsPortableWorkspace("OFFLINE!0"));
            Assert.False(WPortableManager.IsPortableWorkspace("ACTIVE!20"));
        }
    }
}
