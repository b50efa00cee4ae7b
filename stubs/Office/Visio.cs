// Part of the stand-in for the Office interop assemblies, written for this project: Visio
// (Microsoft.Office.Interop.Visio). Visio is a host program and is not run. Drawings opened from a
// path are kept (their content is not read); a print request prints one line; an export to PDF
// writes the file it is asked to write.
using System.Collections;

namespace Microsoft.Office.Interop.Visio
{
    public enum VisFixedFormatTypes
    {
        visFixedFormatPDF = 1,
    }

    /// <summary>A Visio instance (hidden: nothing is shown).</summary>
    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public string Name => "Microsoft Visio";

        public bool Visible { get; set; }

        public Documents Documents { get; }

        /// <summary>Closes every drawing; the instance opens no more.</summary>
        public void Quit() => Documents.Files.Quit();
    }

    /// <summary>The drawings open in a Visio instance.</summary>
    public class Documents : IEnumerable
    {
        private readonly Application _application;
        internal readonly Opened<Document> Files = new Opened<Document>("Visio");

        internal Documents(Application application) { _application = application; }


        /// <summary>Opens (keeps) the drawing at a path; a missing file is a COM error.</summary>
        public Document Open(string FileName) => Files.Add(new Document(_application, StandIn.Existing(FileName, "Visio")));

        public IEnumerator GetEnumerator() => Files.GetEnumerator();
    }

    public class Document
    {
        private readonly Application _application;

        internal Document(Application application, string fullName)
        {
            _application = application;
            FullName = fullName;
        }

        public string FullName { get; }

        public void Close(object SaveChanges = null) => _application.Documents.Files.Remove(this);

        /// <summary>Prints the drawing: here, one line that says so.</summary>
        public void Print() => StandIn.Say($"Visio: printed {StandIn.Quote(FullName)}");

        /// <summary>Writes the PDF asked for (a small plain file that says what it stands for).</summary>
        public void ExportAsFixedFormat(VisFixedFormatTypes FixedFormat, string OutputFileName) =>
            StandIn.WritePdf(FullName, OutputFileName, _application.Name);
    }
}
