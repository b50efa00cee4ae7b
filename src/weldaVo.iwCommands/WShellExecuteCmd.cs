using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Base of the commands that hand the selected documents' files to the shell: the open
    /// command gets each file (with the file operation SetDefaultSelectedCommand leaves, by
    /// default a read-only view without a checkout), then ShellAction runs on each file (by
    /// default the shell's "open" verb). Programs and scripts are not handed to the shell.
    /// Execute returns what the open returned; a server it cannot reach makes the status
    /// iwServerOffline.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class WShellExecuteCmd : WFileOpenCmd
    {
        private static readonly string[] DisallowedExtensions =
            { "exe", "com", "bat", "cmd", "msi", "ps1", "vbs", "vbe", "js", "jse", "wsf", "wsh", "scr", "pif", "lnk", "reg", "hta", "cpl", "jar" };

        public WShellExecuteCmd()
        {
            Name = "weldaVo.iwCommands.WShellExecuteCmd";
            CommandType = IWCommandType.iwCommandOutOfProc;
        }

        /// <summary>
        /// When the caller chose no file operation, the files are viewed: downloaded read-only,
        /// not checked out.
        /// </summary>
        protected virtual void SetDefaultSelectedCommand()
        {
            if (FileOperation == IWEnumAttemptFileOperation.iwUnknownFileSaveOption)
            {
                FileOperation = IWEnumAttemptFileOperation.mimViewLatestVer;
            }
        }

        public override long Execute()
        {
            Log.TraceEnter();
            if (ContextItems == null)
            {
                ContextItems = new WContextItems();
            }
            SetDefaultSelectedCommand();
            long status = base.Execute();
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwCESNoConnection)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwServerOffline;
            }
            if (status != 0)
            {
                Log.TraceExit($"open returned {status}");
                return status;
            }

            IWObjects documents = ContextItems.ObjectByName(WCommandConstString.SelectedWObjects) as IWObjects;
            foreach (IWDocument wdoc in (documents ?? new WObjects()).OfType<IWDocument>())
            {
                if (!string.IsNullOrEmpty(wdoc.FilePath))
                {
                    ShellAction(wdoc.FilePath);
                }
            }
            Log.TraceExit();
            return status;
        }

        /// <summary>
        /// Opens the file with the program the system runs for it.
        /// </summary>
        protected virtual void ShellAction(string fileOnWhichToAct)
        {
            if (!IsAllowedOpenFileType(fileOnWhichToAct))
            {
                NotifyOpenDisallowed(fileOnWhichToAct, WIPCActivityType.DownloadDocuments);
                return;
            }
            IfIWorkProcessStartInfo startInfo = IWorkProcessStartInfo.CreateInstance();
            startInfo.UseShellExecute = true;
            startInfo.FileName = fileOnWhichToAct;
            startInfo.Verb = "open";
            IWorkProcess.StartWithStartInfo(startInfo);
        }

        /// <summary>
        /// False for programs and scripts (by the file's extension), which the shell would run.
        /// </summary>
        protected bool IsAllowedOpenFileType(string filePath)
        {
            string extension = Path.GetExtension(filePath ?? string.Empty).TrimStart('.');
            return !DisallowedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tells the agent (for the activity of the kind given) that the file was not handed to
        /// the shell.
        /// </summary>
        protected void NotifyOpenDisallowed(string filePath, WIPCActivityType activityType)
        {
            Log.Warn($"{Name}: the shell may not open {filePath}");
            IWDocument wdoc = WDocumentManager.GetWObjectFromPath(filePath);
            WAgentCommunicator.ActivityError(activityType, LocalizableResources.W_OPERATION_NOT_ALLOWED, new[]
            {
                new WIPCActivityErrorDetail
                {
                    ItemId = wdoc?.ID,
                    ItemDescription = Path.GetFileName(filePath),
                    ErrorDescription = LocalizableResources.W_OPERATION_NOT_ALLOWED,
                },
            });
        }
    }
}
