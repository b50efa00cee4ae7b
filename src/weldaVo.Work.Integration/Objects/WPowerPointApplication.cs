using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using weldaVo.Utilities;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// PowerPoint: prints presentations and compares two of them (the revised one merged into
    /// the original, which is left open with the changes marked).
    /// </summary>
    public class WPowerPointApplication : WOfficeApplication<PowerPoint.Application>
    {
        private static readonly string[] PowerPointExtensions = { "ppt", "pptx", "pptm", "pps", "ppsx", "pot", "potx" };

        public WPowerPointApplication() : base("PowerPoint.Application", () => new PowerPoint.Application())
        {
        }

        public override string Name => App.Name;

        protected override IEnumerable<string> OpenedFiles => App.Presentations.Cast<PowerPoint.Presentation>().Select(p => p.FullName).ToList();

        protected override string[] Extensions => PowerPointExtensions;

        /// <summary>
        /// True when both files exist and are presentations.
        /// </summary>
        public bool CanCompare(string originalPath, string revisedPath) => Opens(originalPath) && Opens(revisedPath);

        /// <summary>
        /// Opens the original and merges the revised file into it; false when PowerPoint fails.
        /// </summary>
        public bool Compare(string originalPath, string revisedPath)
        {
            try
            {
                App.Presentations.Open(originalPath).Merge(revisedPath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"PowerPoint could not compare {originalPath} with {revisedPath}: {ex.Message}");
                return false;
            }
        }

        protected override void Print(string filePath)
        {
            PowerPoint.Presentation presentation = App.Presentations.Open(filePath, ReadOnly: MsoTriState.msoTrue, WithWindow: MsoTriState.msoFalse);
            try
            {
                presentation.PrintOut();
            }
            finally
            {
                presentation.Close();
            }
        }

        protected override void Quit() => App.Quit();
    }
}
