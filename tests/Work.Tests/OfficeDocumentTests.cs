/*
 * Runs the document commands against a StandIn library and a local document root of each test's
 * own, using Word and Excel as registered in HKCR. The constructor sets XDG_DATA_HOME, adds the
 * .docx and .xlsx class keys, and writes five profile and content pairs into the library. Dispose
 * undoes each of these. The tests then run a command by its short class name through Run and check
 * its output dictionary, the files it produced, or the alternate stream it changed. Docx builds
 * the minimal Word packages the footer test needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Xunit;
using static Work.Tests.CommandTests;

namespace Work.Tests
{
    /// <summary>
    /// The document commands on the Office stand-in: Word and Excel take .docx and .xlsx (HKCR,
    /// as Windows registers them), the versions picked are kept (the native picker's option),
    /// and each test gets its own local document root and documents on the server stand-in.
    /// </summary>
    public class OfficeDocumentTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives 32 hex digits with no hyphens, so every instance gets a fresh
        /// directory. xUnit builds one instance per test, so no two tests share local copies.
        /// </summary>
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "work-office-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// May be null. Dispose passes it back to SetEnvironmentVariable, and a null value removes
        /// the variable again.
        /// </summary>
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Built per instance, so each test starts from the library the constructor writes below.
        /// </summary>
        private readonly StandIn _standIn = new StandIn();

        public OfficeDocumentTests()
        {
            // Set first, before any command runs, so every local path the commands derive lands
            // under _dataHome.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            // Each tuple gives an extension, the ProgID its default value names, and the program
            // its verbs call.
            foreach (var (extension, type, program) in new[] { (".docx", "Word.Document.12", "WINWORD.EXE"), (".xlsx", "Excel.Sheet.12", "EXCEL.EXE") })
            {
                // The empty value name is the key's default value, which maps the extension to the
                // ProgID.
                Registry.ClassesRoot.CreateSubKey(extension).SetValue("", type);
                // Both an open and a print verb are registered. Each command is the quoted program
                // path followed by the quoted "%1" file placeholder. This is why the print test
                // expects the Word and Excel output to end in a quoted file path.
                foreach (string verb in new[] { "open", "print" })
                    Registry.ClassesRoot.CreateSubKey($@"{type}\shell\{verb}\command").SetValue("", $"\"C:\\Office\\{program}\" \"%1\"");
            }
            // The library needs a user for the session to sign in as.
            File.WriteAllText(Path.Combine(_standIn.Data, "users.txt"), "ann secret Ann Smith <ann@example.com>\n");
            string docs = Path.Combine(_standIn.Data, "libraries", "ACTIVE", "documents");
            foreach (var (id, profile) in new[] { ("41.1", "Brief\",\"extension\":\"docx"), ("41.2", "Brief\",\"extension\":\"docx"),
                ("42.1", "Budget\",\"extension\":\"xlsx"), ("43.1", "Notes\",\"extension\":\"txt"), ("44.1", "Run\",\"extension\":\"bat") })
            {
                File.WriteAllText(Path.Combine(docs, id + ".json"), "{\"name\":\"" + profile + "\"}");
                // Each version's content sits next to its profile as id.bin.
                File.WriteAllText(Path.Combine(docs, id + ".bin"), "content of " + id);
            }
        }

        /// <summary>
        /// Removes what the constructor added, so registry and environment changes don't leak into
        /// other test classes in the same process.
        /// </summary>
        public void Dispose()
        {
            // Deleting the ProgID trees also removes the shell\open and shell\print keys under
            // them. Passing false keeps a key that is already gone from throwing.
            foreach (string key in new[] { ".docx", "Word.Document.12", ".xlsx", "Excel.Sheet.12" })
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedDataHome);
            _standIn.Dispose();
            // Some tests never create _dataHome, so it is only deleted when present.
            if (Directory.Exists(_dataHome))
                Directory.Delete(_dataHome, true);
        }

        /// <summary>
        /// Prefixes the command namespace, so each test names just the command class.
        /// </summary>
        private Dictionary<string, string> Run(string command, params string[] items) =>
            CommandTests.Run(_standIn, "weldaVo.iwCommands." + command, items);

        // A Word file with a footer (footered) or without one.
        private static string Docx(string path, bool footered)
        {
            // The WordprocessingML namespace declaration, shared by the document part and the
            // footer part.
            const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
            // Create mode opens the file as new, so each call needs a path that does not exist
            // yet.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The writer is disposed before the next part is added, because a ZipArchive in
                // Create mode allows only one entry to be open for writing at a time.
                void Part(string name, string xml)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(xml);
                }
                // Content types, the main document and its relationships are the smallest part set
                // the test builds as a Word package.
                Part("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>");
                Part("word/document.xml", $"<w:document {W}><w:body><w:p/></w:body></w:document>");
                Part("word/_rels/document.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"/>");
                // Only the footered variant gets word/footer1.xml. The second case in
                // UpdateFooterWritesTheDocumentNameIntoTheFooter depends on its absence.
                if (footered)
                    Part("word/footer1.xml", $"<w:ftr {W}><w:p><w:r><w:t>old footer</w:t></w:r></w:p></w:ftr>");
            }
            // Returns the path so a caller can build the file and pass it in one expression.
            return path;
        }

        [Fact]
        public void DocCompareTakesTheOlderVersionAsTheOriginalInWord()
        {
            // The versions are selected newest first, yet the regex expects 41.1 as the original,
            // so the version number decides the roles, not the selection order. The param value
            // holds comma-separated Key:Value pairs; Granularity:CharLevel is expected back as
            // wdGranularityCharLevel.
            var output = Run("WDocCompareCmd", "weldaVo.SelectedWObjects=ACTIVE!41.2,ACTIVE!41.1", "weldaVo.UnitTest=1", "weldaVo.Command.CustomProperties.param=Granularity:CharLevel,RevisedAuthor:Ann");
            Assert.Equal("0", output["Execute returned"]);
            // File names are built as "profile name (version id).extension", so Brief and 41.1
            // give "Brief (41.1).docx".
            Assert.Matches(@"^compared "".*Brief \(41\.1\)\.docx"" \(original\) with "".*Brief \(41\.2\)\.docx"" \(revised\); wdCompareDestinationNew, wdGranularityCharLevel,.* revised author ""Ann""", output["Word"]);
            // One document, or a file type no Office application compares, fails.
            Assert.Equal("-1", Run("WDocCompareCmd", "weldaVo.SelectedWObject=ACTIVE!41.2", "weldaVo.UnitTest=1")["Execute returned"]);
            // A .txt beside a .docx fails, and the missing "Word" key shows Word was never called.
            output = Run("WDocCompareCmd", "weldaVo.SelectedWObjects=ACTIVE!43.1,ACTIVE!41.2", "weldaVo.UnitTest=1");
            Assert.Equal("-1", output["Execute returned"]);
            Assert.False(output.ContainsKey("Word"));
        }

        [Fact]
        public void CoauthoringRevisionCompareComparesInTheProgramOfTheDocumentsType()
        {
            // Environment variables are process-wide, so the value is set only around this run and
            // cleared in finally.
            Environment.SetEnvironmentVariable("COAUTHOR_STANDIN_NOTIFY", "RevisionCompare");
            try
            {
                var output = Run("WCoAuthorHistoryCmd", "weldaVo.SelectedWObject=ACTIVE!41.2", "weldaVo.UnitTest=1");
                // The two co-authoring revisions are written as "ACTIVE_41.2 revision N.docx", and
                // revision 1 becomes the original.
                Assert.Matches(@"^compared "".*ACTIVE_41\.2 revision 1\.docx"" \(original\) with "".*ACTIVE_41\.2 revision 2\.docx"" \(revised\)", output["Word"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COAUTHOR_STANDIN_NOTIFY", null);
            }
        }

        [Fact]
        public void ShellFilePrintPrintsThroughOfficeAndLeavesProgramsAlone()
        {
            // The .docx goes to Word and the .xlsx to Excel. The .bat has no print verb here, yet
            // the command still returns 0, which matches the test name's "leaves programs alone".
            var output = Run("WShellFilePrintCmd", "weldaVo.SelectedWObjects=ACTIVE!41.2,ACTIVE!42.1,ACTIVE!44.1", "weldaVo.CalledFromIwlnrl=true", "weldaVo.UnitTest=1");
            Assert.Equal("0", output["Execute returned"]);
            Assert.EndsWith("Brief (41.2).docx\"", output["Word"]);
            Assert.EndsWith("Budget (42.1).xlsx\"", output["Excel"]);
            // No program takes a text file here: the shell's failure fails the command.
            Assert.Equal("-1", Run("WShellFilePrintCmd", "weldaVo.SelectedWObject=ACTIVE!43.1", "weldaVo.UnitTest=1")["Execute returned"]);
        }

        [Fact]
        public void ConvertToPDFAndZIPExportsAndZipsTheFiles()
        {
            // Input files live in a folder under _dataHome, so Dispose removes them.
            string folder = Directory.CreateDirectory(Path.Combine(_dataHome, "in")).FullName;
            // Each file's content is its own name.
            foreach (string name in new[] { "Brief.docx", "Budget.xlsx", "Notes.txt" })
                File.WriteAllText(Path.Combine(folder, name), name);
            // Builds the SelectedPaths JSON with 1-based correlation ids; only the second file
            // gets a zip folder. Paths("Brief.docx", "Budget.xlsx") gives id "1" for Brief with a
            // null folder and id "2" for Budget with "Finance".
            string Paths(params string[] names) => "weldaVo.SelectedPaths=" + new JArray(names.Select((n, i) =>
                new JObject { ["correlation_id"] = (i + 1).ToString(), ["file_path"] = Path.Combine(folder, n), ["folder_name_in_zip"] = i == 1 ? "Finance" : null }));
            // Options shared by the first two runs: convert to PDF, zip into "bundle", and report
            // file paths.
            string[] zipped = { "weldaVo.Command.CustomProperties.convert_to_pdf=true", "weldaVo.Command.CustomProperties.compress=true",
                "weldaVo.Command.CustomProperties.compression_format=zip", "weldaVo.Command.CustomProperties.compression_file_name=bundle",
                "weldaVo.Command.CustomProperties.output_type=file_paths" };

            // ExtendedData holds a JSON array. With both conversions succeeding, Single shows one
            // result covers the whole zip.
            var result = (JObject)JArray.Parse(Run("WConvertToPDFAndZIPCmd", zipped.Append(Paths("Brief.docx", "Budget.xlsx")).ToArray())["weldaVo.ExtendedData"]).Single();
            Assert.True((bool)result["success"]);
            // That one result carries the correlation ids of both inputs, in input order.
            Assert.Equal(new[] { "1", "2" }, result["correlation_ids"].Select(t => (string)t));
            using (var zip = ZipFile.OpenRead((string)result["output_path"]))
            {
                // Entries keep the input order, take .pdf in place of the source extension, and
                // sit under folder_name_in_zip when one is given.
                Assert.Equal(new[] { "Brief.pdf", "Finance/Budget.pdf" }, zip.Entries.Select(e => e.FullName));
                // The PDF's text names the source file and the application that exported it, so
                // Excel handled the .xlsx.
                using (var reader = new StreamReader(zip.GetEntry("Finance/Budget.pdf").Open()))
                    Assert.Contains("Budget.xlsx\" exported as PDF by Microsoft Excel", reader.ReadToEnd());
            }
            // The output sits in a folder the command chose, which Dispose does not remove, so the
            // test deletes it here.
            Directory.Delete(Path.GetDirectoryName((string)result["output_path"]), true);

            // A type no Office application exports fails alone, and then nothing is zipped.
            var results = JArray.Parse(Run("WConvertToPDFAndZIPCmd", zipped.Append(Paths("Brief.docx", "Notes.txt")).ToArray())["weldaVo.ExtendedData"]);
            // Each input gets its own result; the .txt fails while the .docx succeeds. The bool?
            // cast yields null instead of throwing if an entry has no success field.
            Assert.Equal(new bool?[] { true, false }, results.Select(r => (bool?)r["success"]));
            Assert.Equal("File extension .txt is not supported", (string)results[1]["error"]);
            // Even with the zip step skipped, the successful result still has an output_path whose
            // folder must be removed.
            Directory.Delete(Path.GetDirectoryName((string)results[0]["output_path"]), true);

            // The e-mail output needs Outlook, which is not running: the command fails.
            var mailed = Run("WConvertToPDFAndZIPCmd", "weldaVo.Command.CustomProperties.convert_to_pdf=true",
                "weldaVo.Command.CustomProperties.output_type=email_attachment", Paths("Brief.docx"));
            // The command fails, but ExtendedData still holds the converted file's output_path,
            // which the next line cleans up.
            Assert.Equal("-1", mailed["Execute returned"]);
            Directory.Delete(Path.GetDirectoryName((string)JArray.Parse(mailed["weldaVo.ExtendedData"])[0]["output_path"]), true);
        }

        [Fact]
        public void UpdateFooterWritesTheDocumentNameIntoTheFooter()
        {
            // CreateDirectory returns the existing directory if there is one, so this works
            // whether or not _dataHome exists yet.
            string letter = Docx(Path.Combine(Directory.CreateDirectory(_dataHome).FullName, "Letter.docx"), true);
            // The footer text comes from the selected object, not the file: ACTIVE!41.2's profile
            // name is Brief, so the footer should read "Brief (41.2)".
            Assert.Equal("0", Run("WUpdateFooterCmd", "weldaVo.SelectedWObject=ACTIVE!41.2", "weldaVo.Local.FileFullName=" + letter)["Execute returned"]);
            using (var zip = ZipFile.OpenRead(letter))
            using (var reader = new StreamReader(zip.GetEntry("word/footer1.xml").Open()))
                Assert.Contains(">Brief (41.2)</w:t>", reader.ReadToEnd());
            // Without a footer (and the option to add one) nothing is written.
            Assert.Equal("-1", Run("WUpdateFooterCmd", "weldaVo.SelectedWObject=ACTIVE!41.2",
                "weldaVo.Local.FileFullName=" + Docx(Path.Combine(_dataHome, "Plain.docx"), false))["Execute returned"]);
        }

        [Fact]
        public void RemoveSmartDocumentTagRemovesOnlyTheUsersProperties()
        {
            // Both files are plain text; only Mailed.docx gets an alternate stream.
            string file = Path.Combine(Directory.CreateDirectory(_dataHome).FullName, "Mailed.docx"), other = Path.Combine(_dataHome, "Plain.docx");
            File.WriteAllText(file, "mailed");
            File.WriteAllText(other, "plain");
            // A properties element of another user, which must survive the command unchanged.
            string bob = "<properties documentid=\"ACTIVE!3.1\" database=\"ACTIVE\" senderid=\"bob\" senderemail=\"bob@example.com\" lastmodified=\"2026-12-01T11:00:00Z\" />";
            // The stream holds two properties elements: the session user's one for ACTIVE!41.2,
            // then the other user's.
            WADSManager.WriteAlternateStream(file, "weldavo.mail", "<mail><properties documentid=\"ACTIVE!41.2\" database=\"ACTIVE\" senderid=\"ann\" " +
                "senderemail=\"Ann@example.com\" lastmodified=\"2026-12-01T10:00:00Z\" />" + bob + "</mail>", true);
            Assert.Equal("0", Run("WRemoveSmartDocumentTagCmd", "weldaVo.Local.FileFullName=" + file)["Execute returned"]);
            // Only the session user's element is removed; the other user's element stays, and the
            // wrapping mail element is kept.
            Assert.Equal("<mail>" + bob + "</mail>", WADSManager.ReadAlternateStream(file, "weldavo.mail").ToString());
            // A file with no embedded properties stays as it is.
            Assert.Equal("0", Run("WRemoveSmartDocumentTagCmd", "weldaVo.Local.FileFullName=" + other)["Execute returned"]);
            // Here the alternate stream shows up as a sibling file named
            // "Mailed.docx:weldavo.mail". Plain.docx has no such sibling, so the command created
            // nothing for it.
            Assert.Equal(new[] { "Mailed.docx", "Mailed.docx:weldavo.mail", "Plain.docx" }, Directory.GetFiles(_dataHome).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void SmartDocumentTagsGivesTheUsersTagOnceThePdfChanged()
        {
            // Every tag names the same document and differs only in the sender.
            string Tag(string user) => $"<properties documentid=\"ACTIVE!41.2\" database=\"ACTIVE\" senderid=\"{user}\" senderemail=\"{user}@example.com\" lastmodified=\"2026-12-01T10:00:00Z\" />";
            string tags = "weldaVo.MailedDocumentXmlProperties=<tags>" + Tag("ann") + Tag("bob") + "</tags>";
            // PDDocModifiedDate uses the PDF date syntax D:YYYYMMDDHHmmSS with an offset, here
            // +01'00', and lies days after the tags' lastmodified.
            var output = Run("WSmartDocumentTagsCmd", tags, "PDDocModifiedDate=D:20261205090000+01'00'");
            Assert.Equal("iwCommandExecuteSucceeded", output["CommandExecuteStatus"]);
            // The matched tag is taken out of the returned properties and handed back alone in
            // MatchedSmartPDDocTagXml.
            Assert.Equal("<tags>" + Tag("bob") + "</tags>", output["weldaVo.MailedDocumentXmlProperties"]);
            Assert.Contains("senderid=\"ann\"", output["MatchedSmartPDDocTagXml"]);
            // Changed less than 10 s after the tag: cancelled; no tag of the user: nothing.
            Assert.Equal("iwCommandExecuteCancelled", Run("WSmartDocumentTagsCmd", tags, "PDDocModifiedDate=D:20261201100005Z")["CommandExecuteStatus"]);
            // Only another user's tag is given, so no match is found and the status is
            // iwMissingContent.
            output = Run("WSmartDocumentTagsCmd", "weldaVo.MailedDocumentXmlProperties=<tags>" + Tag("bob") + "</tags>");
            Assert.Equal(IWCommandExecuteStatus.iwMissingContent, Enum.Parse(typeof(IWCommandExecuteStatus), output["CommandExecuteStatus"]));
            Assert.False(output.ContainsKey("MatchedSmartPDDocTagXml"));
        }

        [Fact]
        public void InsertPagesAsksWhereThePagesGo()
        {
            // CreateInstance is static and so shared by all tests; the original factory is kept to
            // be put back in finally.
            var create = WInsertPagesForm.CreateInstance;
            // The user picks "After" the last page and presses OK.
            WInsertPagesForm.CreateInstance = pages =>
            {
                var form = new WInsertPagesForm(pages);
                form.Shown += (s, e) =>
                {
                    ((ComboBox)form.Controls.Find("location", true)[0]).SelectedIndex = 1;
                    ((RadioButton)form.Controls.Find("last", true)[0]).Checked = true;
                    ((Button)form.Controls.Find("ok", true)[0]).PerformClick();
                };
                return form;
            };
            try
            {
                // The PDF has 12 pages and the current page is 5. Picking the last page gives
                // PDDocPageNumber 12 in place of 5, with location "1" for the index chosen in the
                // combo box.
                var output = Run("WInsertPagesCmd", "weldaVo.Local.FileFullName=/tmp/Report.pdf", "PDDocPages=12", "PDDocPageNumber=5");
                Assert.Equal(("1", "12"), (output["PDDocPageLocation"], output["PDDocPageNumber"]));
            }
            finally
            {
                // Puts the original factory back even when an assertion fails, so later tests get
                // the real form.
                WInsertPagesForm.CreateInstance = create;
            }
        }
    }
}
