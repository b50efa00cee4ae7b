/*
 * Gets a Graph auth token, and optionally the Graph ID of a mail item, by loading a managed
 * command from the co-authoring assembly and storing the results in the context items. Execute
 * reads the mailbox and MAPI entry IDs, loads the command with LoadClassICommand, runs it with
 * context items built by InitContextItems, connects, then writes the token and, when both IDs are
 * present, the Graph ID.
 */
using WeldaVoWork.Extension.CoAuthor;
using System;
using System.IO;
using System.Reflection;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IfIWorkContextItems = WeldaVoWork.Extension.CoAuthor.IfIWorkContextItems;
using IfIWorkManagedCommand = WeldaVoWork.Extension.CoAuthor.IfIWorkManagedCommand;
using IWorkContextItems = Com.weldaVo.iwCommandUtilities.IWorkContextItems;
using Util = weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("7721B99B-DDED-433E-8B06-473E9ABDB2D6")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("weldaVo.iwCommands.WOutlookGraphConnectorCmd")]
    [System.Reflection.DefaultMember("Name")]
    public class WOutlookGraphConnectorCmd : WBaseCommand
    {
        protected string ClassicICommandProgID { get; set; }
        protected bool RouteToNrl { get; set; }
        protected string ClassicICommandFullName { get; set; }
        protected bool OnlineOnly { get; set; }
        /// <summary>
        /// Relative path of the assembly, resolved first against the calling assembly's folder and
        /// then against the entry assembly's folder.
        /// </summary>
        protected string ASSEMBLY_IMANEXTCOAUTHOR = @"coauthoring\imanextcoauthor.dll";

        public WOutlookGraphConnectorCmd()
        {
            Name = "weldaVo.iwCommands.WOutlookGraphConnectorCmd";    // name of the command

            ClassicICommandProgID = "imanextcoauthor.OutlookGraphConnectorCmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.OutlookGraphConnectorCmd";
        }

        public override long Execute()
        {
            Util.Log.TraceEnter();
            long retVal = base.Execute();
            // A nonzero base result is returned as is, before anything is loaded.
            if (retVal != 0)
            {
                Util.Log.TraceExit();
                return retVal;
            }

            try
            {
                IWContextItems cItems = ContextItems;
                string mailboxID = cItems.ObjectByName("weldaVo.MailboxID")?.ToString();
                string mapiEntryID = cItems.ObjectByName("weldaVo.MAPIEntryID")?.ToString();
                var tmpobject = LoadClassICommand(ClassicICommandFullName);
                IOutlookGraphConnector selectWinForm = tmpobject as IOutlookGraphConnector;
                // The loaded command must implement IOutlookGraphConnector; otherwise the throw is
                // caught below and Execute returns -1.
                if (selectWinForm == null)
                {
                    throw new InvalidDataException($"command does not support IfCoAuthorShareCmd");
                }

                IfIWorkContextItems icItems = InitContextItems();
                ((IfIWorkManagedCommand)selectWinForm).Execute(icItems, IWorkOptions.CreateInstance(null, Options));
                selectWinForm.ConnectEx();

                // The Graph ID is looked up only when both IDs are present; the token is stored in
                // every successful run.
                if (!string.IsNullOrEmpty(mailboxID) && !string.IsNullOrEmpty(mapiEntryID))
                {
                    string graphID = selectWinForm.GetGraphID(mailboxID, mapiEntryID);
                    cItems.Add("weldaVo.MailGraphID", graphID);
                }
                cItems.Add("weldaVo.GraphAuthToken", selectWinForm.GetAuthToken());
            }
            catch (Exception eX)
            {
                // Any failure is passed to CheckCommonException and gives -1.
                CheckCommonException(eX);
                Util.Log.TraceExit();
                return -1;
            }
            Util.Log.TraceExit();
            return 0;
        }
        /// <summary>
        /// Passes the host's main window handle as an int. The integration flag is set for the
        /// lower-cased process names winword, excel and powerpnt; for example, "WINWORD" becomes
        /// "winword" and gives true.
        /// </summary>
        protected IfIWorkContextItems InitContextItems()
        {
            IfIWorkContextItems icItems = IWorkContextItems.NewInstance();
            icItems.Add("ParentWindow", (int)IWorkProcess.GetCurrentProcess().MainWindowHandle);
            bool isCalledByIManextCmd = false;
            string appName = IWorkProcess.GetCurrentProcess().ProcessName.ToLower();
            if (appName == "winword" || appName == "excel" || appName == "powerpnt")
            {
                isCalledByIManextCmd = true;
            }
            icItems.Add("IManExt.CalledFromIntegration", isCalledByIManextCmd);
            icItems.Add("ApplicationName", appName);
            return icItems;
        }

        protected IfIWorkManagedCommand LoadClassICommand(string cmdFullName)
        {
            // CodeBase is a URI, so the path is unescaped (for example, %20 becomes a space)
            // before its directory is taken.
            var currentAsmPath = new UriBuilder(Assembly.GetCallingAssembly().CodeBase);
            string ClassicWeldaVoFile = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(currentAsmPath.Path)), ASSEMBLY_IMANEXTCOAUTHOR);

            // Falls back to the entry assembly's folder when the file is not beside the calling
            // assembly.
            if (!IWorkFile.Exists(ClassicWeldaVoFile))
            {
                var entryAsmPath = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                ClassicWeldaVoFile = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(entryAsmPath.Path)), ASSEMBLY_IMANEXTCOAUTHOR);
            }
            // Returns null if the created object is not an IfIWorkManagedCommand.
            return IWorkActivator.CreateInstanceFromCurrentDirectory(ClassicWeldaVoFile, cmdFullName).Unwrap() as IfIWorkManagedCommand;
        }
    }
}
