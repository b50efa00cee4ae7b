// Part of the stand-in for the Office interop assemblies, written for this project: Project
// (Microsoft.Office.Interop.MSProject). Project is a host program and is not run. Projects opened
// from a path are kept (their content is not read); an export of the active project to PDF writes
// the file it is asked to write.
using System.Collections;

namespace Microsoft.Office.Interop.MSProject
{
    public enum PjDocExportType
    {
        pjPDF = 0,
    }

    /// <summary>A Project instance (hidden: nothing is shown).</summary>
    public class Application
    {
        public Application()
        {
            Projects = new Projects(this);
        }

        public string Name => "Microsoft Project";

        public bool Visible { get; set; }

        public Projects Projects { get; }

        /// <summary>Writes the active project (the one opened last) as the PDF asked for.</summary>
        public void DocumentExport(string FileName, PjDocExportType FileType = PjDocExportType.pjPDF)
        {
            var active = Projects.Files.Last ?? throw new System.Runtime.InteropServices.COMException("Project has no project open.");
            StandIn.WritePdf(active.FullName, FileName, Name);
        }

        /// <summary>Closes every project; the instance opens no more.</summary>
        public void Quit() => Projects.Files.Quit();
    }

    /// <summary>The projects open in a Project instance.</summary>
    public class Projects : IEnumerable
    {
        private readonly Application _application;
        internal readonly Opened<Project> Files = new Opened<Project>("Project");

        internal Projects(Application application) { _application = application; }


        /// <summary>Opens (keeps) the project at a path; a missing file is a COM error.</summary>
        public Project Open(string Name) => Files.Add(new Project(_application, StandIn.Existing(Name, "Project")));

        public IEnumerator GetEnumerator() => Files.GetEnumerator();
    }

    public class Project
    {
        private readonly Application _application;

        internal Project(Application application, string fullName)
        {
            _application = application;
            FullName = fullName;
        }

        public string FullName { get; }

        public void Close(object SaveChanges = null) => _application.Projects.Files.Remove(this);
    }
}
