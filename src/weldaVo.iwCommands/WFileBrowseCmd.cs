using System;
using System.Collections;
using System.Runtime.InteropServices;
using iwForms;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Base of the open commands: finds the documents the command acts on and the version of each
    /// that its file operation acts on. A caller that knows the documents gives them in the context
    /// items (weldaVo.SelectedWObjects, weldaVo.SelectedWObject or weldaVo.Open.SelectedDocuments)
    /// and no picker shows; otherwise the user picks them in the open form of the server. The
    /// documents go back as weldaVo.SelectedWObjects. Execute returns 0, 1 when the user
    /// cancelled or picked nothing, -1 when there is no connection.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class WFileBrowseCmd : WBaseCommand
    {
        protected const long RESULT_SUCCESS = (long)IWExecuteStatus.IW_EXECUTE_STATUS_SUCCESS;
        protected const long RESULT_FAIL = (long)IWExecuteStatus.IW_EXECUTE_STATUS_FAILURE;

        protected IWWeldaVoServer _server;
        protected WServerMgr _serverMgr = WServerMgr.Instance;

        public WFileBrowseCmd()
        {
            Name = "weldaVo.iwCommands.WFileBrowseCmd";
            CommandType = IWCommandType.Command;
            SelectionType = IWEnumSelectionType.MULTIPLE;
        }

        /// <summary>
        /// What the command attempts with the documents' files; the version picker may change it
        /// (an edit of a document checked out by someone else becomes a download).
        /// </summary>
        public IWEnumAttemptFileOperation FileOperation { get; set; }

        public override long Execute()
        {
            base.Execute();
            if (ContextItems == null)
            {
                ContextItems = new WContextItems();
            }

            IWObjects selected = GetSelectedObjects(this, out _server);
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwCESUserCanceledCommand)
            {
                return 1;
            }
            if (CommandExecuteStatus == IWCommandExecuteStatus.iwCESNoConnection)
            {
                return -1;
            }
            if (selected == null || selected.Count == 0)
            {
                return 1;
            }

            bool noVersionPrompts = Utilities.GetCtx(ContextItems, "weldaVo.NoVersionPrompts");
            var documents = new WObjects();
            foreach (IWObject wObj in selected)
            {
                if (wObj is IWFolder || wObj is IWWorkspace)
                {
                    // A folder or workspace picked with documents stays as it is.
                    documents.AddItem(wObj);
                    continue;
                }
                IWEnumAttemptFileOperation op = FileOperation;
                IWDocument doc = GetActualDocument(wObj, ref op, noVersionPrompts);
                if (op == IWEnumAttemptFileOperation.IW_FOP_CANCEL)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCESUserCanceledCommand;
                    return 1;
                }
                FileOperation = op;
                if (doc != null)
                {
                    documents.AddItem(doc);
                }
                else if (CommandExecuteStatus == IWCommandExecuteStatus.IW_CMDEX_FAILEDBYEXCEPTION)
                {
                    return -1;
                }
                else
                {
                    Utilities.Prompt(this, wObj as IWDocument ?? WDocumentManager.GetPartialDocumentInfoFromID(wObj.ID), _server);
                }
            }
            if (documents.Count == 0)
            {
                return -1;
            }
            ContextItems.Add("weldaVo.SelectedWObjects", documents);
            return 0;
        }

        /// <summary>
        /// The objects of the context items, as Utilities.GetSelectedWObjects finds them; when the
        /// caller gave none, those the user picks in the open form of the preferred server.
        /// </summary>
        protected virtual IWObjects GetSelectedObjects(IWCommand wCmd, out IWWeldaVoServer docServer)
        {
            IWObjects selected = Utilities.GetSelectedWObjects(wCmd, out docServer);
            if (selected != null && selected.Count > 0 || CommandExecuteStatus == IWCommandExecuteStatus.iwCESUserCanceledCommand
                || CommandExecuteStatus == IWCommandExecuteStatus.iwCESNoConnection)
            {
                return selected;
            }
            if (Utilities.GetCtx(ContextItems, "weldaVo.UnitTest"))
            {
                return null;
            }
            return PickObjects(out docServer);
        }

        /// <summary>
        /// Shows the open form of the preferred server with the caption, actions and type filters
        /// of the context items; the action the user chose goes back as weldaVo.SelectedCommand.
        /// </summary>
        private IWObjects PickObjects(out IWWeldaVoServer docServer)
        {
            docServer = _serverMgr.PreferredServer;
            if (Utilities.HandleSnapConnect(this, ref docServer) != 0)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCESNoConnection;
                return null;
            }
            var actions = ContextItems.ObjectByName("weldaVo.CommandList") as ArrayList
                ?? new ArrayList { $"{LocalizableResources.OP_OPEN}@{(int)FileOperation}" };
            var properties = new WOpenFormProperties
            {
                Caption = ContextItems.ObjectByName("weldaVo.Browse.Caption") as string ?? LocalizableResources.S_WOPENCMD_LABEL,
                Actions = actions,
                SelectionType = SelectionType,
                DocumentTypeFilters = ListHelper.ConvertStringListToArrayList(ContextItems.ObjectByName("weldaVo.Browse.FilterTypes")),
                SelectedFilterIndex = Convert.ToInt32(ContextItems.ObjectByName("weldaVo.Browse.TypesIndex") ?? 0),
            };
            object hWnd = ContextItems.ObjectByName("weldaVo.ParentWindow");
            IWFormReturnResults results = WOpenFormBuilder.ShowForm(docServer, properties, hWnd);
            if (results == null || results.SelectedActionID == -1)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCESUserCanceledCommand;
                return null;
            }
            ContextItems.Add("weldaVo.SelectedCommand", results.SelectedActionID);
            return results.SelectedWObjects;
        }

        /// <summary>
        /// The version of the object that the file operation acts on, as the version picker finds
        /// it (latest or selected, with its prompts); op comes back as the picker leaves it, null
        /// when there is none.
        /// </summary>
        protected virtual IWDocument GetActualDocument(object wObj, ref IWEnumAttemptFileOperation op, bool bNoVerPrompts = false)
        {
            IWPickFile picker = new InternalPickOnlineFile(this, wObj)
            {
                FileOperation = op,
                ApplicationName = ContextItems?.ObjectByName("ApplicationName") as string,
                IntegratedApplication = ContextItems?.ObjectByName("IntegratedApplication") as IWIntegratedApplication,
                AlwaysLatest = Utilities.GetCtx(ContextItems, "weldaVo.AlwaysLatestVersion"),
                NoVersionPrompts = bNoVerPrompts,
                NoUITest = Utilities.GetCtx(ContextItems, "weldaVo.UnitTest"),
            };
            IWDocument doc = picker.GetPreferredVersion;
            op = picker.FileOperation;
            return doc;
        }
    }
}
