using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Utilities;
using Word = Microsoft.Office.Interop.Word;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Word: prints files and compares two of them, with Word's compare options (its defaults
    /// unless ParseCompareOptions changes them).
    /// </summary>
    public class WWordApplication : WOfficeApplication<Word.Application>
    {
        private static readonly string[] WordExtensions = { "doc", "docx", "docm", "dot", "dotx", "dotm", "rtf" };
        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase)
        {
            ["CompareFormatting"] = true, ["CompareCaseChanges"] = true, ["CompareWhitespace"] = true,
            ["CompareTables"] = true, ["CompareHeaders"] = true, ["CompareFootnotes"] = true,
            ["CompareTextboxes"] = true, ["CompareFields"] = true, ["CompareComments"] = true,
            ["CompareMoves"] = true, ["IgnoreAllComparisonWarnings"] = false,
        };

        public WWordApplication() : base("Word.Application", () => new Word.Application())
        {
        }

        public override string Name => App.Name;

        public Word.WdCompareDestination Destination { get; set; } = Word.WdCompareDestination.wdCompareDestinationNew;

        public Word.WdGranularity Granularity { get; set; } = Word.WdGranularity.wdGranularityWordLevel;

        public string RevisedAuthor { get; set; } = "";

        protected override IEnumerable<string> OpenedFiles => App.Documents.Cast<Word.Document>().Select(d => d.FullName).ToList();

        protected override string[] Extensions => WordExtensions;

        /// <summary>
        /// True when both files exist and are Word documents.
        /// </summary>
        public bool CanCompare(string originalPath, string revisedPath) => Opens(originalPath) && Opens(revisedPath);

        /// <summary>
        /// Takes compare options as "name:value" pairs joined by commas, the names those of Word's
        /// CompareDocuments (in any case): Destination (Original, Revised or New), Granularity
        /// (CharLevel or WordLevel), RevisedAuthor (a name) and the true/false flags
        /// (CompareFormatting, CompareCaseChanges, ..., IgnoreAllComparisonWarnings). A pair it
        /// does not know is logged and left out.
        /// </summary>
        public void ParseCompareOptions(string options)
        {
            foreach (string pair in (options ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = pair.IndexOf(':');
                string name = (colon < 0 ? pair : pair.Substring(0, colon)).Trim();
                string value = colon < 0 ? "" : pair.Substring(colon + 1).Trim();
                if (_flags.ContainsKey(name) && bool.TryParse(value, out bool flag))
                    _flags[name] = flag;
                else if (name.Equals("Destination", StringComparison.OrdinalIgnoreCase)
                    && Enum.TryParse("wdCompareDestination" + value, true, out Word.WdCompareDestination destination))
                    Destination = destination;
                else if (name.Equals("Granularity", StringComparison.OrdinalIgnoreCase)
                    && Enum.TryParse("wdGranularity" + value, true, out Word.WdGranularity granularity))
                    Granularity = granularity;
                else if (name.Equals("RevisedAuthor", StringComparison.OrdinalIgnoreCase))
                    RevisedAuthor = value;
                else
                    Log.Warn($"unknown compare option: {pair}");
            }
        }

        /// <summary>
        /// Opens both files read-only and compares them in Word, which is then shown with the
        /// document that holds the result; the other files are closed. False when Word fails.
        /// </summary>
        public bool Compare(string originalPath, string revisedPath)
        {
            try
            {
                Word.Document original = App.Documents.Open(originalPath, ReadOnly: true);
                Word.Document revised = App.Documents.Open(revisedPath, ReadOnly: true);
                Word.Document result = App.CompareDocuments(original, revised, Destination, Granularity,
                    _flags["CompareFormatting"], _flags["CompareCaseChanges"], _flags["CompareWhitespace"],
                    _flags["CompareTables"], _flags["CompareHeaders"], _flags["CompareFootnotes"],
                    _flags["CompareTextboxes"], _flags["CompareFields"], _flags["CompareComments"],
                    _flags["CompareMoves"], RevisedAuthor, _flags["IgnoreAllComparisonWarnings"]);
                foreach (Word.Document input in new[] { original, revised }.Where(d => d != result))
                    input.Close(false);
                App.Visible = true;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Word could not compare {originalPath} with {revisedPath}: {ex.Message}");
                return false;
            }
        }

        protected override void Print(string filePath)
        {
            Word.Document document = App.Documents.Open(filePath, ReadOnly: true);
            try
            {
                document.PrintOut();
            }
            finally
            {
                document.Close(false);
            }
        }

        protected override void Quit() => App.Quit();
    }
}
