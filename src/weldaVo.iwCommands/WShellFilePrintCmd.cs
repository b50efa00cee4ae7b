/*
 * Prints the selected documents by handing each file to a shell "print" launch. For Word, Excel
 * and Visio files it first tries an integrated Office application that can print a file it already
 * has open. Execute resolves the selection and runs the inherited execute flow, whose result it
 * returns. When the context marks the call as coming from iwlnrl, it then reports per-document
 * successes and failures to the agent as a Print activity. ShellAction, the per-file override,
 * sends allowed files to ShellPrint. ShellPrint picks how to launch the file, writes an interop
 * context for integrated apps, polls briefly for a printed flag, and records print history through
 * an audit command.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Integration.Objects;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using System.IO;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// ShellPrint command class
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("EDA5F23E-ABCF-4B44-8C3D-4F274C954B75")]
    [ProgId("weldaVo.iwCommands.WShellFilePrintCmd")]
    public class WShellFilePrintCmd : WShellExecuteCmd
    {
        #region Constants

        /// <summary>
        /// The same verb is used to look up the file association and to search the start info's
        /// available verbs; when it is not among them, "open" is used instead.
        /// </summary>
        private const string SHELL_EXECUTE_VERB = "print";
        /// <summary>
        /// These names are matched case-insensitively as suffixes of the associated application
        /// path. Word, Excel and Visio may print through an Office automation object. All six mark
        /// an integrated app that gets an interop context and the polling wait.
        /// </summary>
        private const string MICROSOFT_WORD_EXECUTABLE_NAME = "winword.exe";
        private const string MICROSOFT_EXCEL_EXECUTABLE_NAME = "excel.exe";
        private const string MICROSOFT_POWERPOINT_EXECUTABLE_NAME = "powerpnt.exe";
        private const string MICROSOFT_VISIO_EXECUTABLE_NAME = "visio.exe";
        private const string ACROBAT_EXECUTABLE_NAME = "acrobat.exe";
        private const string ACROBAT_READER_EXECUTABLE_NAME = "acrord32.exe";

        #endregion
        #region Constants End
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public WShellFilePrintCmd()
        {
            base.Name = "weldaVo.iwCommands.WShellFilePrintCmd";
        }

        #endregion
        #region Constructors End
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Only an unknown save option is replaced, so a FileOperation set by the caller is kept;
        /// printing otherwise defaults to ignoring save.
        /// </summary>
        protected override void SetDefaultSelectedCommand()
        {
            if (this.FileOperation == IWEnumAttemptFileOperation.iwUnknownFileSaveOption)
            {
                this.FileOperation = IWEnumAttemptFileOperation.iwIgnoreSave;
            }
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <returns></returns>
        public override long Execute()
        {
            Log.TraceEnter();
            long status = -1;
            try
            {
                // Fills _server through the out parameter; the cancel check below reads
                // CommandExecuteStatus right after this call, before anything is printed.
                IWObjects documents = Utilities.GetSelectedWObjects(this, out _server);

                if (CommandExecuteStatus == IWCommandExecuteStatus.iwUserCancelled)
                {
                    Fire_OnCancel();
                    Log.TraceExit();
                    // Cancel and missing content both return 1, distinct from the -1 starting
                    // value and from WERROR in the catch block.
                    return 1L;
                }

                if (documents == null || documents.Count == 0)
                {
                    this.CommandExecuteStatus = IWCommandExecuteStatus.iwMissingContent;
                    Fire_OnCancel();
                    Log.TraceExit("status: IWCommandExecuteStatus.iwMissingContent");
                    return 1L;
                }

                bool calledFromIwlnrl = false;
                if (ContextItems.ObjectByName(IWContextItemName.iwCalledFromIwlnrl) != null)
                {
                    // The context value may be of any convertible type, for example the string
                    // "True"; a value that cannot be converted throws and ends in the catch block.
                    calledFromIwlnrl = (bool)Convert.ChangeType(ContextItems.ObjectByName(IWContextItemName.iwCalledFromIwlnrl), typeof(bool));
                }
                List<WIPCActivityResultDetail> completed = new List<WIPCActivityResultDetail>();
                List<WIPCActivityErrorDetail> failed = new List<WIPCActivityErrorDetail>();

                // The activity reporting below runs only after this call, so it sees the
                // CommandExecuteStatus left by the print run, such as server offline.
                status = base.Execute();
                if(calledFromIwlnrl)
                {
                    string errorDescription = string.Empty;
                    // Only a server-offline status gets an error description; failures reported
                    // for any other reason carry an empty description.
                    if (this.CommandExecuteStatus == IWCommandExecuteStatus.iwServerOffline)
                        errorDescription = LocalizableResources.IDS_ACTIVITY_ERROR_SERVEROFFLINE;

                    IWObjects selectedObjects = ContextItems.ObjectByName(IWContextItemName.iwSelectedWObjects) as IWObjects;
                    // Only the first item's type is checked, so items of a mixed selection that are
                    // not documents are skipped in the loop.
                    if (selectedObjects != null && selectedObjects.Item(0) is IWDocument)
                    {
                        foreach (object selectedItem in selectedObjects)
                        {
                            IWDocument wdoc = selectedItem as IWDocument;
                            if (wdoc == null)
                                continue;
                            // Documents whose file type is not allowed are counted neither as
                            // completed nor as failed; ShellAction reports them separately through
                            // NotifyOpenDisallowed.
                            if (IsAllowedOpenFileType(wdoc.FilePath))
                            {
                                // A selected document counts as printed when its file exists at
                                // FilePath; a missing file makes it a failure with the same
                                // description and link fields.
                                if (IWorkFile.Exists(wdoc.FilePath))
                                {
                                    completed.Add(new WIPCActivityResultDetail {
                                        ItemId = wdoc.ID,
                                        ItemDescription = $"{wdoc.Description}.{wdoc.DocExtension}",
                                        ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wdoc),
                                        ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wdoc.workspace_name)});
                                    // Only documents counted as completed get the Quattro Pro
                                    // profile backup.
                                    PatchQuattroProDocument(wdoc);
                                }
                                else
                                {
                                    failed.Add(new WIPCActivityErrorDetail()
                                    {
                                        ItemId = wdoc.ID,
                                        ItemDescription = $"{wdoc.Description}.{wdoc.DocExtension}",
                                        ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wdoc),
                                        ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wdoc.workspace_name),
                                        ErrorDescription = errorDescription
                                    });
                                }
                            }
                        }
                    }

                    // In this second pass, each document from the selection that has no entry in
                    // iwSelectedWObjects with the same DocNum and Database is reported as failed.
                    // Database is compared case-insensitively. Document 123, version 2, in
                    // database Main would be described as "#123v2<Main>".
                    foreach(IWObject wobject in documents)
                    {
                        IWDocument wdoc = wobject as IWDocument;
                        // Objects that are not documents but carry a Database are looked up by ID;
                        // an object with neither is skipped.
                        if (wdoc == null && !string.IsNullOrEmpty(wobject.Database))
                            wdoc = WDocumentManager.GetPartialDocumentInfoFromID(wobject.ID);
                        if (wdoc == null)
                            continue;

                        bool foundMatch = false;
                        // When selectedObjects is null or its first item is not a document,
                        // foundMatch stays false, so every document in this loop is reported as
                        // failed.
                        if (selectedObjects != null && selectedObjects.Item(0) is IWDocument)
                        {
                            foreach (object selectedItem in selectedObjects)
                            {
                                IWDocument dwdoc = selectedItem as IWDocument;
                                if(dwdoc != null && dwdoc.DocNum == wdoc.DocNum && string.Compare(dwdoc.Database, wdoc.Database, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    foundMatch = true;
                                    break;
                                }
                            }
                        }
                        if(!foundMatch)
                        {
                            failed.Add(new WIPCActivityErrorDetail()
                            {
                                ItemId = wdoc.ID,
                                ItemDescription = $"#{wdoc.DocNum}v{wdoc.VersionNumber}<{wdoc.Database}>",
                                ErrorDescription = errorDescription
                            });
                        }
                    }

                    if (completed.Count > 0)
                    {
                        // One item uses the single-item text; otherwise the count is formatted
                        // into the plural text, for example 3 completed gives
                        // IDS_ACTIVITY_PRINT_COMPLETE with 3.
                        string message = (completed.Count == 1) ? LocalizableResources.IDS_ACTIVITY_PRINT_COMPLETE_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_PRINT_COMPLETE, completed.Count);
                        WAgentCommunicator.ActivityEnd(WIPCActivityType.Print, message, completed.ToArray());
                    }

                    if(failed.Count > 0)
                    {
                        string message = (failed.Count == 1) ? LocalizableResources.IDS_ACTIVITY_PRINT_FAILED_SINGLE : string.Format(LocalizableResources.IDS_ACTIVITY_PRINT_FAILED, failed.Count);
                        WAgentCommunicator.ActivityError(WIPCActivityType.Print, message, failed.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is published and the status is set to execution failed. The
                // failure event is then fired with a cancel callback status.
                WProdCloudLog.PublishException(ExceptionType.iwCommand, ex, this.ToString());

                this.CommandExecuteStatus = IWCommandExecuteStatus.iwExecutionFailed;
                IWEnumCallbackStatusType callStatus = IWEnumCallbackStatusType.iwCallbackCancel;
                object cookie = null;
                Fire_ExecuteFailed(ex, ref cookie, ref callStatus);

                // The error box appears only when the UI is visible and the context has no
                // unit-test item.
                if (IsUIVisible && ContextItems.ObjectByName(IWContextItemName.iwUnitTest) == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, this.ToString());

                    }
                }
                Log.TraceExit();
                return (long)IWError.WERROR;
            }
            Log.TraceExit();
            return status;
        }

        /// <summary>
        /// Backs up the document profile when the application associated with the file extension
        /// for "open" has an executable name starting with "qpw". A missing association does
        /// nothing.
        /// </summary>
        private void PatchQuattroProDocument(IWDocument wdoc)
        {
            string appName = FileUtil.GetExecFileAssociatedToExtension(Path.GetExtension(wdoc.FilePath), "open", true);
            if (string.IsNullOrEmpty(appName))
                return;
            if (Path.GetFileNameWithoutExtension(appName).StartsWith("qpw", StringComparison.InvariantCultureIgnoreCase))
            {
                WDocProfileManager.BackupDocumentProfile(wdoc.FilePath);
            }
        }

        /// <summary>
        /// Shell print the specified file 
        /// </summary>
        /// <param name="fileOnWhichToAct"></param>
        protected override void ShellAction(string fileOnWhichToAct)
        {
            // Disallowed file types are not printed; the user is notified through a Print activity
            // instead.
            if (IsAllowedOpenFileType(fileOnWhichToAct))
                ShellPrint(fileOnWhichToAct);
            else
                NotifyOpenDisallowed(fileOnWhichToAct, WIPCActivityType.Print);
        }

        #endregion
        #region Overridden Methods End
        #endregion

        #region Internal Methods

        internal virtual void ShellPrint(string fileToPrint)
        {
            Log.TraceEnter();
            // Absolute, well-formed URIs skip the local existence check; for local paths, a
            // FileExists result of 0 stops the print with an error log.
            bool isWWWFile = Uri.IsWellFormedUriString(fileToPrint, UriKind.Absolute);
            if (string.IsNullOrWhiteSpace(fileToPrint) || (!isWWWFile && FileUtil.FileExists(fileToPrint) == 0))
            {
                Log.Error($"Unable to ShellOpen the file {fileToPrint}");
                Log.TraceExit();
                return;
            }

            IfIWorkProcessStartInfo startInfo = null;
            // The association for the "print" verb may be empty; IsIntegratedExecutable then
            // returns false, and the file is later opened through the shell.
            string appName = FileUtil.GetExecFileAssociatedToExtension(Path.GetExtension(fileToPrint), SHELL_EXECUTE_VERB, false);

            bool useIntegratedApps = IsIntegratedExecutable(appName);
            if (useIntegratedApps)
            {
                // PowerPoint and Acrobat count as integrated but skip this automation path; they
                // are started as a process below.
                if (appName.EndsWith(MICROSOFT_WORD_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
                    || appName.EndsWith(MICROSOFT_EXCEL_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
                    || appName.EndsWith(MICROSOFT_VISIO_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    // The using block disposes the Office application object before falling
                    // through to the process launch.
                    using (IWOfficeApplication officeApp = WIntegratedAppFactory.CreateOfficeApplicationByName(Path.GetFileNameWithoutExtension(appName), true))
                    {
                        if (officeApp != null)
                        {
                            // When the Office app prints a file it already has open, the method
                            // returns at once, with no interop context, no wait and no history
                            // record. When the file is open but could not be printed, the user
                            // sees an in-use message and nothing is launched. Otherwise printing
                            // falls through to the process launch.
                            if (officeApp.PrintoutOpenedFile(fileToPrint))
                            {
                                Log.TraceExit($"print {fileToPrint}");
                                return;
                            }
                            else if (officeApp.IsFileOpened(fileToPrint))
                            {
                                Log.Error($"cannot print office document that is in use - {fileToPrint}");
                                iwMessageBox.Show(LocalizableResources.E_PRINT_FILE_IN_USE, true,
                                            LocalizableResources.IDS_BUTTON_OK, false, "", false, "");
                                Log.TraceExit();
                                return;
                            }
                        }
                    }
                }
            }

            Log.Debug($"Default application for {fileToPrint}: {appName}");

            // A URI with an integrated app is started by passing the quoted URI to that app with
            // the "open" verb.
            if (isWWWFile)
            {
                // A URI with a non-integrated or unknown app is opened through the shell.
                if (useIntegratedApps)
                {
                    startInfo = IWorkProcessStartInfo.CreateInstance();
                    startInfo.Arguments = $"\"{fileToPrint}\"";
                    startInfo.UseShellExecute = true;
                    startInfo.FileName = appName;
                    startInfo.Verb = "open";
                }
                else
                {
                    startInfo = IWorkProcessStartInfo.CreateInstance();
                    startInfo.UseShellExecute = true;
                    startInfo.FileName = fileToPrint;
                    startInfo.Verb = "open";
                }
            }
            else if (!string.IsNullOrEmpty(appName) && !Path.GetFileNameWithoutExtension(appName).StartsWith("qpw", StringComparison.InvariantCultureIgnoreCase))
            {
                startInfo = IWorkProcessStartInfo.CreateInstanceWithFileName(fileToPrint);

                Log.Debug(string.Format("Verbs available: {0}", startInfo.Verbs?.Length));
                for (int i = 0; i < startInfo.Verbs?.Length; i++)
                    Log.Debug(string.Format("{0} - available verb #{1}: {2}", appName, i, startInfo.Verbs?[i]));

                string verb = Array.Find(startInfo.Verbs, s => string.Compare(s, SHELL_EXECUTE_VERB, StringComparison.OrdinalIgnoreCase) == 0);
                if (!string.IsNullOrEmpty(verb))
                    startInfo.Verb = verb;
                else
                {
                    Log.Warn($"Shell print is not supported, open instead: {fileToPrint}");
                    startInfo.Verb = "open";
                }
            }
            else
            {
                Log.Warn($"Shell print is not supported, open instead: {fileToPrint}");
                startInfo = IWorkProcessStartInfo.CreateInstance();
                startInfo.UseShellExecute = true;
                startInfo.FileName = fileToPrint;
                startInfo.Verb = "open";
            }

            IWDocument wdoc = null;
            // For integrated apps, OpenThisVersion is written to the document's interop context
            // before the process starts; the polling loop below reads the same context back.
            if (useIntegratedApps)
            {
                wdoc = WDocumentManager.GetWObjectFromPath(fileToPrint);
                WDocumentInteropContext interopContext = new WDocumentInteropContext { OpenThisVersion = true };
                WDocProfileManager.WriteDocumentInteropContext(wdoc, interopContext);
                Log.Debug("write document interop context for print");
            }

            IfIWorkProcess process = IWorkProcess.StartWithStartInfo(startInfo);

            var record = true;
            if (useIntegratedApps)
            {
                // Polls up to three times, sleeping 5 seconds after each check, so it can block
                // for about 15 seconds. It stops early when the context reports
                // PrintedThisVersion, which also skips the history record, or when the started
                // process has exited.
                for (int i = 0; i < 3; i++)
                {
                    var iopcontext = WDocProfileManager.GetDocumentInteropContext(wdoc);
                    if (iopcontext != null && iopcontext.PrintedThisVersion)
                    {
                        Log.Debug($"document {wdoc.ID} was printed in office app {appName}");
                        record = false;
                        break;
                    }
                    else if (process != null && process.HasExited)
                    {
                        Log.Debug($"process exited");
                        break;
                    }
                    Log.Debug("wait for process to exit");
                    Thread.Sleep(5000);
                }

                WDocProfileManager.GetDocumentInteropContext(wdoc, true);
            }

            // The flag stays true for non-integrated apps and for integrated ones that never
            // reported PrintedThisVersion during polling.
            if(record)
            {
                RecordPrintHistory(appName, fileToPrint);
            }
            Log.TraceExit($"print {fileToPrint}");
            return;
        }

        /// <summary>
        /// Matches by suffix, so a full path such as "C:\\Office\\WINWORD.EXE" is integrated; a
        /// null or empty name is not.
        /// </summary>
        private bool IsIntegratedExecutable(string executableName)
        {
            if (string.IsNullOrEmpty(executableName))
                return false;

            bool useIntegratedApps = false;
            if (executableName.EndsWith(MICROSOFT_WORD_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
            || executableName.EndsWith(MICROSOFT_EXCEL_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
            || executableName.EndsWith(MICROSOFT_POWERPOINT_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
            || executableName.EndsWith(MICROSOFT_VISIO_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
            || executableName.EndsWith(ACROBAT_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase)
            || executableName.EndsWith(ACROBAT_READER_EXECUTABLE_NAME, StringComparison.OrdinalIgnoreCase))
            {
                useIntegratedApps = true;
            }

            return useIntegratedApps;
        }

        /// <summary>
        /// Runs an audit command on a copy of this command's context items. The copy adds the
        /// document, the application name without extension (for example "winword") and the print
        /// history type. A file path that resolves to no document is only logged.
        /// </summary>
        private void RecordPrintHistory(string applicationName, string filePath)
        {
            string name = Path.GetFileNameWithoutExtension(applicationName);
            IWDocument wdoc = WDocumentManager.GetWObjectFromPath(filePath);
            if (wdoc != null)
            {
                var auditCommand = new WDocAuditCmd();
                var refContextItems = new WContextItems();
                refContextItems.Append(ContextItems);
                refContextItems.Add(IWContextItemName.iwSelectedWObject, wdoc);
                refContextItems.Add("ApplicationName", name);
                refContextItems.Add(IWContextItemName.iwAuditTrailType, IWDocumentHistoryType.DOC_HISTORY_PRINT);
                auditCommand.IsUIVisible = IsUIVisible;
                auditCommand.Initialize(refContextItems);
                auditCommand.Execute();
            }
            else
            {
                Log.Error($"Unable to log the print history of the document {filePath}");
            }
        }

        #endregion
        #region Internal Methods End
        #endregion
    }
}
