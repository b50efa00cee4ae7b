/*
 * Base class for co-authoring commands. Execute first connects to the server of the selected
 * document through SnapConnect, which stores DocumentServer. When RouteToNrl is set, it then
 * writes a temporary .nrl reference file for that document and launches nrl.exe with the
 * subclass's ProgID. Subclasses that clear RouteToNrl use the protected helpers instead:
 * LoadClassICommand creates an extension command from the co-authoring assembly, InitContextItems
 * and GetCoauthoringDcoument build its input, CheckinAsNewDocument uploads through WFileSaveCmd,
 * and IsCoauthoredDocument reads the checkout path. The selection always comes from the
 * "weldaVo.SelectedWObject" item or a one-element "weldaVo.SelectedWObjects" item, and
 * DocumentServer is shared state that SnapConnect and GetSelectedDocument write and most helpers
 * read.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using IManExt = WeldaVoWork.Extension.CoAuthor;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    public abstract partial class WCoauthoringBaseCmd : WBaseCommand
    {
        /// <summary>
        /// This relative path is joined to the folder of the calling assembly, or failing that the
        /// entry assembly, in LoadClassICommand.
        /// </summary>
        protected const string ASSEMBLY_IMANEXTCOAUTHOR = @"coauthoring\imanextcoauthor.dll";

        protected Utilities _oUtil;

        /// <summary>
        /// Passed to nrl.exe as the "/ProgID" switch; it must not be blank when RouteToNrl is true,
        /// or ExecuteNrl throws.
        /// </summary>
        protected string ClassicICommandProgID { get; set; }

        /// <summary>
        /// Defaults to true in the constructor; subclasses that run the extension in process set it
        /// to false.
        /// </summary>
        protected bool RouteToNrl { get; set; }

        /// <summary>
        /// Type name that subclasses pass to LoadClassICommand to create the extension command.
        /// </summary>
        protected string ClassicICommandFullName { get; set; }

        /// <summary>
        /// When true, a failed SnapConnect ends Execute. When false, execution goes on after such a
        /// failure, DocumentServer may stay unset, and Execute still returns 0 at the end.
        /// </summary>
        protected bool OnlineOnly { get; set; }

        protected WCoauthoringBaseCmd()
        {
            RouteToNrl = true;
            _oUtil = new Utilities();
            OnlineOnly = true;
        }

        public override long Execute()
        {
            Log.TraceEnter();
            long iReturn = base.Execute();
            if (iReturn != 0)
            {
                Log.TraceExit("base failure");
                return iReturn;
            }

            try
            {
                // SnapConnect always runs; OnlineOnly only decides whether its failure stops the
                // command.
                if ((iReturn = SnapConnect()) != 0 && OnlineOnly)
                {
                    Log.TraceExit("offline");
                    return iReturn;
                }

                if (RouteToNrl)
                {
                    // resolve this command to ICommand so that NRL can manage the behaviors

                    string sTempNrlFile = GenerateNrlFile();
                    // GenerateNrlFile throws rather than returning a bad path, and this check also
                    // covers the file vanishing before launch.
                    if (!File.Exists(sTempNrlFile))
                    {
                        throw new InvalidOperationException("failed to generate temp NRL file");
                    }

                    ExecuteNrl(sTempNrlFile);
                }
            }
            catch (Exception ex)
            {
                // Log the exception and comunicate to user if needed based on the preferences
                CheckCommonException(ex);
                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Builds the nrl.exe command line. For example, ProgID "imanextcoauthor.coauthorsharecmd"
        /// and file "%TEMP%\weldaVo\Work\k3f9a2b1.xq4.nrl" give: /imanextcoauthor.coauthorsharecmd
        /// /l "%TEMP%\weldaVo\Work\k3f9a2b1.xq4.nrl".
        /// </summary>
        protected void ExecuteNrl(string nrlFile)
        {
            IfIWorkProcessStartInfo oPSI = IWorkProcessStartInfo.CreateInstance();
            if (string.IsNullOrWhiteSpace(ClassicICommandProgID))
            {
                throw new InvalidOperationException("null classic ICommand prog id");
            }

            oPSI.Arguments = string.Format("/{0} /l \"{1}\"", ClassicICommandProgID, nrlFile);

            // CodeBase is a file URI; UriBuilder.Path with UnescapeDataString turns it into a
            // local path, so "%20" becomes a space, and nrl.exe is expected beside this assembly.
            UriBuilder oUri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string nrlExePath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(oUri.Path)), "nrl.exe");
            if (!File.Exists(nrlExePath))
            {
                // sanity check to avoid command line hack
                throw new InvalidDataException(string.Format("missing {0}", nrlExePath));
            }

            oPSI.FileName = nrlExePath;

            Log.Debug(string.Format("open nrl: {0}", oPSI.Arguments));
            // uint.MaxValue is ASFW_ANY in Win32, which lets the started process bring its window
            // to the foreground.
            IWorkNativeMethods.AllowSetForegroundWindow(uint.MaxValue);
            IWorkProcess.StartWithStartInfo(oPSI);
        }

        /// <summary>
        /// Picks random names under %TEMP%\weldaVo\Work until one does not exist, then writes a
        /// two-line reference. For server "dms1", database "ACTIVE", document 1234 and version 2
        /// the file holds "dms1" and then
        /// "!nrtdms:0:!session:dms1:!database:ACTIVE:!document:1234,2:".
        /// </summary>
        protected string GenerateNrlFile()
        {
            string sTempNrlFile = string.Empty;
            do
            {
                string curTempPath = Path.GetTempPath();
                sTempNrlFile = Path.Combine(curTempPath, @"weldaVo\Work\", Path.GetRandomFileName() + ".nrl");
            }while (File.Exists(sTempNrlFile));

            string sNrlTemplate = "{0}\n!nrtdms:0:!session:{0}:!database:{1}:!document:{2},{3}:\n";

            // GetSelectedDocument may replace DocumentServer, so the server name is read only
            // after this call.
            IWDocument oDocument = GetSelectedDocument();
            if (oDocument == null)
            {
                throw new InvalidDataException("cannot resolve selected document");
            }
            
            string sSelectedServerName = DocumentServer?.Display_name;
            if (string.IsNullOrWhiteSpace(sSelectedServerName))
            {
                throw new InvalidDataException("null selected server");
            }

            Dictionary<string, string> customProperties = null;
            object oObj = ContextItems.ObjectByName("weldaVo.Command.CustomProperties");
            if (oObj != null)
            {
                // Any other type of value here is rejected. Duplicate names make Dictionary.Add
                // throw, and values that are not strings are stored as null.
                IWContextItems ctxItems = oObj as IWContextItems;
                if (ctxItems == null)
                {
                    throw new ArgumentOutOfRangeException(string.Format("context item {0} data type is not IWContextItems", "weldaVo.Command.CustomProperties"));
                }

                customProperties = new Dictionary<string, string>();
                foreach (IWContextItem property in ctxItems)
                {
                    customProperties.Add(property.Name, property.Object as string);
                }
            }

            // The weldaVo\Work folder may not exist yet, and WriteAllText would fail without it.
            Directory.CreateDirectory(Path.GetDirectoryName(sTempNrlFile));
            File.WriteAllText(
                sTempNrlFile,
                string.Format(
                    sNrlTemplate,
                    sSelectedServerName,
                    oDocument.Database,
                    oDocument.DocNum,
                    oDocument.VersionNumber
                    ));

            // WritePrivateProfileString adds a [Command] section to the same file after the
            // reference lines. Only the first matching key in dictionary order is written, so when
            // both "param" and "command.param" exist, one of them is dropped.
            if (customProperties != null && customProperties.Count > 0)
            {
                foreach(KeyValuePair<string, string> kvp in customProperties)
                {
                    // This implementation is specific for the param keyValue and ignores rest of the
                    // user set context items in the hash. NRL.ini framework does not support more
                    // than one option values. configItems section is deprecated as well.
                    if (string.Compare(kvp.Key, "param", true) == 0 || string.Compare(kvp.Key, "command.param", true) == 0)
                    {
                        IWorkNativeMethods.WritePrivateProfileString("Command", "Param", kvp.Value, sTempNrlFile);
                        break;
                    }
                }
            }

            return sTempNrlFile;
        }

        /// <summary>
        /// Returns the selected object directly, leaving DocumentServer as it is, when
        /// "weldaVo.SelectedWObject" is already an IWDocument. Otherwise it resolves the server
        /// from the selected ID, falling back to the server manager, and throws if no server is
        /// found. A valid co-authored local file named in "weldaVo.Local.FileFullName" takes
        /// priority over the server document.
        /// </summary>
        protected IWDocument GetSelectedDocument()
        {
            IWDocument oDocument = ContextItems.ObjectByName("weldaVo.SelectedWObject") as IWDocument;
            if (oDocument != null)  // command executed outside the native explorer
            {
                return oDocument;
            }

            string sSelectedDocId = GetSelectedDocumentId();
            IWDocument oSelected = WDocumentManager.GetPartialDocumentInfoFromID(sSelectedDocId);
            // An ID without server information gives a null Server, which sends control into the
            // fallback below.
            DocumentServer = oSelected?.Server;

            IWDocument oDocInfo = null;
            if (DocumentServer == null)
            {
                // ID may not have server and database, thus, call the server manager to resolve the
                // server for the document

                IWObject oObject = GetSelectedWObject();
                // GetSelectedWObject throws if the selection is missing or not a single object.
                var oServer = WServerMgr.Instance.GetServerByID(oObject.ID);
                oDocInfo = oServer?.RestAgency.DocumentAgent.GetDocument(oObject);
                DocumentServer = oDocInfo?.Server;
            }

            if (DocumentServer == null)
            {
                throw new InvalidDataException("failed to resolve document server");
            }

            string sFileName = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
            // A name that is null or empty skips the co-authored path entirely.
            WCoauthoredDocument oCoauthoredDoc = string.IsNullOrEmpty(sFileName) ? null : new WCoauthoredDocument(sFileName);
            if (oCoauthoredDoc != null && oCoauthoredDoc.IsValid)
            {
                Log.Debug(string.Format("resolve co-authored document {0}", sFileName));
                return IWorkDocument.GetCoauthoredDocument(sFileName, DocumentServer, "imPortable");
            }

            // oDocInfo is already set when the fallback resolved the server; otherwise the
            // document is fetched here with the server just found.
            if (oDocInfo == null && !string.IsNullOrEmpty(sSelectedDocId))
            {
                IWObject oIdInfo = WIDManager.GetPartialObjectInfoFromID(sSelectedDocId);
                oDocInfo = DocumentServer.RestAgency.DocumentAgent.GetDocument(oIdInfo);
            }

            return oDocInfo;
        }

        /// <summary>
        /// Reads the selection ID in this order: a single IWObject item, then
        /// "weldaVo.SelectedWObjects" as an ArrayList or IWObjects holding exactly one entry. An
        /// ArrayList entry may be an IWObject or a plain ID string. A list of two entries throws
        /// ArgumentOutOfRangeException, and any other item type ends in the blank-ID
        /// InvalidDataException.
        /// </summary>
        private string GetSelectedDocumentId()
        {
            object oObj = ContextItems.ObjectByName("weldaVo.SelectedWObject");
            IWObject oSelectedObject = oObj as IWObject;
            if (oSelectedObject != null)
            {
                return oSelectedObject.ID;
            }

            string sDocId = string.Empty;
            oObj = ContextItems.ObjectByName("weldaVo.SelectedWObjects");
            if (oObj == null)
            {
                throw new ArgumentException(string.Format("missing context item {0}", "weldaVo.SelectedWObjects"));
            }

            // command executed from an 3rd-party application
            ArrayList oSelectedObjects = oObj as ArrayList;
            if (oSelectedObjects != null)
            {
                if (oSelectedObjects.Count != 1)
                {
                    throw new ArgumentOutOfRangeException(string.Format("context item {0} should contain only one element in the list", "weldaVo.SelectedWObjects"));
                }
                
                IWObject oSelected = oSelectedObjects[0] as IWObject;
                if (oSelected != null)
                {
                    sDocId = oSelected.ID;
                }
                else
                {
                    sDocId = oSelectedObjects[0] as string;
                }
            }
            else
            {
                IWObjects oObjects = oObj as IWObjects;
                if (oObjects != null)
                {
                    if (oObjects.Count != 1)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("context item {0} should contain one element in the list", "weldaVo.SelectedWObjects"));
                    }
                    sDocId = oObjects.Item(0).ID;
                }
            }

            if (string.IsNullOrWhiteSpace(sDocId))
            {
                throw new InvalidDataException("null selected document Id");
            }

            return sDocId;
        }

        /// <summary>
        /// Follows the same lookup as GetSelectedDocumentId, but an ArrayList entry that is a
        /// string gives null here, so a selection given as a bare ID string throws
        /// InvalidDataException in this method.
        /// </summary>
        private IWObject GetSelectedWObject()
        {
            object oObj = ContextItems.ObjectByName("weldaVo.SelectedWObject");
            IWObject oSelectedObject = oObj as IWObject;
            if (oSelectedObject != null)
            {
                return oSelectedObject;
            }

            oObj = ContextItems.ObjectByName("weldaVo.SelectedWObjects");
            if (oObj == null)
            {
                throw new ArgumentException(string.Format("missing context item {0}", "weldaVo.SelectedWObjects"));
            }

            IWObject oObject = null;

            // command executed from an 3rd-party application
            ArrayList oSelectedObjects = oObj as ArrayList;
            if (oSelectedObjects != null)
            {
                if (oSelectedObjects.Count != 1)
                {
                    throw new ArgumentOutOfRangeException(string.Format("context item {0} should contain only one element in the list", "weldaVo.SelectedWObjects"));
                }

                oObject = oSelectedObjects[0] as IWObject;
            }
            else
            {
                IWObjects oObjects = oObj as IWObjects;
                if (oObjects != null)
                {
                    if (oObjects.Count != 1)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("context item {0} should contain only one element in the list", "weldaVo.SelectedWObjects"));
                    }
                    oObject = oObjects.Item(0);
                }
            }

            if (oObject == null)
            {
                throw new InvalidDataException("null selected document");
            }

            return oObject;
        }

        /// <summary>
        /// Returns -1 with status NOTAPPLICABLE for portable documents, and -1 with FAILEDINIT when
        /// no connection can be made or the document's database is missing on the server. On
        /// success it stores the server in DocumentServer and returns 0. Exceptions from the
        /// selection lookup reach the catch in Execute.
        /// </summary>
        protected virtual int SnapConnect()
        {
            Log.TraceEnter();

            // resolve active movvable session by the selected document object
            WDocument oDocInfo = WDocumentManager.GetPartialDocumentInfoFromID(GetSelectedDocumentId());

            if (WPortableManager.IsPortableDocument(oDocInfo))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.CMDEXESTAT_NOTAPPLICABLE;
                Log.TraceExit("return : null, reason : not supported document type.");
                return -1;
            }

            IWWeldaVoServer oServer = WServerMgr.Instance.Connect2DocServer(oDocInfo, ContextItems);

            if (oServer == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.CMDEXESTAT_FAILEDINIT;
                Log.TraceExit("return : null, reason : no connection.");
                return -1;
            }

            if (!oServer.DatabaseExists(oDocInfo.Database))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.CMDEXESTAT_FAILEDINIT;
                Log.TraceExit("return : null, reason : database not available");
                return -1;
            }

            DocumentServer = oServer;

            Log.TraceExit();
            return 0;
        }

        /// <summary>
        /// Shared by most helpers. It is written by SnapConnect and may be overwritten by
        /// GetSelectedDocument.
        /// </summary>
        protected IWWeldaVoServer DocumentServer { get; set; }

        /// <summary>
        /// The wrapper combines the selected document with DocumentServer, so that server must
        /// already be resolved.
        /// </summary>
        protected IManExt.IfIWorkDocument GetCoauthoringDcoument()
        {
            IWDocument oDocument = GetSelectedDocument();
            if (oDocument == null)
            {
                throw new InvalidDataException("cannot resolve selected document");
            }

            var doc = IWorkDocument.CreateInstance(oDocument, DocumentServer);
            return doc;
        }

        /// <summary>
        /// Builds the standard input for extension commands. The lower-cased host process name sets
        /// CalledFromIntegration: "winword", "excel" and "powerpnt" give true, and anything else
        /// gives false. The session item is built from DocumentServer, so connect first.
        /// </summary>
        protected IManExt.IfIWorkContextItems InitContextItems()
        {
            IManExt.IfIWorkContextItems oContextItems = IWorkContextItems.NewInstance();
            oContextItems.Add("ParentWindow", (Int32)IWorkProcess.GetCurrentProcess().MainWindowHandle);    // workaround for passing IWin32Window

            bool bCalledFromIntegration = false;
            string sProc = IWorkProcess.GetCurrentProcess().ProcessName.ToLower();
            if (sProc == "winword" || sProc == "excel" || sProc == "powerpnt")
            {
                bCalledFromIntegration = true;
            }

            oContextItems.Add("IManExt.CalledFromIntegration", bCalledFromIntegration);
            oContextItems.Add("ApplicationName", sProc);
            oContextItems.Add("SelectedIManSession", IWorkSession.CreateInstance(DocumentServer));

            // workaround for a bug in old installed version of extension because there's no
            // corresponding options in neew preferences
            oContextItems.Add("IManExt.PreserveOldVersion", WOptionsManager.GetPreserveOldVersionInfo(Options));

            return oContextItems;
        }

        /// <summary>
        /// Looks for the co-authoring DLL beside the assembly that called this method and falls
        /// back to the entry assembly's folder, without checking that second path. It returns null
        /// when the created object is not an IfIWorkManagedCommand, and the callers turn that null
        /// into an InvalidDataException.
        /// </summary>
        protected IManExt.IfIWorkManagedCommand LoadClassICommand(string cmdFullName)
        {
            UriBuilder oUri = new UriBuilder(Assembly.GetCallingAssembly().CodeBase);
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(oUri.Path)), ASSEMBLY_IMANEXTCOAUTHOR);
            if (!IWorkFile.Exists(assemblyPath))
            {
                oUri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                assemblyPath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(oUri.Path)), ASSEMBLY_IMANEXTCOAUTHOR);
            }

            return IWorkActivator.CreateInstanceFromCurrentDirectory(assemblyPath, cmdFullName).Unwrap() as IManExt.IfIWorkManagedCommand;
        }

        /// <summary>
        /// Uploads checkinFileName as a new document through WFileSaveCmd. The save uses normal
        /// disposition, updates the footer, keeps the local file and takes its name from the
        /// original document's description.
        /// </summary>
        protected IWDocument CheckinAsNewDocument(IWDocument originalDoc, 
            string checkinFileName, 
            bool keepCheckedout)
        {
            Log.TraceEnter();

            // Upload
            WFileSaveCmd oSave = new WFileSaveCmd();
            WContextItems oCtxItems = new WContextItems();
            oSave.IsUIVisible = this.IsUIVisible;
            oSave.Options = Options;
            oSave.Initialize(oCtxItems as IWContextItems);
            oSave.weldaVoServer = DocumentServer;

            oCtxItems.Add("weldaVo.Save.SaveDisposition", IWEnumSaveDisposition.SAVEPLACE_NORMAL);
            oCtxItems.Add("weldaVo.Local.FileFullName", checkinFileName);
            oCtxItems.Add("weldaVo.Footer.UpdateBeforeUpload", true);
            oCtxItems.Add("weldaVo.Import.DeleteLocalFiles", false);
            oCtxItems.Add("weldaVo.Save.FileName", originalDoc.Description);

            // Either a non-zero result or a status other than OK counts as failure and yields null
            // without touching the original document.
            if (oSave.Execute() != 0
                || oSave.CommandExecuteStatus != IWCommandExecuteStatus.CMDEXESTAT_OK)
            {
                Log.TraceExit(oSave.CommandExecuteStatus.ToString());
                return null;
            }

            // verify new document is created
            var res = oCtxItems.ObjectByName("weldaVo.NewDocument") as IWDocument;
            if (res != null)
            {
                if (!keepCheckedout)
                {
                    DocumentServer.RestAgency.DocumentAgent.UnlockDocument(originalDoc);
                }
            }

            Log.TraceExit();
            return res;
        }

        /// <summary>
        /// Returns null when the custom-properties item is absent or is not IWContextItems;
        /// otherwise it returns the named entry's value.
        /// </summary>
        protected object GetCustomProperty(string propName)
        {
            var custProps = ContextItems.ObjectByName("weldaVo.Command.CustomProperties");
            if (custProps == null)
                return null;

            var custPropItems = custProps as IWContextItems;
            if (custPropItems == null)
                return null;

            return custPropItems.ObjectByName(propName);
        }

        /// <summary>
        /// Returns false when no server matches the ID. A null checkout info passes a null path to
        /// IsCoauthoredDocument.
        /// </summary>
        protected bool IsCoauthoredDocument(string docId)
        {
            var server = WServerMgr.Instance.GetServerByID(docId);
            if (server == null)
                return false;

            var co = server.RestAgency.DocumentAgent.GetDocumentCheckoutInfo(new WObject((string)null, docId));
            return WCoauthoredDocument.IsCoauthoredDocument(co?.checkout_path);
        }
    }
}
