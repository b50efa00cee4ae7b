// Part of the stand-in for the Office interop assemblies, written for this project: PowerPoint
// (Microsoft.Office.Interop.PowerPoint). PowerPoint is a host program and is not run. Presentations
// opened from a path are kept (their content is not read); a comparison (a merge of another file
// into a presentation) and a print request print one line each; an export to PDF writes the file it
// is asked to write.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpAlertLevel
    {
        ppAlertsNone = 1,
    }

    public enum PpFixedFormatType
    {
        ppFixedFormatTypePDF = 2,
    }

    /// <summary>A PowerPoint instance (hidden: nothing is shown).</summary>
    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public string Name => "Microsoft PowerPoint";

        public PpAlertLevel DisplayAlerts { get; set; }

        public Presentations Presentations { get; }

        /// <summary>Closes every presentation; the instance opens no more.</summary>
        public void Quit() => Presentations.Files.Quit();
    }

    /// <summary>The presentations open in a PowerPoint instance.</summary>
    public class Presentations : IEnumerable
    {
        private readonly Application _application;
        internal readonly Opened<Presentation> Files = new Opened<Presentation>("PowerPoint");

        internal Presentations(Application application) { _application = application; }


        /// <summary>Opens (keeps) the presentation at a path; a missing file is a COM error.</summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse,
            MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue) =>
            Files.Add(new Presentation(_application, StandIn.Existing(FileName, "PowerPoint")));

        public IEnumerator GetEnumerator() => Files.GetEnumerator();
    }

    public class Presentation
    {
        private readonly Application _application;

        internal Presentation(Application application, string fullName)
        {
            _application = application;
            FullName = fullName;
        }

        public string FullName { get; }

        /// <summary>Whether the presentation has no unsaved changes (a merge makes some).</summary>
        public MsoTriState Saved { get; set; } = MsoTriState.msoTrue;

        public void Close() => _application.Presentations.Files.Remove(this);

        /// <summary>Prints the presentation: here, one line that says so.</summary>
        public void PrintOut() => StandIn.Say($"PowerPoint: printed {StandIn.Quote(FullName)}");

        /// <summary>Compares the file at Path with this presentation, marking its changes here: prints what was asked.</summary>
        public void Merge(string Path)
        {
            StandIn.Say($"PowerPoint: compared {StandIn.Quote(FullName)} (original) with {StandIn.Quote(StandIn.Existing(Path, "PowerPoint"))} (revised)");
            Saved = MsoTriState.msoFalse;
        }

        /// <summary>Writes the PDF asked for (a small plain file that says what it stands for).</summary>
        public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType) =>
            StandIn.WritePdf(FullName, Path, _application.Name);
    }
}
