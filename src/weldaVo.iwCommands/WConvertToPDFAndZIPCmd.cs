/*
 * Runs over a set of selected files and can convert each one to PDF through Office automation,
 * pack the results into a zip archive, and hand them on as JSON file paths, an Outlook mail draft
 * or a document-server connection. Execute drives a fixed sequence: reset, read options from
 * context items, validate (which also creates a fresh output folder), convert, zip, output, then
 * serialize the results into the "weldaVo.ExtendedData" context item. The steps share state
 * through fields. _conversionResult is filled by conversion and read by zipping, mailing and
 * cleanup, and _compressionFullFileName is set by zipping and read by mailing.
 * CommandExecuteStatus is set to Running before processing, and any later change to it marks the
 * run as failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using weldaVo.Utilities;
using weldaVo.Work.RestServices.WRestResponseContracts;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using System.IO.Compression;

namespace weldaVo.iwCommands
{
    [Guid("F8A2CD45-B731-4E9A-9D25-8F4E36AFA123")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WConvertToPDFAndZIPCmd")]
    [ComVisible(true)]
    public class WConvertToPDFAndZIPCmd : WBaseCommand, IWRequestServer
    {
        // Constants for Script Options
        public static class OptionOutputValues
        {
            /// <summary>
            /// ValidateInput accepts an output_type only if it matches one of these public
            /// constants, ignoring case, while OutputFiles matches them exactly by case.
            /// </summary>
            public const string FilePaths = "file_paths";
            public const string EmailAttachment = "email_attachment";
            public const string SaveToWorkAs = "save_to_work";
        }

        /// <summary>
        /// Holds one entry per selected file, in selection order, once ConvertDocuments has run.
        /// ResetCommand clears it at the start of each Execute, so it stays empty when no
        /// conversion is requested.
        /// </summary>
        protected readonly List<OperationResult> _conversionResult = new List<OperationResult>();

        public WConvertToPDFAndZIPCmd() : base()
        {
            Name = "weldaVo.iwCommands.WConvertToPDFAndZIPCmd";
            CommandType = IWCommandType.iwChangeProfile;
            Description = "Convert documents to PDF and ZIP";
            MenuText = "Convert to PDF/ZIP";
            Label = "Convert";
            Screentip = "Convert documents to PDF and ZIP";
            SelectionType = IWEnumSelectionType.iwMultipleDocumentsSelection;
        }

        protected FileUtil _fileUtil;
        protected Utilities _oUtil;
        protected IWServerMgr _serverMgr = WServerMgr.Instance;
        protected string _inputType;
        /// <summary>
        /// Taken from the "weldaVo.SelectedPaths" context item. It is null when that item is
        /// missing or of another type, and ValidateInput then rejects the run.
        /// </summary>
        FilePathDetails[] _filePathContracts;
        protected bool _convertToPdf, _compress;
        /// <summary>
        /// _compressionFullFileName is built by ZipConvertedFiles. For example, the name "report"
        /// with the format "zip" gives &lt;outputFolder&gt;\report.zip, and "report.7z" also
        /// becomes report.zip because ChangeExtension replaces the last extension.
        /// </summary>
        protected string _compressionFormat, _compressionFileName, _compressionFullFileName;
        protected string _outputType;
        protected const string _defaultOutputFolder = @"%LOCALAPPDATA%\weldavo\ConvertToPDFAndZIP";
        protected string _outputFolder;


        public IWWeldaVoServer weldaVoServer { get; set; }
        public bool ShowMessages { get; set; }

        /// <summary>
        /// A flag is true only when its option text equals "true" in any case, so "TRUE" enables it
        /// and a missing option or "yes" disables it. The format is lowercased so "ZIP" matches the
        /// "zip" check in Execute. If the custom properties item is missing, these fields keep
        /// whatever values they held from an earlier Execute on the same instance.
        /// </summary>
        private void InitCommandOptions()
        {
            _filePathContracts = ContextItems.ObjectByName("weldaVo.SelectedPaths") as FilePathDetails[];

            // Cast to IWContextItems to access ObjectByName
            var customProperties = ContextItems.ObjectByName("weldaVo.Command.CustomProperties") as IWContextItems;

            if (customProperties != null)
            {
                _inputType = customProperties.ObjectByName("input_type")?.ToString();
                _convertToPdf = string.Equals(customProperties.ObjectByName("convert_to_pdf")?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
                _compress = string.Equals(customProperties.ObjectByName("compress")?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
                _compressionFormat = customProperties.ObjectByName("compression_format")?.ToString()?.ToLower();
                _compressionFileName = customProperties.ObjectByName("compression_file_name")?.ToString();
                _outputType = customProperties.ObjectByName("output_type")?.ToString();
            }
        }

        /// <summary>
        /// Called from ValidateInput. _outputFolder is assigned before the directory is created, so
        /// it holds the path even when creation fails and this method returns false.
        /// </summary>
        private bool CreateOutputSubfolders()
        {
            // A new GUID subfolder per run keeps outputs of separate runs apart. For example,
            // %LOCALAPPDATA%\weldavo\ConvertToPDFAndZIP\<guid>.
            _outputFolder = Path.Combine(
                Environment.ExpandEnvironmentVariables(_defaultOutputFolder),
                Guid.NewGuid().ToString());

            return TryExecuteIO(() =>
            {
                Directory.CreateDirectory(_outputFolder); // This creates both parent and child folders
            });
        }


        /// <summary>
        /// Returns 0 on success and -1 on failure. The order matters: ResetCommand must clear
        /// earlier results before options are read, and validation must pass before the status
        /// becomes Running, because later steps rely on the file list and the output folder.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter(LogLevel.LL_EXPLICIT);
            try
            {
                ResetCommand();
                InitCommandOptions();

                if (!ValidateInput())
                {
                    HandleError(new Exception("Input parameters validation failed"));
                    Log.TraceExit(LogLevel.LL_EXPLICIT);
                    return -1;
                }

                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_Running;

                // Begin actual processing
                var filesConverted = true;
                // filesConverted stays true when no conversion is requested, so zipping can work
                // from the original files.
                if (_convertToPdf)
                {
                    filesConverted = ConvertDocuments();
                }

                IList<OperationResult> resultToOutput = _conversionResult;
                // The archive is built only when every conversion succeeded. If any conversion
                // failed, the per-file results are output instead, and mail output attaches the
                // successful PDFs one by one.
                if (filesConverted && _compress)
                {
                    // Only "zip" is handled. Any other non-empty format passes validation, but
                    // here it only logs a warning and the per-file results are output.
                    if (_compressionFormat == "zip")
                    {
                        // The per-file list is replaced by a single entry that describes the
                        // archive, so the JSON then holds only that entry.
                        resultToOutput = ZipConvertedFiles();
                    }
                    else
                    {
                        Log.Warn($"Archive format '{_compressionFormat ?? "null"}' is not supported");
                    }
                }

                // Mail or server output can change CommandExecuteStatus, for example to
                // ExecFailed, MAPINotAvailable or CannotConnect. The check below reads that change
                // after the JSON has been stored.
                OutputFiles();

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<OperationResult>));
                String jsonresult = null;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    serializer.WriteObject(memoryStream, resultToOutput);
                    // The stream is rewound after writing so that the reader starts at the
                    // beginning of the serialized JSON.
                    memoryStream.Position = 0;
                    using (StreamReader streamReader = new StreamReader(memoryStream))
                    {
                        jsonresult = streamReader.ReadToEnd();
                        Log.Debug("Converted files: " + jsonresult);
                    }
                }
                if (!String.IsNullOrEmpty(jsonresult))
                {
                    ContextItems.Add("weldaVo.ExtendedData", jsonresult);
                };

                // Running is the only status meaning that no step reported a failure. Failed
                // conversions do not change it, so a run with some failed files still succeeds and
                // reports the per-file errors in the JSON.
                if (CommandExecuteStatus != IWCommandExecuteStatus.iwCommandExecuteStatus_Running)
                {
                    // HandleError overwrites the status with ExecFailed, so the more specific
                    // status set during output is saved here and restored afterwards.
                    var outputStatus = CommandExecuteStatus;
                    HandleError(new Exception("Output of files failed"));
                    CommandExecuteStatus = outputStatus;
                    Log.TraceExit(LogLevel.LL_EXPLICIT);
                    return -1;
                }

                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_ExecSucceeded;
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwCallbackCallSucceeded;
                object retValue = null;
                Fire_ExecuteSucceeded(ref retValue, ref status);

                Log.TraceExit(LogLevel.LL_EXPLICIT);
                return 0;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                Log.TraceExit(LogLevel.LL_EXPLICIT);
                return -1;
            }
        }

        /// <summary>
        /// Marks the command as failed, and when an exception is given, also publishes it and fires
        /// the ExecuteFailed event. It always returns -1.
        /// </summary>
        private long HandleError(Exception ex = null)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_ExecFailed;
            if (ex != null)
            {
                WProdCloudLog.PublishException(ExceptionType.NonFatal, ex, ToString());
                IWEnumCallbackStatusType status = IWEnumCallbackStatusType.iwCallbackCallSucceeded;
                object retValue = null;
                Fire_ExecuteFailed(ex, ref retValue, ref status);
            }
            return -1;
        }

        /// <summary>
        /// An output type that matches no case exactly does nothing. For example, "File_Paths"
        /// passes validation, which ignores case, but reaches no branch here.
        /// </summary>
        private void OutputFiles()
        {
            switch (_outputType)
            {
                case OptionOutputValues.FilePaths:
                    // nothing to do here, json list will be used
                    break;
                case OptionOutputValues.EmailAttachment:
                    CreateMailItemInOutlook();
                    break;
                case OptionOutputValues.SaveToWorkAs:
                    // For save_to_work, only the server connection is made and checked here. A
                    // failure shows up only through CommandExecuteStatus.
                    ValidateServerConnection();
                    break;
            }
        }

        /// <summary>
        /// Attaches output to a new mail item in an already running Outlook and shows it without
        /// blocking, without sending it. Returns true only when at least one file was attached.
        /// </summary>
        protected bool CreateMailItemInOutlook()
        {

            Log.TraceEnter(LogLevel.LL_EXPLICIT);
            bool bResult = false;
            bool fMAPINotSetup = false;

            Microsoft.Office.Interop.Outlook.Application outlook =
                Utilities.GetActiveObject(this, ref fMAPINotSetup, "OUTLOOK", "Outlook.Application")
                as Microsoft.Office.Interop.Outlook.Application;

            // Processing continues when Outlook is not found. CreateItem is then skipped through
            // the null-conditional call, so no mail is created and the status set here remains.
            if (outlook == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_ExecFailed;

                if (fMAPINotSetup)
                {
                    Log.Error("Outlook was found but could not establish a valid mail profile connection (MAPI)");
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_MAPINotAvailable;
                }
                else
                {
                    Log.Error("Error getting outlook application object");
                }
            }

            // Process and handle events.
            try
            {
                Microsoft.Office.Interop.Outlook.MailItem mailItem = outlook?.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                if (mailItem != null)
                {
                    // The archive is attached only when compression was requested and the file
                    // exists. After a failed zip, ZipConvertedFiles has already deleted the
                    // archive, so this check fails.
                    if(_compress && File.Exists(_compressionFullFileName))
                    {
                        mailItem.Attachments.Add(_compressionFullFileName, Type.Missing, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        Log.Debug($"Archive '{_compressionFullFileName}' not found");
                    }

                    // there was no archive attached either because archive wasn't created or there was
                    // no archive type requested in this case we need to attach files to the mail one by one
                    if (mailItem.Attachments.Count == 0)
                    {
                        foreach (var convResult in _conversionResult)
                        {
                            // Success is nullable and compared to true, so a null result counts as
                            // not converted. Without conversion, _conversionResult is empty, and
                            // the mail is then shown with no attachments.
                            if (convResult.Success == true && File.Exists(convResult.OutputPath))
                            {
                                mailItem.Attachments.Add(convResult.OutputPath);
                            }
                        }
                    }

                    mailItem.Display(false);
                    Log.Debug(string.Format("Email with {0} attachements is shown", mailItem.Attachments.Count));
                    bResult = mailItem.Attachments.Count > 0;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.NonFatal, ex, "CreateMailItemInOutlook");
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_ExecFailed;
            }
            finally
            {
                try
                {
                    if (outlook != null)
                    {
                        // Only the application object is released, inside a guard, so a release
                        // error cannot hide the result already computed.
                        Marshal.ReleaseComObject(outlook);
                    }
                }
                catch { }
            }

            Log.TraceExit(LogLevel.LL_EXPLICIT);
            return bResult;
        }

        /// <summary>
        /// Clears per-run state so that repeated Execute calls on the same instance do not mix
        /// results or point to an old archive. The option fields are not reset here.
        /// </summary>
        protected void ResetCommand()
        {
            CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_NotRunning;
            _conversionResult.Clear();
            _compressionFullFileName = null;
        }

        /// <summary>
        /// Checks run in order, and the first failure stops the rest. Because folder creation is
        /// part of the first check, a new output folder exists even when a later check fails.
        /// </summary>
        private bool ValidateInput()
        {
            if (_filePathContracts == null || _filePathContracts.Length == 0 || !CreateOutputSubfolders())
            {
                Log.Error("Required properties missing or no files to process");
                return false;
            }

            // Output type check (accept only the defined constants)
            if (_outputType == null || !typeof(OptionOutputValues).GetFields().Any(f =>
                string.Equals((string)f.GetValue(null), _outputType, StringComparison.OrdinalIgnoreCase)))
            {
                Log.Error($"Output type '{_outputType ?? "null"}' is not provided or not supported");
                return false;
            }


            if(!ValidateUniqueCorrelationIDs() || !ValidateUniqueByFolderAndName())
            {
                return false;
            }

            // The format is only checked for being non-empty here. An unsupported format such as
            // "7z" passes and is handled later in Execute.
            if (_compress)
            {
                if (string.IsNullOrWhiteSpace(_compressionFileName))
                {
                    Log.Error("Compression file name was not provided");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(_compressionFormat))
                {
                    Log.Error("Compression format was not provided or not supported");
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Rejects the list when any ID is empty or whitespace, then compares the distinct count
        /// with the total using ordinal equality. For example, the IDs "1", "2" and "1" give a
        /// distinct count of 2 against a total of 3, so the list is invalid, while "a" and "A"
        /// count as different. ZipConvertedFiles relies on this, because it finds each file's
        /// conversion result by its correlation ID.
        /// </summary>
        protected bool ValidateUniqueCorrelationIDs()
        {

            bool bIsValid = !_filePathContracts.Any(x => string.IsNullOrWhiteSpace(x.CorrelationID));
            if (bIsValid)
            {
                bIsValid = _filePathContracts.Select(x => x.CorrelationID).Distinct().Count() == _filePathContracts.Length;
            }

            if (!bIsValid)
            {
                Log.Error("Correlation IDs are not unique or empty");
            }
            return bIsValid;
        }

        /// <summary>
        /// The name part of the key depends on the mode. With conversion, it is the PDF name that
        /// ConvertDocuments will produce, lowercased, so a Name of "Report" and an unnamed
        /// "C:\in\report.docx" both become "report.pdf" and clash. With compression only, it is the
        /// full file name with its extension, compared by case. Otherwise it is the Name, or the
        /// file name without its extension.
        /// </summary>
        protected bool ValidateUniqueByFolderAndName()
        {
            // Group the files by the combination of "FolderNameInZip" and "Name." Use an empty string for null folder names.
            var duplicateGroups = _filePathContracts
                .GroupBy(item => new
                {
                    FolderNameInZip = string.IsNullOrEmpty(item.FolderNameInZip) ? string.Empty : item.FolderNameInZip,
                    Name = _convertToPdf
                        ? Path.ChangeExtension(string.IsNullOrWhiteSpace(item.Name) ? Path.GetFileNameWithoutExtension(item.FilePath) : item.Name, ".pdf")?.ToLowerInvariant()
                        : _compress
                            ? Path.GetFileName(item.FilePath)
                            : (string.IsNullOrWhiteSpace(item.Name) ? Path.GetFileNameWithoutExtension(item.FilePath) : item.Name)
                })
                .Where(group => group.Count() > 1);

            // If you find any duplicates, create an error entry.
            if (duplicateGroups.Any())
            {
                // The duplicate query is deferred, so it is evaluated again for this loop. Every
                // duplicate group is logged before the method returns false.
                foreach (var group in duplicateGroups)
                {
                    var folder = string.IsNullOrEmpty(group.Key.FolderNameInZip) ? "(empty)" : group.Key.FolderNameInZip;
                    var name = group.Key.Name;
                    Log.Error($"Duplicate combination found: FolderNameInZip='{folder}', Name='{name}' occurs {group.Count()} times.");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries Connect2DocServer first and falls back to SnapConnect. A SnapConnect return value
        /// of 1 is treated as failure with the MAPINotAvailable status, and a server that is not
        /// connected gives CannotConnect. Either status makes Execute fail after output.
        /// </summary>
        protected bool ValidateServerConnection()
        {
            weldaVoServer = _serverMgr.Connect2DocServer(null, ContextItems);

            if (weldaVoServer == null)
            {
                IWWeldaVoServer server = null;
                if (_serverMgr.SnapConnect(null, ref server, ContextItems) == 1)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_MAPINotAvailable;
                    return false;
                }
                weldaVoServer = server;
            }

            if (!weldaVoServer.Connected)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCommandExecuteStatus_CannotConnect;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs an action and turns any exception into a logged error and a false result.
        /// DirectoryNotFoundException derives from IOException, so it has to be caught before
        /// IOException to get its own message.
        /// </summary>
        private static bool TryExecuteIO(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error("Access denied: ", ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Error("Invalid directory path: ", ex);
            }
            catch (IOException ex)
            {
                Log.Error("IO error: ", ex);
            }
            catch (Exception ex)
            {
                Log.Error("An unexpected error occurred: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Starts a fresh Office application for each file, exports the file to PDF in
        /// _outputFolder, and then closes and quits the application. Every file gets a result
        /// entry, even after failures. The method returns false when any file fails, but it keeps
        /// processing the remaining files.
        /// </summary>
        protected bool ConvertDocuments()
        {
            bool success = true;

            if (string.IsNullOrEmpty(_outputFolder))
            {
                Log.Error("Output folder is null or empty");
                return false;
            }

            foreach (var item in _filePathContracts)
            {
                // This is used as part of the file name in the zip archive and shouldn't contain slashes
                string outputFilename = string.IsNullOrWhiteSpace(item.Name)
                    ? Path.GetFileNameWithoutExtension(item.FilePath)
                    : item.Name;
                // For example, the unnamed file "C:\in\plan.xlsx" becomes "plan.pdf", and the Name
                // "Q1 summary.docx" becomes "Q1 summary.pdf".
                outputFilename = Path.ChangeExtension(outputFilename, ".pdf");

                OperationResult result = new OperationResult
                {
                    CorrelationID = item.CorrelationID,
                    InputPath = item.FilePath,
                    OutputPath = Path.Combine(_outputFolder, outputFilename),
                    Success = false,
                    Error = null,
                    CorrelationIDs = null
                };

                try
                {
                    if (string.IsNullOrEmpty(result.InputPath))
                    {
                        throw new ArgumentException("Input path is null or empty");
                    }

                    if (!File.Exists(result.InputPath))
                    {
                        throw new FileNotFoundException("Input file not found", result.InputPath);
                    }

                    // The extension is lowercased so that ".DOCX" picks the Word branch. An
                    // unsupported extension throws below, and the outer catch records the
                    // exception message as the file's error.
                    string extension = Path.GetExtension(result.InputPath).ToLower();


                    // These are held as dynamic so that opening, closing and quitting work the
                    // same way for every Office application.
                    dynamic app = null; dynamic doc = null; IExportAsFixedFormatParams exportParams = null;
                    Log.Debug($"Starting to convert {result.InputPath} to {result.OutputPath} (Correlation ID: {result.CorrelationID})");
                    try
                    {
                        switch (extension)
                        {
                            case ".doc":
                            case ".docx":
                                Microsoft.Office.Interop.Word.Application wordApp = new Microsoft.Office.Interop.Word.Application();
                                wordApp.Visible = false;
                                app = wordApp;
                                doc = ((dynamic)app).Documents.Open(result.InputPath, ReadOnly: true);
                                exportParams = new ExportWordParameters() { OutputFileName = result.OutputPath };
                                break;

                            case ".xls":
                            case ".xlsx":
                                Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                                excelApp.Visible = false;
                                app = excelApp;
                                doc = ((dynamic)app).Workbooks.Open(result.InputPath, ReadOnly: true);
                                exportParams = new ExportExcelParameters() { OutputFileName = result.OutputPath };
                                break;

                            case ".ppt":
                            case ".pptx":
                                Microsoft.Office.Interop.PowerPoint.Application pptApp = new Microsoft.Office.Interop.PowerPoint.Application();
                                // PowerPoint is not made invisible here. Instead, alerts are
                                // turned off and the presentation is opened without a window.
                                pptApp.DisplayAlerts = Microsoft.Office.Interop.PowerPoint.PpAlertLevel.ppAlertsNone;
                                app = pptApp;
                                doc = ((dynamic)app).Presentations.Open(result.InputPath, WithWindow: Microsoft.Office.Core.MsoTriState.msoFalse);
                                exportParams = new ExportPowerPointParameters() { OutputFileName = result.OutputPath };
                                break;

                            case ".vsd":
                            case ".vsdx":
                                Microsoft.Office.Interop.Visio.Application visioApp = new Microsoft.Office.Interop.Visio.Application();
                                visioApp.Visible = false;
                                app = visioApp;
                                doc = ((dynamic)app).Documents.Open(result.InputPath);
                                exportParams = new ExportVisioParameters() { OutputFileName = result.OutputPath };
                                break;

                            case ".mpp":
                                Microsoft.Office.Interop.MSProject.Application projectApp = new Microsoft.Office.Interop.MSProject.Application();
                                projectApp.Visible = false;
                                app = projectApp;
                                doc = ((dynamic)app).Projects.Open(result.InputPath);
                                exportParams = new ExportProjectParameters() { OutputFileName = result.OutputPath };
                                break;

                            default:
                                throw new NotSupportedException($"File extension {extension} is not supported");
                        }

                        if (app != null)
                        {
                            Log.Debug(string.Format("Created new instance of {0}", app.Name));

                            // The export itself is done by SaveAsFixedFormatDocument, using the
                            // application-specific parameters chosen above. A false result marks
                            // the file as failed, without an error message.
                            result.Success = BaseOfficeAppPatcher.SaveAsFixedFormatDocument(app, doc, exportParams);
                            if (result.Success == true)
                            {
                                Log.Debug(string.Format("{0} document was converted to pdf successfully", app.Name));
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        else
                        {
                            Log.Error("Error creating office application instance");
                        }

                    }
                    finally
                    {
                        // The document is always closed without saving, and the PowerPoint
                        // presentation is first marked as saved. Errors are swallowed so that
                        // cleanup cannot replace the conversion result or stop the loop.
                        if (doc != null)
                        {
                            try
                            {
                                if (doc is Microsoft.Office.Interop.PowerPoint.Presentation pptDoc)
                                {
                                    pptDoc.Saved = Microsoft.Office.Core.MsoTriState.msoTrue;
                                    pptDoc.Close();
                                }
                                else
                                {
                                    ((dynamic)doc).Close(SaveChanges: false);
                                }
                                Marshal.ReleaseComObject(doc);
                            }
                            catch
                            {
                            }
                        }

                        // Quitting the application after each file keeps no Office process alive
                        // between files.
                        if (app != null)
                        {
                            try
                            {
                                ((dynamic)app).Quit();
                                Marshal.ReleaseComObject(app);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Error = ex.Message;
                    success = false;
                }

                // The output path of a failed item is cleared, so zipping, mailing and cleanup
                // skip it. Error can be null when the export simply returned false.
                if (result.Success != true)
                {
                    result.OutputPath = "";
                    Log.Error($"Error converting {result.InputPath} (Correlation ID: {result.CorrelationID}): {result.Error}");
                }

                _conversionResult.Add(result);
            }

            // Forces collection and finalization of COM wrappers that are no longer referenced,
            // such as intermediate objects from the dynamic calls, so they stop holding the Office
            // processes.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return success;
        }
        /// <summary>
        /// Returns false only when an existing archive could not be deleted. ZipConvertedFiles does
        /// not check this result. If the file remains, ZipFile.Open in Create mode throws because
        /// the file exists, and the catch there records the error.
        /// </summary>
        private bool DeleteArchive()
        {
            if (File.Exists(_compressionFullFileName))
            {
                Log.Warn($"File with this name {_compressionFullFileName} already exist. Old file will be deleted in order to create the new one.");
                if (!TryExecuteIO(() => { File.Delete(_compressionFullFileName); }))
                {
                    Log.Error($"Could not delete old file {_compressionFullFileName}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the converted PDFs once they are inside the archive. Any path that does not end
        /// in .pdf is left in place, and deletion failures are only logged.
        /// </summary>
        private void DeleteIntermediateFiles()
        {
            foreach (var result in _conversionResult)
            {
                if (!string.IsNullOrWhiteSpace(result.OutputPath) && File.Exists(result.OutputPath))
                {
                    if (string.Equals(Path.GetExtension(result.OutputPath), ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!TryExecuteIO(() => { File.Delete(result.OutputPath); }))
                        {
                            Log.Debug($"Failed to delete file: {result.OutputPath}");
                        }
                    }
                    else
                    {
                        Log.Warn($"Will not delete the file (might be not a converted pdf): {result.OutputPath}");
                    }
                }
                else
                {
                    Log.Debug($"File not found or invalid path: '{result.OutputPath ?? "null"}'");
                }
            }
        }

        /// <summary>
        /// Builds one archive and returns a single result that lists the correlation IDs of the
        /// files added. Each selected file contributes its converted PDF when conversion was
        /// requested, or else its original file. On success the intermediate PDFs are deleted, and
        /// on failure the archive is deleted.
        /// </summary>
        public IList<OperationResult> ZipConvertedFiles()
        {
            List<OperationResult> allEntries = new List<OperationResult>();
            OperationResult result = new OperationResult
            {
                CorrelationIDs = new List<string>(),
                InputPath = null, // Generated zip has no input
                Success = null,
                Error = null,
                CorrelationID = null
            };

            try
            {
                _compressionFullFileName = Path.Combine(_outputFolder, Path.ChangeExtension(_compressionFileName, "." + _compressionFormat));

                DeleteArchive();

                using (var zip = ZipFile.Open(_compressionFullFileName, ZipArchiveMode.Create))
                {
                    foreach (var fpc in _filePathContracts)
                    {
                        string sourceFilePath = null;
                        if (_convertToPdf)
                        {
                            // Find the corresponding OperationResult for the file if it was converted to pdf
                            var targetResult = _conversionResult.FirstOrDefault(f => f.CorrelationID == fpc.CorrelationID);

                            // If the file is converted successfully, use the new pdf file
                            if (targetResult != null && targetResult.Success == true && File.Exists(targetResult.OutputPath))
                            {
                                sourceFilePath = targetResult.OutputPath;
                            }
                        }
                        else
                        {
                            sourceFilePath = fpc.FilePath;
                        }

                        // If the file is found, add it by its full path (ensuring it's included fully as longer path was too long for zip)
                        if (!string.IsNullOrWhiteSpace(sourceFilePath) && File.Exists(sourceFilePath))
                        {
                            // The entry takes the source file's name, optionally under
                            // FolderNameInZip. For example, "Contracts\Signed" with "a.pdf"
                            // becomes "Contracts/Signed/a.pdf", because Path.Combine uses
                            // backslashes and zip entry names use forward slashes.
                            string zipFilePath = Path.GetFileName(sourceFilePath);
                            if (!string.IsNullOrWhiteSpace(fpc.FolderNameInZip))
                            {
                                zipFilePath = Path.Combine(fpc.FolderNameInZip, zipFilePath);
                                zipFilePath = zipFilePath.Replace(Path.DirectorySeparatorChar, '/');
                            }

                            ZipFileExtensions.CreateEntryFromFile(zip, sourceFilePath, zipFilePath);
                            result.CorrelationIDs.Add(fpc.CorrelationID);
                        }
                        else
                        {
                            result.Error = $"File with correlation ID {fpc.CorrelationID} was not found '{sourceFilePath}' or not converted successfully";
                            Log.Error(result.Error);
                            // The first missing or unconverted file stops the loop. Files after it
                            // are not added, and the partly written archive is deleted below.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Error = "ZipConvertedFiles failed: " + ex.Message;
                WProdCloudLog.PublishException(ExceptionType.NonFatal, ex, "ZipConvertedFiles");
            }

            // If there were no errors, ensure the archive file exists
            result.Success = result.Error == null && File.Exists(_compressionFullFileName);

            if (result.Success == true)
            {
                result.OutputPath = _compressionFullFileName;
                if (_convertToPdf)
                {
                    DeleteIntermediateFiles();
                }
            }
            else
            {
                // After a failure, the partial archive is removed, but the intermediate PDFs stay
                // in the output folder.
                DeleteArchive();
            }

            allEntries.Add(result);
            return allEntries;
        }
    }
}
