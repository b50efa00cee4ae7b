/*
 * Shows a document's properties in a web dialog and, when the dialog returns an updated profile,
 * writes that profile back to the local file and may move the file's recorded path. Execute first
 * resolves the document from the context items. It tries, in order, an IWDocument passed directly,
 * an online object fetched through WRequestOnlineObjectsCmd, a local file path, and finally a
 * selection prompt on the preferred server. It then makes sure the document's server is online,
 * opens the dialog with that server's REST host and token, and parses the JSON the dialog returns.
 * Reconnect outcomes restart the whole command, and notify outcomes send control back to the
 * selection or dialog step instead of ending it.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DataOperationHelpers = weldaVo.Utilities.ExtensionMethods;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// COM-visible document command whose Execute returns 0 after the dialog has been handled, 1 on
    /// cancel or when no document is found, -1 on connection or other failure, or the nonzero
    /// result of the snap-connect step.
    /// </summary>
    [ComVisible(true)]
    [Guid("4900A6F6-3417-41E8-89CD-CD3306D62DBD")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("weldaVo.iwCommands.WDocPropertiesCmd")]
    [DefaultMember("Name")]
    public class WDocPropertiesCmd : WBaseCommand
    {
        /// <summary>
        /// Used only for the selection prompt, which runs when no document comes from the context
        /// items.
        /// </summary>
        private readonly Utilities _oUtil;
        /// <summary>
        /// Names of the context items this command reads; filled once by InitContextItemsHelper and
        /// exposed through AcceptedContextItems.
        /// </summary>
        private readonly ArrayList _acceptedContextItems;
        /// <summary>
        /// Connection used to build the dialog. Being a field, it keeps its value across restarts
        /// and across Execute calls, so the connect step for a resolved document is skipped when it
        /// is already set.
        /// </summary>
        private IWWeldaVoServer _server;
        public override System.Collections.ArrayList AcceptedContextItems
        {
            get { return _acceptedContextItems; }
        }

        /// <summary>
        /// Sets the command identity and document-command type and leaves ContextItems null;
        /// Execute reads ContextItems directly, so they must be supplied before it runs.
        /// </summary>
        public WDocPropertiesCmd()
        {
            Name = "weldaVo.iwCommands.WDocPropertiesCmd";
            CommandType = IWCommandType.iwCmdTypeDocumentCmd;
            ContextItems = null;
            _oUtil = new Utilities();
            _acceptedContextItems = new System.Collections.ArrayList();
            InitContextItemsHelper();
        }

        /// <summary>
        /// The outer loop restarts from base.Execute when a reconnect is requested. The inner loop
        /// repeats document resolution after a notify until the dialog has been handled (done) or a
        /// restart is needed.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            long ret;
            while (true)
            {
                // Called at the start of every pass, including each restart after a reconnect.
                base.Execute();
                ret = -1;
                bool restart = false;
                bool done = false;
                while (!restart && !done)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusReady;
                    IWEnumCallbackStatusType enumCallbackStatus = IWEnumCallbackStatusType.iwSuccess;
                    IWDocument wDoc = null;
                    try
                    {
                        var obj = (object)null;
                        var thisCmd = this as IWCommand;
                        // A context item that is already an IWDocument is used as is, with no
                        // server lookup at this point.
                        wDoc = ContextItems.ObjectByName("weldaVo.SelectedWObject") as IWDocument;
                        if (wDoc == null)
                        {
                            // In Quick Access pane
                            var selectedOnlineObj = ContextItems.ObjectByName("weldaVo.SelectedWObject");
                            // The same context item held something other than an IWDocument, so it
                            // is treated as an online object; its server must be reachable and
                            // online or the command returns -1.
                            if (selectedOnlineObj != null)
                            {
                                _server = WServerMgr.Instance.Connect2DocServerByWObject(selectedOnlineObj as IWObject, ContextItems);
                                if (_server == null || _server.IsConnected != IWEnumConnectionMode.iwConnectionModeOnline)
                                {
                                    Log.TraceExit();
                                    return -1;
                                }
                                // Asks the server for the document behind the selected object.
                                // Only the first returned object is kept, and an empty or
                                // non-document result leaves wDoc null so the local path is tried
                                // next.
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
                            // Fallback for a file chosen in the file explorer: the document is
                            // built from its local path.
                            string fileFullName = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                            if (!string.IsNullOrEmpty(fileFullName))
                            {
                                wDoc = (WDocumentManager.GetWObjectFromPath(fileFullName));
                            }
                        }

                        if (wDoc != null)
                        {
                            // Skipped when the Quick Access branch or an earlier pass already set
                            // _server; otherwise the server is found from the document itself and
                            // must be online.
                            if (_server == null)
                            {
                                _server = WServerMgr.Instance.Connect2DocServer(wDoc, ContextItems);
                                if (_server == null || _server.IsConnected != IWEnumConnectionMode.iwConnectionModeOnline)
                                {
                                    Log.TraceExit();
                                    return -1;
                                }
                            }
                            CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusSuccess;
                        }
                        else
                        {
                            // Nothing in the context named a document, so the user is prompted on
                            // the preferred server. HandleSnapConnect may replace _server through
                            // the ref argument, and any nonzero result ends the command with that
                            // value.
                            _server = WServerMgr.Instance.PreferredServer;
                            ret = Utilities.HandleSnapConnect(this, ref _server);
                            if (ret != 0)
                            {
                                Log.TraceExit();
                                return ret;
                            }
                            // The prompt can return either an ArrayList of online objects or a
                            // WObjects collection, and it reports the user's choice through
                            // enumCallbackStatus.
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
                                // Records the browse type in the shared context items, which are
                                // also passed to each WRequestOnlineObjectsCmd.Initialize call
                                // below.
                                ContextItems.Add("weldaVo.Browse.ObjectType", IWEnumBrowseObjectType.iwBrowseObjectTypeDocuments);
                                // Only the first entry that resolves to a document is used. For
                                // example, with three entries where the first yields nothing and
                                // the second yields a document, the loop stops at index 1 and the
                                // third is never requested.
                                int loopCount = selWObjs != null ? selWObjs.Count : selObjs.Count;
                                for (int i = 0; i < loopCount; i++)
                                {
                                    if (selWObjs != null)
                                    {
                                        wDoc = (selWObjs.Item(i) as IWDocument);
                                    }
                                    else
                                    {
                                        // ArrayList entries still need a server request, so the
                                        // same request command is re-initialised and run for each
                                        // entry.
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
                        // On reconnect, the continue re-tests the inner loop condition, which is
                        // now false, so control reaches the restart check and the command starts
                        // again from base.Execute.
                        if (enumCallbackStatus == IWEnumCallbackStatusType.iwReconnect)
                        {
                            // 303437 - Item is deleted from Quick Access list when Persona is changed
                            // No need to delete QA item during reconnection, so use continue here
                            restart = true;
                            continue;
                        }
                        else if (enumCallbackStatus == IWEnumCallbackStatusType.iwCancel)
                        {
                            // Cancel is reported as 1, not as a failure, after the cancel event is
                            // raised.
                            CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusCanceled;
                            Fire_OnCancel();
                            Log.TraceExit("status: IWEnumCallbackStatusType.iwCancel");
                            return 1;
                        }
                        else if (enumCallbackStatus == IWEnumCallbackStatusType.iwNotify)
                        {
                            // Notify makes the UI visible and repeats the resolution step in the
                            // same pass, without calling base.Execute again.
                            IsUIVisible = true;
                            continue;
                        }

                    }
                    catch (WebException wEx)
                    {
                        // Web errors while resolving the document are classified by
                        // CheckWebException. Reconnect restarts the whole command, notify retries
                        // resolution with the UI shown, and anything else ends with -1.
                        IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwSuccess;
                        Utilities.CheckWebException(wEx, this, ref enumStatus, isSynchronousCommand: true);
                        if (enumStatus == IWEnumCallbackStatusType.iwReconnect)
                        {
                            restart = true;
                            continue;
                        }
                        else if (enumStatus == IWEnumCallbackStatusType.iwNotify)
                        {
                            IsUIVisible = true;
                            continue;
                        }
                        Log.TraceExit();
                        return -1;
                    }

                    // Dialog step: it normally runs once and leaves through the break at its end,
                    // looping only when a general failure is answered with notify.
                    while (true)
                    {
                        try
                        {
                            // Reached with a null document when no source produced one, for
                            // example when the prompt returned no entries; this ends as 1 with
                            // Completed status rather than as an error.
                            if (wDoc == null && CommandExecuteStatus != IWCommandExecuteStatus.iwCmdExecuteStatusCanceled)
                            {
                                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusCompleted;
                                Log.TraceExit("No file to view.");
                                return 1;
                            }
                            // The form comes from a factory delegate that takes the server's REST
                            // host and token, both null-propagated from _server. The route plus
                            // the query parameters select the properties page for this document
                            // ID.
                            var form = (iwForms.iwCommonDocumentForm.CreateInstance as Func<string /*url*/, object /*token*/, IfiwCommonDocumentForm>).Invoke(_server?.RestHostUrl, _server?.Token);
                            (form as IfbaseWebForm).FormText = LocalizableResources.IDS_PROPERTIES_DIALOG_TITLE;
                            (form as IfbaseWebForm).Route = "/work/dialogs/document-properties/";
                            (form as IfbaseWebForm).AddURLParameter("id", wDoc.ID);
                            (form as IfbaseWebForm).AddURLParameter("protocol", "external");
                            (form as IfbaseWebForm).AddURLParameter("host", IWorkProcess.GetCurrentProcess.Invoke().ProcessName);
                            (form as IfbaseWebForm).AddURLParameter("version", "10.0");
                            (form as IfbaseWebForm).AddURLParameter("locale", iwForms.Options.Locale);
                            // The location array is read as left, top, right and bottom, so {100,
                            // 50, 900, 650} gives an 800 by 600 form at (100, 50). Without it, the
                            // client area is three fifths of the working-area width and half its
                            // height: a 1920 by 1040 area gives 1152 by 520 in integer arithmetic.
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
                            // User and customer IDs are added only when both are non-empty.
                            if (!string.IsNullOrEmpty(_server?.LoginUserID) && !string.IsNullOrEmpty(_server?.CustomerID))
                            {
                                (form as IfbaseWebForm).AddURLParameter("userId", _server.LoginUserID);
                                (form as IfbaseWebForm).AddURLParameter("customerId", _server.CustomerID);
                            }
                            // The output parameters are read right after ShowForm returns, so the
                            // dialog's JSON result is expected to be available by then.
                            form.ShowForm();
                            // The profile is applied unless IgnorePropertiesChange converts to
                            // true. A missing or unconvertible value makes ToBoolean return false,
                            // and the update still runs.
                            if (!DataOperationHelpers.ToBoolean(ContextItems.ObjectByName("weldaVo.IgnorePropertiesChange"), out bool ignore) || !ignore)
                            {
                                var response = form.DocumentOutputParameters;
                                if (response != null)
                                {
                                    // Malformed JSON throws here and is handled by the general
                                    // catch below as a failure.
                                    var jo = JObject.Parse(response);
                                    var profile = jo?[@"profile"];
                                    var checkoutInfo = jo?[@"checkout_info"];
                                    var workspaceInfo = jo?[@"workspace_info"];
                                    // Only a profile key triggers an update; the checkout and
                                    // workspace sections are passed as strings, or as null when
                                    // absent.
                                    if (profile != null)
                                    {
                                        var localFilePath = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                                        // The path passed is the context's local file path, which
                                        // is null when no such item was given.
                                        var newWDoc = WProfileUpdater.Create().UpdateProfile(localFilePath, profile?.ToString(), checkoutInfo?.ToString(), workspaceInfo?.ToString());
                                        // Recomputes where the updated document belongs locally,
                                        // so a profile change can move its recorded path.
                                        string newFilePath = WDocumentManager.GetDocumentFullPath(newWDoc, iwObjects.WServerMgr.Instance.Options,
                                            false, true);
                                        // Paths are compared without case. When they differ, the
                                        // profile is rewritten at the old path with the new
                                        // FilePath, and checkout_path moves only if it matched the
                                        // old path exactly, case included; the new path is then
                                        // published as weldaVo.GetNewDocumentPath.
                                        if (string.Compare(localFilePath, newFilePath, true) != 0)
                                        {
                                            newWDoc.FilePath = newFilePath;
                                            if (string.Compare(newWDoc.checkout_path, localFilePath) == 0)
                                            {
                                                newWDoc.checkout_path = newFilePath;
                                            }
                                            WDocProfileManager.WriteDocumentProfile(newWDoc, localFilePath);
                                            ContextItems.Add("weldaVo.GetNewDocumentPath", newFilePath);
                                        }
                                        // The host receives a save-as notification with the parsed
                                        // profile and the server display name, whether or not the
                                        // path changed.
                                        WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.swDocumentFileSaveAs,
                                            new WNotificationArgs()
                                            {
                                                DocumentProfile = WDocumentProfile.Parse(newWDoc),
                                                ServerName = newWDoc.Server?.Display_name
                                            });
                                    }
                                }
                            }
                            // Disposal follows the profile handling; then success is raised, and
                            // done ends the inner selection loop.
                            form.DisposeForm();
                            Fire_ExecuteSucceeded(ref enumCallbackStatus);
                            ret = 0;
                            done = true;
                        }
                        catch (WebException e)
                        {
                            // Web errors from the dialog step: notify breaks out to repeat
                            // document resolution in the same pass, reconnect breaks out and
                            // restarts the whole command, and anything else returns -1.
                            IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwSuccess;
                            Utilities.CheckWebException(e, this, ref enumStatus, isSynchronousCommand: true);
                            if (enumStatus == IWEnumCallbackStatusType.iwNotify)
                            {
                                break;
                            }
                            else if (enumStatus == IWEnumCallbackStatusType.iwReconnect)
                            {
                                restart = true;
                                break;
                            }
                            Log.TraceExit(e.Message);
                            return -1;
                        }
                        catch (Exception ie)
                        {
                            // General failures are raised through Fire_ExecuteFailed, whose
                            // handler can ask for a reconnect (full restart) or a notify (the
                            // dialog is shown again with the UI visible).
                            CommandExecuteStatus = IWCommandExecuteStatus.iwCmdExecuteStatusFailed;
                            IWEnumCallbackStatusType enumStatus = IWEnumCallbackStatusType.iwSuccess;
                            object o = null;
                            Fire_ExecuteFailed(ie, ref o, ref enumStatus);
                            if (enumStatus == IWEnumCallbackStatusType.iwReconnect)
                            {
                                restart = true;
                                break;
                            }
                            if (enumStatus == IWEnumCallbackStatusType.iwNotify)
                            {
                                IsUIVisible = true;
                                continue;
                            }
                            // The error box is shown only when no weldaVo.UnitTest context item is
                            // present.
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
                }
                // Only a reconnect request repeats the outer loop; every other exit from the inner
                // loop ends the command with ret.
                if (!restart)
                {
                    break;
                }
            }

            Log.TraceExit();
            return ret;
        }

        /// <summary>
        /// Registers the two context item names that Execute reads to find the document.
        /// </summary>
        private void InitContextItemsHelper()
        {
            _acceptedContextItems.Add("weldaVo.SelectedWObject");
            _acceptedContextItems.Add("weldaVo.Local.FileFullName");
        }
    }
}
