// Part of the stand-in for the Office interop assemblies, written for this project: Excel
// (Microsoft.Office.Interop.Excel). Excel is a host program and is not run. Workbooks opened from a
// path are kept (their content is not read); a print request prints one line; an export to PDF
// writes the file it is asked to write.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType
    {
        xlTypePDF = 0,
    }

    /// <summary>An Excel instance (hidden: nothing is shown).</summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public string Name => "Microsoft Excel";

        public bool Visible { get; set; }

        public Workbooks Workbooks { get; }

        /// <summary>Closes every workbook; the instance opens no more.</summary>
        public void Quit() => Workbooks.Files.Quit();
    }

    /// <summary>The workbooks open in an Excel instance.</summary>
    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        internal readonly Opened<Workbook> Files = new Opened<Workbook>("Excel");

        internal Workbooks(Application application) { _application = application; }


        /// <summary>Opens (keeps) the workbook at a path; a missing file is a COM error.</summary>
        public Workbook Open(string Filename, bool ReadOnly = false) =>
            Files.Add(new Workbook(_application, StandIn.Existing(Filename, "Excel")));

        public IEnumerator GetEnumerator() => Files.GetEnumerator();
    }

    public class Workbook
    {
        private readonly Application _application;

        internal Workbook(Application application, string fullName)
        {
            _application = application;
            FullName = fullName;
        }

        public string FullName { get; }

        public void Close(object SaveChanges = null) => _application.Workbooks.Files.Remove(this);

        /// <summary>Prints the workbook: here, one line that says so.</summary>
        public void PrintOut() => StandIn.Say($"Excel: printed {StandIn.Quote(FullName)}");

        /// <summary>Writes the PDF asked for (a small plain file that says what it stands for).</summary>
        public void ExportAsFixedFormat(XlFixedFormatType Type, string Filename) =>
            StandIn.WritePdf(FullName, Filename, _application.Name);
    }
}
