/*
 * Wraps Visio for the shared Office base class: it lists the full paths of open documents, prints
 * a file by opening, printing and closing it, and quits the application.
 */
using System.Collections.Generic;
using System.Linq;
using Visio = Microsoft.Office.Interop.Visio;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Visio: prints drawings.
    /// </summary>
    public class WVisioApplication : WOfficeApplication<Visio.Application>
    {
        public WVisioApplication() : base("Visio.Application", () => new Visio.Application())
        {
        }

        public override string Name => App.Name;

        /// <summary>
        /// ToList reads the paths into a list at once, so the result does not change if documents
        /// open or close later.
        /// </summary>
        protected override IEnumerable<string> OpenedFiles => App.Documents.Cast<Visio.Document>().Select(d => d.FullName).ToList();

        protected override void Print(string filePath)
        {
            Visio.Document document = App.Documents.Open(filePath);
            try
            {
                document.Print();
            }
            finally
            {
                // Because this is in the finally block, the document closes even when printing
                // throws.
                document.Close(false);
            }
        }

        protected override void Quit() => App.Quit();
    }
}
