/*
 * Shows a document's version history in a web dialog and, if the user chose to open a different
 * version there, opens that version read-only without checkout. Execute resolves the document from
 * a document in the context, an online object fetched through WRequestOnlineObjectsCmd, a local
 * file path, or a selection prompt on the preferred server. After the dialog closes,
 * OnCloseRequest reads the JSON it returned and compares the chosen version with _activeDocument.
 * It then hands that version to OpenDocument, which runs WFileOpenCmd and stores the opened
 * objects back in the context items. Reconnect and notify are handled alike, repeating the
 * resolution or dialog step rather than ending the command.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// COM-visible document command; Execute returns 0 after the dialog closes, 1 on cancel or when
    /// no document is found, -1 on connection or other failure, or the nonzero snap-connect result.
    /// </summary>
    [ComVisible(true)]
    [Guid("6D19FB20-B7C9-4B76-B5CF-717E679441F7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WDocVersionsCmd")]
    [DefaultMember("Name")]
    public class WDocVersionsCmd : WBaseCommand
    {
        /// <summary>
        /// Used only for the selection prompt.
        /// </summary>
        private readonly Utilities _oUtil;
        private readonly ArrayList _acceptedContextItems;
        /// <summary>
        /// Names the context item that OpenDocument sets after a version is opened.
        /// </summary>
        private readonly ArrayList _returnedContextItems;
        /// <summary>
        /// Document shown in the dialog, kept so OnCloseRequest can tell whether the chosen version
        /// differs from it.
        /// </summary>
        private IWDocument _activeDocument;
        public override System.Collections.ArrayList AcceptedContextItems
        {
            get { return _acceptedContextItems; }
        }

        /// <summary>
        /// Leaves ContextItems null; they must be supplied before Execute, which reads them
        /// directly.
        /// </summary>
        public WDocVersionsCmd()
        {
            Name = "weldaVo.iwCommands.WDocVersionsCmd";
            CommandType = IWCommandType.iwCmdTypeDocumentCmd;
            ContextItems = null;
            _oUtil = new Utilities();
            _acceptedContextItems = new System.Collections.ArrayList();
            _returnedContextItems = new System.Collections.ArrayList();
            InitContextItemsHelper();
        }

        /// <summary>
        /// base.Execute runs once per call. The outer loop repeats resolution on reconnect or
        /// notify, and the inner loop repeats the dialog after a failure whose handler asks for it.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            // Declared outside the loop, so a server found in one pass is reused by the next, and
            // the connect step for a resolved document is skipped.
            IWWeldaVoServer server = null;
            base.Execute();
            long retVal = -1;
            while (true)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusReady;
                IWEnumCallbackStatusType enumCallbackStatus = IWEnumCallbackStatusType.iwSuccess;
                IWDocument wDoc = null;
                try
                {
                    object obj = null;
                    IWCommand thisCmd = this as IWCommand;
                    wDoc = ContextItems.ObjectByName("weldaVo.SelectedWObject") as IWDocument;
                    if (wDoc == null)
                    {
                        // In Quick Access pane
                        var selectedOnlineObj = ContextItems.ObjectByName("weldaVo.SelectedWObject");
                        // The context item was present but not an IWDocument, so it is resolved as
                        // an online object after its server is confirmed online; a missing or
                        // offline server returns -1.
                        if (selectedOnlineObj != null)
                        {
                            server = WServerMgr.Instance.Connect2DocServerByWObject(selectedOnlineObj as IWObject, ContextItems);
                            if (server == null || server.IsConnected != IWEnumConnectionMode.iwConnectionModeOnline)
                            {
                                return -1;
                            }
                            // Only the first returned object is kept; an empty or non-document
                            // result leaves wDoc null, and the local path is tried.
                            var cmd = new WRequestOnlineObjectsCmd()
                            {
                                Options = Options,
                                BrowseObjectType = IWEnumBrowseObjectType.iwBrowseObjectTypeDocuments,
                                SelectedDoc = selectedOnlineObj as IWObject,
                            };
                            cmd.Initialize(ContextItems);
                            cmd.Execute();
                            wDoc = ((cmd.ReturnedObjects?.Count > 0) ?
                                cmd.ReturnedObjects.Item(0) as IWDocument : null);
                        }
                    }
                    // Local windows explorer file path
                    if (wDoc == null)
                    {
                        string fileFullName = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                        if (!string.IsNullOrEmpty(fileFullName))
                        {
                            wDoc = (WDocumentManager.GetWObjectFromPath(fileFullName));
                        }
                    }

                    if (wDoc != null)
                    {
                        // Connects through the document when no earlier step set the server; the
                        // server must be online.
                        if (server == null)
                        {
                            server = WServerMgr.Instance.Connect2DocServer(wDoc, ContextItems);
                            if (server == null || server.IsConnected != IWEnumConnectionMode.iwConnectionModeOnline)
                            {
                                return -1;
                            }
                        }
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusSuccess;
                    }
                    else
                    {
                        // Nothing in the context named a document, so the user is prompted on the
                        // preferred server. HandleSnapConnect may change server through ref, and a
                        // nonzero result is returned as is.
                        server = WServerMgr.Instance.PreferredServer;
                        retVal = Utilities.HandleSnapConnect(this, ref server);
                        if (retVal != 0)
                        {
                            return retVal;
                        }
                        object wObjects = _oUtil.GetSelectedObjects(ref thisCmd, "weldaVo.SelectedWObjects", false, IWEnumFormType.iwFormOneOrManyDocuments, IWEnumObjectSelectionType.iwSelectDocument, ref obj, ref enumCallbackStatus);
                        ArrayList selObjs = wObjects as ArrayList;
                        WObjects selWObjs = wObjects as WObjects;
                        if ((selObjs != null && selObjs.Count > 0) || (selWObjs != null && selWObjs.Count > 0))
                        {
                            WRequestOnlineObjectsCmd cmd = new WRequestOnlineObjectsCmd()
                            {
                                Options = Options,
                                BrowseObjectType = IWEnumBrowseObjectType.iwBrowseObjectTypeDocuments
                            };
                            // Stops at the first entry that resolves to a document: with entries
                            // that yield nothing, a document, and a document, the loop ends at
                            // index 1.
                            int loopCount = selWObjs != null ? selWObjs.Count : selObjs.Count;
                            for (int i = 0; i < loopCount; i++)
                            {
                                if (selWObjs != null)
                                {
                                    wDoc = (selWObjs.Item(i) as IWDocument);
                                }
                                else
                                {
                                    // ArrayList entries are fetched one by one by re-initialising
                                    // and running the same request command.
                                    cmd.SelectedDoc = selObjs[i] as IWObject;
                                    cmd.Initialize(ContextItems);
                                    cmd.Execute();
                                    wDoc = (cmd.ReturnedObjects?.Count > 0) ? cmd.ReturnedObjects.Item(0) as IWDocument : null;
                                }
                                if (wDoc != null)
                                {
                                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusSuccess;
                                    break;
                                }
                            }
                        }
                    }
                    // Cancel from the prompt ends with 1 after the cancel event.
                    if (enumCallbackStatus == IWEnumCallbackStatusType.iwCancel)
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusCanceled;
                        Fire_OnCancel();
                        Log.TraceExit("status: IWEnumCallbackStatusType.iwCancel");
                        return 1;
                    }
                    else if (enumCallbackStatus == IWEnumCallbackStatusType.iwReconnect ||
                             enumCallbackStatus == IWEnumCallbackStatusType.iwNotify)
                    {
                        // Reconnect is treated like notify here: the UI is made visible and
                        // resolution repeats in the same Execute call without base.Execute.
                        IsUIVisible = true;
                        continue;
                    }

                }
                catch (WebException wEx)
                {
                    // Web errors during resolution: reconnect or notify retries resolution with
                    // the UI visible, and any other outcome returns -1.
                    IWEnumCallbackStatusType tmpCallBackStatus = IWEnumCallbackStatusType.iwSuccess;
                    Utilities.CheckWebException(wEx, this, ref tmpCallBackStatus, isSynchronousCommand: true);
                    if (tmpCallBackStatus == IWEnumCallbackStatusType.iwReconnect ||
                        tmpCallBackStatus == IWEnumCallbackStatusType.iwNotify)
                    {
                        IsUIVisible = true;
                        continue;
                    }
                    Log.TraceExit();
                    return -1;
                }

                // Set only by a handled web error in the dialog step, so the outer loop resolves
                // the document again.
                bool retry = false;
                while (true)
                {
                    try
                    {
                        // No document from any source ends as 1 with Completed status.
                        if (wDoc == null && CommandExecuteStatus != IWCommandExecuteStatus.iwCmdExecuteStatusCanceled)
                        {
                            CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusCompleted;
                            Log.TraceExit("No file to view.");
                            return 1;
                        }
                        // Stored before the dialog so OnCloseRequest can compare IDs.
                        _activeDocument = wDoc;
                        // Factory-built form using the server's REST host and token; the route and
                        // ID select the versions page for this document.
                        var form = (iwForms.iwCommonDocumentForm.CreateInstance as Func<string /*url*/, object /*token*/, IfiwCommonDocumentForm>).Invoke(server?.RestHostUrl, server?.Token);
                        (form as IfbaseWebForm).FormText = LocalizableResources.IDS_VERSION_DIALOG_TITLE;
                        (form as IfbaseWebForm).Route = "/work/dialogs/versions/";
                        (form as IfbaseWebForm).AddURLParameter("id", wDoc.ID);
                        (form as IfbaseWebForm).AddURLParameter("protocol", "external");
                        (form as IfbaseWebForm).AddURLParameter("host", IWorkProcess.GetCurrentProcess.Invoke().ProcessName);
                        (form as IfbaseWebForm).AddURLParameter("version", "10.0");
                        (form as IfbaseWebForm).AddURLParameter("locale", iwForms.Options.Locale);
                        // Location is left, top, right, bottom, so {0, 0, 1000, 700} gives a 1000
                        // by 700 form at the origin. Without it, the client size is three fifths
                        // of the working-area width by half its height.
                        var location = ContextItems.ObjectByName("weldaVo.Window.Location") as int[];
                        if (location == null)
                        {
                            (form as IfbaseWebForm).FormClientSize = new Size(SystemInformation.WorkingArea.Width * 3 / 5,
                                SystemInformation.WorkingArea.Height / 2);
                        }
                        else
                        {
                            (form as IfbaseWebForm).FormSize = new Size(location[2] - location[0], location[3] - location[1]);
                            (form as IfbaseWebForm).FormLocation = new Point(location[0], location[1]);
                        }
                        if (!string.IsNullOrEmpty(server?.LoginUserID) && !string.IsNullOrEmpty(server?.CustomerID))
                        {
                            (form as IfbaseWebForm).AddURLParameter("userId", server.LoginUserID);
                            (form as IfbaseWebForm).AddURLParameter("customerId", server.CustomerID);
                        }
                        form.ShowForm();
                        // Reads the dialog's output before the form is disposed.
                        OnCloseRequest(form);
                        form.DisposeForm();
                        Fire_ExecuteSucceeded(ref enumCallbackStatus);
                        // No done flag is needed: the break after the try ends the inner loop, and
                        // retry stays false, which ends the outer loop too.
                        retVal = 0;
                    }
                    catch (WebException e)
                    {
                        // Reconnect or notify from the dialog sets retry and leaves this loop so
                        // resolution runs again; other outcomes return -1.
                        IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwSuccess;
                        Utilities.CheckWebException(e, this, ref enumStatus, isSynchronousCommand: true);
                        if (enumStatus == IWEnumCallbackStatusType.iwReconnect ||
                            enumStatus == IWEnumCallbackStatusType.iwNotify)
                        {
                            retry = true;
                            break;
                        }
                        Log.TraceExit();
                        return -1;
                    }
                    catch (Exception ie)
                    {
                        // If the failure handler answers reconnect or notify, the dialog is shown
                        // again with the UI visible. Otherwise the error box appears unless a
                        // weldaVo.UnitTest item is set, and -1 is returned.
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusFailed;
                        IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwSuccess;
                        object o = null;
                        Fire_ExecuteFailed(ie, ref o, ref enumStatus);
                        if (enumStatus == IWEnumCallbackStatusType.iwReconnect ||
                            enumStatus == IWEnumCallbackStatusType.iwNotify)
                        {
                            IsUIVisible = true;
                            continue;
                        }
                        if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                        {
                            using (new EnableThemingInScope(true))
                            {
                                iwErrorBox.Show(ie, this.ToString());
                            }
                        }
                        Log.TraceExit();
                        return -1;
                    }
                    break;
                }
                if (!retry)
                {
                    break;
                }
            }

            Log.TraceExit();
            return retVal;
        }

        /// <summary>
        /// GetVersionIDFromJson extracts a command and an object from the dialog's output. A
        /// version is opened only when the command is open and its ID differs from
        /// _activeDocument's ID, both compared without case.
        /// </summary>
        private void OnCloseRequest(IfiwCommonDocumentForm form)
        {
            if (form != null)
            {
                Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetVersionIDFromJson(Convert.ToString(form.DocumentOutputParameters), out string command, out IWObject wDocObj);
                if (wDocObj != null && !string.IsNullOrEmpty(wDocObj.ID) &&
                    string.Compare(command, @"open", true) == 0 && string.Compare(_activeDocument.ID, wDocObj.ID, true) != 0)
                {
                    // An object without a database is replaced by partial object info looked up
                    // from its ID before opening.
                    if (string.IsNullOrEmpty(wDocObj.Database))
                    {
                        wDocObj = Com.weldaVo.iwCommandUtilities.WIDManager.GetPartialObjectInfoFromID(wDocObj.ID);
                    }
                    OpenDocument(wDocObj);
                }
            }
        }

        /// <summary>
        /// Runs WFileOpenCmd read-only and without checkout, using this command's context items
        /// with the chosen object set as weldaVo.SelectedWObject. On a 0 result,
        /// weldaVo.SelectedWObjects is read and added back as IWObjects.
        /// </summary>
        private void OpenDocument(IWObject cmdObj)
        {
            WFileOpenCmd fileCmd = new WFileOpenCmd() { FileOperation = IWEnumAttemptFileOperation.iwFileOperationOpenNoCheckout | IWEnumAttemptFileOperation.iwFileOperationOpenReadOnly };
            var contextItems = ContextItems;
            contextItems.Add("weldaVo.SelectedWObject", cmdObj);
            fileCmd.Initialize(contextItems);
            if (fileCmd.Execute() == 0)
            {
                var objs = contextItems.ObjectByName("weldaVo.SelectedWObjects");
                if (objs != null)
                {
                    IWObjects wobjects = objs as IWObjects;
                    if (cmdObj != null)
                    {
                        ContextItems.Add("weldaVo.SelectedWObjects", wobjects);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the two context items read to find the document and the one set after a
        /// version is opened.
        /// </summary>
        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add("weldaVo.SelectedWObject");
            _acceptedContextItems.Add("weldaVo.Local.FileFullName");
            _returnedContextItems.Add("weldaVo.SelectedWObjects");
        }
    }
}
