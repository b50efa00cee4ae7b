using System;
using System.IO;
using weldaVo.Utilities;
using Excel = Microsoft.Office.Interop.Excel;
using MSProject = Microsoft.Office.Interop.MSProject;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Visio = Microsoft.Office.Interop.Visio;
using Word = Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// How a document of one Office application is saved as a PDF (a fixed format).
    /// </summary>
    public interface IExportAsFixedFormatParams
    {
        /// <summary>
        /// The PDF to write.
        /// </summary>
        string OutputFileName { get; set; }

        /// <summary>
        /// Has the application write the document as the PDF.
        /// </summary>
        void Export(object application, object document);
    }

    public class ExportWordParameters : IExportAsFixedFormatParams
    {
        public string OutputFileName { get; set; }

        public void Export(object application, object document) =>
            ((Word.Document)document).ExportAsFixedFormat(OutputFileName, Word.WdExportFormat.wdExportFormatPDF);
    }

    public class ExportExcelParameters : IExportAsFixedFormatParams
    {
        public string OutputFileName { get; set; }

        public void Export(object application, object document) =>
            ((Excel.Workbook)document).ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, OutputFileName);
    }

    public class ExportPowerPointParameters : IExportAsFixedFormatParams
    {
        public string OutputFileName { get; set; }

        public void Export(object application, object document) =>
            ((PowerPoint.Presentation)document).ExportAsFixedFormat(OutputFileName, PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF);
    }

    public class ExportVisioParameters : IExportAsFixedFormatParams
    {
        public string OutputFileName { get; set; }

        public void Export(object application, object document) =>
            ((Visio.Document)document).ExportAsFixedFormat(Visio.VisFixedFormatTypes.visFixedFormatPDF, OutputFileName);
    }

    /// <summary>
    /// Project exports its active project (the one opened last), not a document it is given.
    /// </summary>
    public class ExportProjectParameters : IExportAsFixedFormatParams
    {
        public string OutputFileName { get; set; }

        public void Export(object application, object document) =>
            ((MSProject.Application)application).DocumentExport(OutputFileName, MSProject.PjDocExportType.pjPDF);
    }

    /// <summary>
    /// What the add-in does to the Office applications' documents for the client.
    /// </summary>
    public class BaseOfficeAppPatcher
    {
        /// <summary>
        /// Saves the document open in the application as the PDF the parameters name; true when
        /// that file was written, false when the application failed (logged).
        /// </summary>
        public static bool SaveAsFixedFormatDocument(object application, object document, IExportAsFixedFormatParams exportParams)
        {
            if (application == null || document == null || string.IsNullOrEmpty(exportParams?.OutputFileName))
                return false;
            try
            {
                if (File.Exists(exportParams.OutputFileName))
                    File.Delete(exportParams.OutputFileName);
                exportParams.Export(application, document);
                return File.Exists(exportParams.OutputFileName);
            }
            catch (Exception ex)
            {
                Log.Error($"cannot save {exportParams.OutputFileName} as PDF: {ex.Message}");
                return false;
            }
        }
    }
}
