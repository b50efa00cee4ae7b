// Part of the stand-in for the Office interop assemblies, written for this project: Word
// (Microsoft.Office.Interop.Word). Word is a host program and is not run. Documents opened from a
// path are kept (their content is not read); a document's text, selection and hyperlinks are kept
// as the commands edit them (the Word editor of an Outlook item is such a document); a comparison
// and a print request print one line each; an export to PDF writes the file it is asked to write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat
    {
        wdExportFormatPDF = 17,
    }

    /// <summary>Where a comparison marks its revisions.</summary>
    public enum WdCompareDestination
    {
        wdCompareDestinationOriginal = 0,
        wdCompareDestinationRevised = 1,
        wdCompareDestinationNew = 2,
    }

    public enum WdGranularity
    {
        wdGranularityCharLevel = 0,
        wdGranularityWordLevel = 1,
    }

    /// <summary>A Word instance (hidden: nothing is shown).</summary>
    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public string Name => "Microsoft Word";

        public bool Visible { get; set; }

        public Documents Documents { get; }

        /// <summary>The selection of the active document (the one opened last); null when none is open.</summary>
        public Selection Selection => Documents.Files.Last?.Selection;

        /// <summary>
        /// Compares two open documents: prints what was asked and returns the document that holds the
        /// result (a new one, kept with the others, unless the destination names one of the two).
        /// </summary>
        public Document CompareDocuments(Document OriginalDocument, Document RevisedDocument,
            WdCompareDestination Destination = WdCompareDestination.wdCompareDestinationNew,
            WdGranularity Granularity = WdGranularity.wdGranularityWordLevel,
            bool CompareFormatting = true, bool CompareCaseChanges = true, bool CompareWhitespace = true,
            bool CompareTables = true, bool CompareHeaders = true, bool CompareFootnotes = true,
            bool CompareTextboxes = true, bool CompareFields = true, bool CompareComments = true,
            bool CompareMoves = true, string RevisedAuthor = "", bool IgnoreAllComparisonWarnings = false)
        {
            if (OriginalDocument == null || RevisedDocument == null)
                throw new COMException("Word needs two documents to compare.");
            StandIn.Say($"Word: compared {StandIn.Quote(OriginalDocument.FullName)} (original) with " +
                $"{StandIn.Quote(RevisedDocument.FullName)} (revised); {Destination}, {Granularity}, " +
                $"formatting {CompareFormatting}, case changes {CompareCaseChanges}, whitespace {CompareWhitespace}, " +
                $"tables {CompareTables}, headers {CompareHeaders}, footnotes {CompareFootnotes}, " +
                $"text boxes {CompareTextboxes}, fields {CompareFields}, comments {CompareComments}, " +
                $"moves {CompareMoves}, revised author {StandIn.Quote(RevisedAuthor)}, " +
                $"ignore warnings {IgnoreAllComparisonWarnings}");
            switch (Destination)
            {
                case WdCompareDestination.wdCompareDestinationOriginal:
                    return OriginalDocument;
                case WdCompareDestination.wdCompareDestinationRevised:
                    return RevisedDocument;
                default:
                    return Documents.Files.Add(new Document(this,
                        $"Comparison of {Path.GetFileName(OriginalDocument.FullName)} with {Path.GetFileName(RevisedDocument.FullName)}"));
            }
        }

        /// <summary>Closes every document; the instance opens no more.</summary>
        public void Quit() => Documents.Files.Quit();
    }

    /// <summary>The documents open in a Word instance.</summary>
    public class Documents : IEnumerable
    {
        private readonly Application _application;
        internal readonly Opened<Document> Files = new Opened<Document>("Word");

        internal Documents(Application application) { _application = application; }


        /// <summary>Opens (keeps) the document at a path; a missing file is a COM error.</summary>
        public Document Open(string FileName, bool ReadOnly = false) =>
            Files.Add(new Document(_application, StandIn.Existing(FileName, "Word")));

        public IEnumerator GetEnumerator() => Files.GetEnumerator();
    }

    /// <summary>A document: its path, and the text, selection and hyperlinks the commands put in it.</summary>
    public class Document
    {
        private string _text = "";

        internal Document(Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            Hyperlinks = new Hyperlinks(this);
            Selection = new Selection(this);
        }

        /// <summary>A new empty document in a Word instance of its own (the editor of an Outlook item).</summary>
        internal static Document NewEditor()
        {
            var word = new Application();
            return word.Documents.Files.Add(new Document(word, "Message"));
        }

        public Application Application { get; }

        public string FullName { get; }

        public Hyperlinks Hyperlinks { get; }

        internal Selection Selection { get; }

        internal string Text => _text;

        /// <summary>
        /// Puts text in place of [start, end). Positions after the span move with it; a selection
        /// that touches the span covers the new text afterwards, as Word's does.
        /// </summary>
        internal void Replace(int start, int end, string text)
        {
            _text = _text.Substring(0, start) + text + _text.Substring(end);
            int delta = text.Length - (end - start);
            int selStart = Selection.Start, selEnd = Selection.End;
            selStart = selStart > end ? selStart + delta : selStart >= start ? start : selStart;
            selEnd = selEnd > end ? selEnd + delta : selEnd >= start ? start + text.Length : selEnd;
            Selection.End = selEnd;
            Selection.Start = selStart;
        }

        internal int Clamp(int position) => Math.Max(0, Math.Min(position, _text.Length));

        public void Close(object SaveChanges = null) => Application.Documents.Files.Remove(this);

        /// <summary>Prints the document: here, one line that says so.</summary>
        public void PrintOut() => StandIn.Say($"Word: printed {StandIn.Quote(FullName)}");

        /// <summary>Writes the PDF asked for (a small plain file that says what it stands for).</summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat) =>
            StandIn.WritePdf(FullName, OutputFileName, Application.Name);
    }

    /// <summary>A span of a document's text (not moved by later edits).</summary>
    public class Range
    {
        private readonly Document _document;

        internal Range(Document document, int start, int end)
        {
            _document = document;
            Start = start;
            End = end;
        }

        internal int Start { get; }

        internal int End { get; private set; }

        /// <summary>Setting it (a hyperlink does) replaces the span, which then covers the new text.</summary>
        public string Text
        {
            get => _document.Text.Substring(Start, End - Start);
            internal set
            {
                _document.Replace(Start, End, value ?? "");
                End = Start + (value ?? "").Length;
            }
        }

        internal Document Document => _document;
    }

    /// <summary>Where the user types in a document: a span that may be empty.</summary>
    public class Selection
    {
        private readonly Document _document;
        private int _start, _end;

        internal Selection(Document document) { _document = document; }

        /// <summary>Moving the start past the end moves the end too.</summary>
        public int Start
        {
            get => _start;
            set
            {
                _start = _document.Clamp(value);
                if (_end < _start) _end = _start;
            }
        }

        /// <summary>Moving the end before the start moves the start too.</summary>
        public int End
        {
            get => _end;
            set
            {
                _end = _document.Clamp(value);
                if (_start > _end) _start = _end;
            }
        }

        /// <summary>Setting it replaces the selected text; the selection then covers the new text.</summary>
        public string Text
        {
            get => _document.Text.Substring(_start, _end - _start);
            set => _document.Replace(_start, _end, value ?? "");
        }

        public Range Range => new Range(_document, _start, _end);

        /// <summary>Adds text after the selection, which grows to cover it.</summary>
        public void InsertAfter(string Text) => _document.Replace(_end, _end, Text ?? "");
    }

    /// <summary>The hyperlinks of a document.</summary>
    public class Hyperlinks : IEnumerable
    {
        private readonly Document _document;
        private readonly List<Hyperlink> _links = new List<Hyperlink>();

        internal Hyperlinks(Document document) { _document = document; }

        /// <summary>
        /// Makes a link of a range of the document: the range's text becomes the text to display
        /// (or, when that is left out, stays, or is the address when the range is empty).
        /// </summary>
        public Hyperlink Add(object Anchor, object Address = null, object SubAddress = null, object ScreenTip = null,
            object TextToDisplay = null, object Target = null)
        {
            if (!(Anchor is Range range) || range.Document != _document)
                throw new COMException("The anchor of a hyperlink must be a range of its document.");
            string address = StandIn.Given(Address)?.ToString() ?? "";
            string text = StandIn.Given(TextToDisplay)?.ToString();
            if (string.IsNullOrEmpty(text))
                text = range.Start < range.End ? range.Text : address;
            range.Text = text;
            var link = new Hyperlink(address, text);
            _links.Add(link);
            return link;
        }

        public IEnumerator GetEnumerator() => _links.GetEnumerator();
    }

    public class Hyperlink
    {
        internal Hyperlink(string address, string textToDisplay)
        {
            Address = address;
            TextToDisplay = textToDisplay;
        }

        public string Address { get; }

        public string TextToDisplay { get; }
    }
}
