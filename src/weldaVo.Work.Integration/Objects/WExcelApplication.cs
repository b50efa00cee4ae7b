/*
 * Drives Excel for printing: the base class finds the running Excel or starts one, and this class
 * reports the open workbooks' full paths and prints a workbook read-only.
 */
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Excel: prints workbooks.
    /// </summary>
    public class WExcelApplication : WOfficeApplication<Excel.Application>
    {
        public WExcelApplication() : base("Excel.Application", () => new Excel.Application())
        {
        }

        public override string Name => App.Name;

        protected override IEnumerable<string> OpenedFiles => App.Workbooks.Cast<Excel.Workbook>().Select(w => w.FullName).ToList();

        protected override void Print(string filePath)
        {
            Excel.Workbook workbook = App.Workbooks.Open(filePath, ReadOnly: true);
            try
            {
                workbook.PrintOut();
            }
            finally
            {
                // Closing without saving runs even when printing throws, so the workbook opened
                // for printing is never left open.
                workbook.Close(false);
            }
        }

        protected override void Quit() => App.Quit();
    }
}
