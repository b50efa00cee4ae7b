/*
 * Runs the mail commands end to end by calling the host's Main in this process with a server
 * address, user and password, then checks what it printed and the files in the _standIn data
 * folder. The constructor points XDG_DATA_HOME at a new temp folder, gives ann an e-mail address
 * and seeds three documents: 40.1 as an eml, 12.2 as a docx and 3.1 as a 3000-character pdf. It
 * also deletes mail copy folders left by earlier runs. Dispose undoes the environment change,
 * deletes the folder and clears the registry value that one test sets. One test instead runs the
 * host as its own process and reads its log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using weldaVo.iwObjects;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// The mail commands from the start, on the Outlook stand-in (stubs/Office), against the
    /// stand-in server with an e-mail (40.1), content for its documents and ann's e-mail address.
    /// Each test gets its own local document root (XDG_DATA_HOME under Mono).
    /// </summary>
    public class MailTests : IDisposable
    {
        /// <summary>
        /// Key under HKCU where the insert command stores its chosen mode in the value
        /// InsertDocCmd.
        /// </summary>
        private const string InsertDocCmdKey = @"Software\weldaVo\Work\10.0\Client\";
        /// <summary>
        /// One test sets MaximumAttachmentSize here. Dispose deletes it with throwOnMissingValue
        /// false, so tests that never set it don't fail.
        /// </summary>
        private const string OutlookPreferences = @"Software\Microsoft\Office\16.0\Outlook\Preferences";
        /// <summary>
        /// A GUID name gives each test an empty root, since xUnit creates a new instance for every
        /// test.
        /// </summary>
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "work-mail-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor changes the variable so Dispose can restore it. A null value
        /// makes SetEnvironmentVariable remove the variable.
        /// </summary>
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly StandIn _standIn = new StandIn();

        public MailTests()
        {
            // This must happen before any Start, because the host's local data lives under this
            // folder; the separate-process test finds its log at _dataHome/weldaVo/Work/Logs.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            // Replaces the users file with a single line, so only ann logs on and has an address.
            // Reply-all and the copy-reading check depend on that address.
            File.WriteAllText(Path.Combine(_standIn.Data, "users.txt"), "ann secret Ann Smith <ann@example.com>\n");
            // Each version has a .json with name and extension and a .bin with content. Only 40.1
            // has the extension eml, which lets the reply test expect 12.2 to be skipped.
            File.WriteAllText(Path.Combine(Docs, "40.1.json"), "{\"name\":\"Budget\",\"extension\":\"eml\"}");
            File.WriteAllText(Path.Combine(Docs, "40.1.bin"), "From: Carl <carl@client.example>\nTo: Ann <ann@example.com>\nCc: Bob <bob@example.com>\nSubject: Budget\n\nIs it final?\n");
            File.WriteAllText(Path.Combine(Docs, "12.2.json"), "{\"name\":\"Memo\",\"extension\":\"docx\"}");
            File.WriteAllText(Path.Combine(Docs, "12.2.bin"), "memo");
            File.WriteAllText(Path.Combine(Docs, "3.1.json"), "{\"name\":\"Plans\",\"extension\":\"pdf\"}");
            File.WriteAllText(Path.Combine(Docs, "3.1.bin"), new string('p', 3000));
            // Mail copies go to the shared temp folder weldaVo/Mail/<id>, not under _dataHome, so
            // copies left by other tests or runs are removed first.
            foreach (string id in new[] { "ACTIVE!12.2", "ACTIVE!3.1" })
            {
                string mailFolder = Path.Combine(Path.GetTempPath(), "weldaVo", "Mail", id);
                if (Directory.Exists(mailFolder))
                    Directory.Delete(mailFolder, true);
            }
        }

        public void Dispose()
        {
            // Stops the server before the process environment and the folders are restored.
            _standIn.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedDataHome);
            if (Directory.Exists(_dataHome))
                Directory.Delete(_dataHome, true);
            using (var key = Registry.CurrentUser.CreateSubKey(OutlookPreferences))
                key.DeleteValue("MaximumAttachmentSize", false);
        }

        /// <summary>
        /// Versions are stored here as &lt;number&gt;.&lt;version&gt;.json and .bin, for example
        /// 12.2.json.
        /// </summary>
        private string Docs => Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents");

        /// <summary>
        /// Runs the start; all it printed.
        /// </summary>
        private string Start(string progId, params string[] items)
        {
            // Main prints to the console, so output is captured here. The finally block restores
            // Console.Out even if Main throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // Logon options come first, then the command, then the items: Start("X", "a=1") passes
            // --server url --user ann --password secret X a=1.
            try { weldaVo.Work.Tools.Host.WorkToolsHost.Main(new[] { "--server", _standIn.Url, "--user", "ann", "--password", "secret", progId }.Concat(items).ToArray()); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// Splits on '\n' only and keeps only lines that begin with the displayed-mail marker. An
        /// empty array means no mail was shown.
        /// </summary>
        private static string[] Mails(string output) => output.Split('\n').Where(l => l.StartsWith("Outlook: mail displayed")).ToArray();

        /// <summary>
        /// For the version "40.1" this reads 40.1.history.json.
        /// </summary>
        private string History(string version) => File.ReadAllText(Path.Combine(Docs, version + ".history.json"));

        [Fact]
        public void ReplyAnswersEachEmailAndSkipsADocumentThatIsNoEmail()
        {
            // Two documents are selected but only 40.1 is an e-mail, so exactly one mail is
            // expected.
            string output = Start("weldaVo.iwCommands.WReplyCmd", "weldaVo.SelectedWObjects=ACTIVE!40.1,ACTIVE!12.2", "weldaVo.UnitTest=1");
            string mail = Assert.Single(Mails(output));
            Assert.Contains("subject \"RE: Budget\"; recipients \"Carl <carl@client.example>\"", mail);
            Assert.Contains("-----Original Message-----", mail);
            Assert.Contains("Execute returned: 0", output);
            Assert.Contains("\"activity_code\": 4", History("40.1"));
            // The e-mail is fetched, not left checked out.
            Assert.DoesNotContain("is_checked_out", File.ReadAllText(Path.Combine(Docs, "40.1.json")));
        }

        [Fact]
        public void ReplyAllAnswersEveryoneAndRecordsTheLinkHistory()
        {
            string mail = Assert.Single(Mails(Start("weldaVo.iwCommands.WReplyAllCmd", "weldaVo.SelectedWObjects=ACTIVE!40.1", "weldaVo.UnitTest=1")));
            // Recipients are listed as sender, then To, then Cc entries marked (cc).
            Assert.Contains("recipients \"Carl <carl@client.example>; Ann <ann@example.com>; Bob <bob@example.com> (cc)\"", mail);
            Assert.Contains("\"activity_code\": 6", History("40.1"));
        }

        [Fact]
        public void ForwardRecordsTheMailHistoryAndDoesNothingWithoutSelection()
        {
            string mail = Assert.Single(Mails(Start("weldaVo.iwCommands.WForwardCmd", "weldaVo.SelectedWObject=ACTIVE!40.1", "weldaVo.UnitTest=1")));
            Assert.Contains("subject \"FW: Budget\"; recipients \"\"", mail);
            Assert.Contains("\"activity_code\": 3", History("40.1"));

            // With no selected object the command cancels and shows no mail.
            string output = Start("weldaVo.iwCommands.WForwardCmd", "weldaVo.UnitTest=1");
            Assert.Empty(Mails(output));
            Assert.Contains("CommandExecuteStatus: iwCommandExecuteCancelled", output);
        }

        [Fact]
        public void SendCopyAttachesCopiesThatKnowTheirDocumentAndSender()
        {
            // Attachments are named "Name (version).extension" and their sizes match the seeded
            // contents, 4 and 3000.
            string mail = Assert.Single(Mails(Start("weldaVo.iwCommands.WSendCopyCmd", "weldaVo.SelectedWObjects=ACTIVE!12.2,ACTIVE!3.1")));
            Assert.Contains("attachments [\"Memo (12.2).docx\" (4 bytes), \"Plans (3.1).pdf\" (3000 bytes)]", mail);
            string copy = Path.Combine(Path.GetTempPath(), "weldaVo", "Mail", "ACTIVE!12.2", "Memo (12.2).docx");
            // The copy carries its document id, which can be read back using ann's address.
            Assert.Equal("ACTIVE!12.2", WMailDocument.ReadMailFileWProperties(copy, "ann@example.com").DocumentId);

            // Without a selection this command reports InvalidContextItem, while forward reports
            // cancelled.
            Assert.Contains("CommandExecuteStatus: InvalidContextItem", Start("weldaVo.iwCommands.WSendCopyCmd"));
        }

        [Fact]
        public void InsertDocumentAddsLinksAndCopiesKeepsTheModeAndRecordsHistory()
        {
            // Mode 2 attaches both a link file (.nrl) and a copy, and the mode is saved to the
            // registry.
            string output = Start("weldaVo.iwCommands.WInsertDocumentCmd", "CurrentItem=mail", "CurrentItem.Subject=Offer",
                "weldaVo.SelectedWObjects=ACTIVE!12.2", "weldaVo.SelectedCommand=2");
            Assert.Contains("CurrentItem = Outlook mail; subject \"Offer\"", output);
            Assert.Contains("attachments [\"Memo (12.2).nrl\" (", output);
            Assert.Contains("\"Memo (12.2).docx\" (4 bytes)]; links [\"Memo.docx\" -> \"" + _standIn.Url + "/work/link/d/ACTIVE!12.2\"]", output);
            using (var key = Registry.CurrentUser.OpenSubKey(InsertDocCmdKey))
                Assert.Equal(2, key.GetValue("InsertDocCmd"));
            Assert.Contains("Attached to an email as a link and a copy.", History("12.2"));
            // Links to two documents, one of an unlisted extension, each on its own line.
            File.WriteAllText(Path.Combine(Docs, "44.1.json"), "{\"name\":\"Data\",\"extension\":\"XYZ\"}");
            File.WriteAllText(Path.Combine(Docs, "44.1.bin"), "data");
            // Mode 1 only puts link names in the body, each followed by a newline, including the
            // XYZ extension.
            output = Start("weldaVo.iwCommands.WInsertDocumentCmd", "CurrentItem=mail", "weldaVo.SelectedWObjects=ACTIVE!12.2,ACTIVE!44.1", "weldaVo.SelectedCommand=1");
            Assert.Contains("body \"Memo.docx\\nData.XYZ\\n\"", output);
        }

        [Fact]
        public void InsertDocumentHandsTheConfiguredTypeFiltersToItsPicker()
        {
            // The options are read once a process, so the start runs as its own program with its own
            // configuration folder; the picker's address is in its log.
            string config = Directory.CreateDirectory(Path.Combine(_dataHome, "config", "weldaVo", "Work", "Configs")).FullName;
            // Two filters and a default selection of 1; the picker address must carry both.
            File.WriteAllText(Path.Combine(config, "imWorkOptions.xml"), "<options><outlook><InsertAttachmentDocumentFilter>" +
                "<WDocumentTypeFilter><Name>Word</Name><Types>*.docx;*.doc</Types></WDocumentTypeFilter><WDocumentTypeFilter><Name>PDF</Name><Types>*.pdf</Types></WDocumentTypeFilter>" +
                "</InsertAttachmentDocumentFilter><InsertAttachmentDocumentFilterDefaultSelection>1</InsertAttachmentDocumentFilterDefaultSelection></outlook></options>");
            // A separate process is needed because options are read once per process;
            // XDG_CONFIG_HOME points it at this test's config folder.
            var start = _standIn.HostProcess("weldaVo.iwCommands.WInsertDocumentCmd", "CurrentItem=mail");
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_dataHome, "config");
            // The child inherits XDG_DATA_HOME from this process, so its log is written under
            // _dataHome.
            string log = Path.Combine(_dataHome, "weldaVo", "Work", "Logs", "Work.log"), address = null;
            using (var host = Process.Start(start))
            {
                // Polls every 200 ms for at most 150 tries, about 30 seconds, and stops at the
                // first "Navigating to url:" line or when the host exits.
                for (int i = 0; i < 150 && address == null && !host.HasExited; i++, Thread.Sleep(200))
                    address = File.Exists(log) ? File.ReadAllLines(log).FirstOrDefault(l => l.Contains("Navigating to url:")) : null;
                // The picker keeps the host running, so it is killed once the address is read.
                host.Kill();
            }
            Assert.Contains("/api/work/dialogs/file-picker/?", address);
            // Percent-encoded: %7C is '|', %3B is ';' and %24 is '$'. Each filter is written as
            // name|types, and filters are joined by '$'.
            Assert.Contains("&typefilters=Word%7C*.docx%3B*.doc%24PDF%7C*.pdf&", address);
            Assert.Contains("&dfindex=1&", address);
        }

        [Fact]
        public void InsertDocumentKeepsAFileTooLargeForTheMailbox()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(OutlookPreferences))
                key.SetValue("MaximumAttachmentSize", 2);
            string output = Start("weldaVo.iwCommands.WInsertDocumentCmd", "CurrentItem=mail", "ActiveInlineResponseWordEditor=1",
                "IsSecureSendEnabled:bool=true", "weldaVo.SelectedWObjects=ACTIVE!12.2,ACTIVE!3.1", "weldaVo.SelectedCommand=0");
            Assert.Contains("attachments [\"Memo (12.2).docx\" (4 bytes)]", output);
            Assert.Contains("AttachLargeFiles = [" + Path.Combine(Path.GetTempPath(), "weldaVo", "Mail", "ACTIVE!3.1", "Plans (3.1).pdf") + "]", output);
        }

        [Fact]
        public void MailedFileOpensTheLatestVersionOfTheTaggedDocumentForEditing()
        {
            // Sending a copy writes the tagged file that the mailed-file command reads next.
            Start("weldaVo.iwCommands.WSendCopyCmd", "weldaVo.SelectedWObject=ACTIVE!3.1");
            string copy = Path.Combine(Path.GetTempPath(), "weldaVo", "Mail", "ACTIVE!3.1", "Plans (3.1).pdf");
            // Adding 3.2 lets AlwaysLatestVersion pick it instead of the tagged 3.1.
            File.WriteAllText(Path.Combine(Docs, "3.2.json"), "{\"name\":\"Plans\",\"extension\":\"pdf\"}");
            File.WriteAllText(Path.Combine(Docs, "3.2.bin"), "plans, signed");
            string output = Start("weldaVo.iwCommands.WMailedFileCmd", "weldaVo.MailedDcoumentProperties=" + copy, "weldaVo.AlwaysLatestVersion=true", "weldaVo.UnitTest=1");
            Assert.Contains("Execute returned: 0", output);
            Assert.Contains("weldaVo.SelectedWObjects = [ACTIVE!3.2]", output);
            // Opening for editing marks the chosen version as in use by ann.
            Assert.Contains("\"in_use_by\": \"ann\"", File.ReadAllText(Path.Combine(Docs, "3.2.json")));

            Assert.Contains("CommandExecuteStatus: InvalidContextItem", Start("weldaVo.iwCommands.WMailedFileCmd", "weldaVo.UnitTest=1"));
        }

        [Fact]
        public void SaveAttachmentAsVersionFindsTheDocumentByItsTagElseShowsTheBrowseForm()
        {
            Start("weldaVo.iwCommands.WSendCopyCmd", "weldaVo.SelectedWObject=ACTIVE!3.1");
            string copy = Path.Combine(Path.GetTempPath(), "weldaVo", "Mail", "ACTIVE!3.1", "Plans (3.1).pdf");
            string attachment = Path.Combine(Directory.CreateDirectory(_dataHome).FullName, "Plans.pdf");
            File.Copy(copy, attachment);
            // Copies the tag, stored under the file name with ":weldavo.mail" appended, along with
            // the content.
            File.Copy(copy + ":weldavo.mail", attachment + ":weldavo.mail");
            // Changes the content so the new version can be recognized by its ending.
            File.AppendAllText(attachment, " signed");
            string output = Start("weldaVo.iwCommands.WSaveAttAsVersionCmd", "weldaVo.Local.FileFullName=" + attachment,
                "weldaVo.Save.NewProfile=ACTIVE!3.1", "weldaVo.UnitTest=1");
            Assert.Contains("weldaVo.NewVersion.Document = ACTIVE!3.2", output);
            Assert.EndsWith(" signed", File.ReadAllText(Path.Combine(Docs, "3.2.bin")));
            // Saving removes the tag, so the second run below has no tag to find.
            Assert.False(File.Exists(attachment + ":weldavo.mail"));

            // Without the tag the browse form asks for the document; closing it makes no version.
            bool shown = false;
            // A Windows Forms timer raises Tick only while this thread pumps messages, such as
            // while the browse form is shown.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot first, because closing a form changes OpenForms
                    // during the loop.
                    foreach (var form in System.Windows.Forms.Application.OpenForms.OfType<iwForms.baseWebForm>().ToList())
                    {
                        shown = true;
                        form.Close();
                    }
                };
                timer.Start();
                output = Start("weldaVo.iwCommands.WSaveAttAsVersionCmd", "weldaVo.Local.FileFullName=" + attachment,
                    "weldaVo.Save.NewProfile=ACTIVE!3.1", "weldaVo.UnitTest=1");
            }
            Assert.True(shown);
            // Closing the form gives -1 and creates no version 3.3.
            Assert.Contains("Execute returned: -1", output);
            Assert.False(File.Exists(Path.Combine(Docs, "3.3.json")));
        }

        [Fact]
        public void DragAndDropEndsInItsOwnHandlingWithoutTheAddinWindow()
        {
            string output = Start("weldaVo.iwCommands.WDragAndDropEmailAttachmentCmd", "weldaVo.SelectedWObjects=ACTIVE!12.2,ACTIVE!40.1");
            // Execute returns 0 even though the command's own status reports failure; the test
            // checks both.
            Assert.Contains("Execute returned: 0", output);
            Assert.Contains("CommandExecuteStatus: iwCommandExecuteFailed", output);
        }
    }
}
