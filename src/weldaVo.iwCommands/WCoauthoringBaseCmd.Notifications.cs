using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The actions the extension's worklist and history windows ask for on a document: each runs
    /// the project's own co-authoring command of that action on the document, routed through
    /// nrl.exe to the extension's command of the same prog ID.
    /// </summary>
    public abstract partial class WCoauthoringBaseCmd
    {
        protected void Cmd_CoauthorOpen(object sender, IManExt.WDocumentNotificationArgs e)
        {
            RunForDocument(new WCoAuthorOpenCmd(), e.Document);
        }

        protected void Cmd_CoauthorShare(object sender, IManExt.WDocumentNotificationArgs e)
        {
            RunForDocument(new WCoAuthorShareCmd(), e.Document);
        }

        protected void Cmd_CoauthorSync(object sender, IManExt.WDocumentNotificationArgs e)
        {
            RunForDocument(new WCoAuthorSyncCmd(), e.Document);
        }

        protected void Cmd_CoauthorUnlock(object sender, IManExt.WDocumentNotificationArgs e)
        {
            RunForDocument(new WCoAuthorUnlockCmd(), e.Document);
        }

        /// <summary>
        /// Compares the two revisions the extension hands on as the document compare compares two
        /// files: in the Office program of the original's type; a failure is thrown back to the
        /// extension.
        /// </summary>
        protected void Cmd_RevisionCompare(object sender, IManExt.WFileCompareNotificationArgs e)
        {
            var compare = new WRevisionCompare();
            compare.Initialize(ContextItems);
            if (!compare.CompareFiles(e.OriginalFileName, e.RevisedFileName))
                throw new InvalidOperationException($"{Name}: {e.OriginalFileName} and {e.RevisedFileName} could not be compared");
        }

        /// <summary>
        /// The document compare of two local files.
        /// </summary>
        private class WRevisionCompare : WDocCompareCmd
        {
            public bool CompareFiles(string original, string revised) =>
                CompareDocuments(new WDocument { FilePath = original }, new WDocument { FilePath = revised });
        }

        /// <summary>
        /// Runs the command on the document with this command's server, options and UI setting;
        /// a failure is thrown back to the extension.
        /// </summary>
        private void RunForDocument(WCoauthoringBaseCmd cmd, IManExt.IfIWorkDocument document)
        {
            var items = new WContextItems();
            items.Add(_WELDAVO_SELECTED_WOBJECT_, document?.DocumentObject);
            object unitTest = ContextItems?.ObjectByName("weldaVo.UnitTest");
            if (unitTest != null)
                items.Add("weldaVo.UnitTest", unitTest);
            cmd.Initialize(items);
            cmd.Options = Options;
            cmd.IsUIVisible = IsUIVisible;
            cmd.RouteToNrl = true;
            if (cmd.Execute() != 0)
                throw new InvalidOperationException($"{cmd.Name} failed on {document?.DocumentObject}: {cmd.CommandExecuteStatus}");
        }
    }
}
