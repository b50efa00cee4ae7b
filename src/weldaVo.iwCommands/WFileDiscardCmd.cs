/*
 * Discards a locally checked-out document. It resolves the single selected object to a server
 * document and its local path. If this user holds the checkout on this device, it releases the
 * checkout on the server. It then removes the local document profile and sends the file to the
 * recycle bin. Execute wraps OnExecute in a retry loop, turns exceptions into failure events and
 * error dialogs, and reports the outcome to the agent when the context marks the call as coming
 * from iwlnrl. GetServerDoc must run before UnlockDocument, because it fills _server and
 * _wCheckedoutDoc, which UnlockDocument reads.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using weldaVo.Common.Properties;
using weldaVo.Utilities;
using Microsoft.VisualBasic.FileIO;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("16951C57-E0F2-41B3-93C2-2A76663AB40E")]
    [ProgId("weldaVo.iwCommands.WFileDiscardCmd")]
    [DefaultMember("Name")]
    public class WFileDiscardCmd : WBaseCommand
    {
        /// <summary>
        /// Every external call the command makes goes through a settable static delegate, so
        /// assigning one of these properties changes that call for every instance in the process.
        /// The defaults ignore their Utilities argument and call static Utilities members or the
        /// VisualBasic FileSystem.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal static class StaticHelper
        {
            /// <summary>
            /// Delegate shape for a three-argument function whose third argument is an out
            /// parameter, which the built-in Func types cannot express.
            /// </summary>
            public delegate TResult Func_T1_T2_T3out<in T1, in T2, T3, out TResult>(T1 arg1, T2 arg2, out T3 arg3);
            /// <summary>
            /// Same shape as above, but the third argument is passed by ref so the callee can both
            /// read and replace it.
            /// </summary>
            public delegate TResult Func_T1_T2_T3ref<in T1, in T2, T3, out TResult>(T1 arg1, T2 arg2, ref T3 arg3);

            /// <summary>
            /// Returns the selected objects and outputs the server they belong to; GetServerDoc
            /// checks the server before it checks the list.
            /// </summary>
            internal static Func_T1_T2_T3out<Utilities, IWCommand, IWWeldaVoServer, IWObjects> GetSelectedWObjects { get; set; } =
                (Utilities util, IWCommand wCmd, out IWWeldaVoServer docServer) => Utilities.GetSelectedWObjects(wCmd, out docServer);
            /// <summary>
            /// A result of 0 lets GetServerDoc go on; any other value becomes its result, and the
            /// ref argument lets the call replace _server.
            /// </summary>
            internal static Func_T1_T2_T3ref<Utilities, IWCommand, IWWeldaVoServer, long> HandleSnapConnect { get; set; } =
                (Utilities util, IWCommand wCmd, ref IWWeldaVoServer server) => Utilities.HandleSnapConnect(wCmd, ref server);
            internal static Func<Utilities, IWDocument, bool> IsDocumentCheckedOutByMeAtThisDevice { get; set; } =
                (Utilities util, IWDocument wDoc) => Utilities.IsDocumentCheckedOutByMeAtThisDevice(wDoc);
            /// <summary>
            /// Moves the file to the recycle bin and shows only error dialogs; any exception thrown
            /// here reaches the catch blocks in Execute.
            /// </summary>
            internal static Action<string> SendFileToRecycleBin { get; set; } =
                (string file) => FileSystem.DeleteFile(file, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }

        private readonly Utilities _oUtil;
        /// <summary>
        /// Document found by GetServerDoc. OnExecute resets it to null at the start of each run, so
        /// notifications sent after an early failure carry no item.
        /// </summary>
        protected IWDocument _wCheckedoutDoc;
        /// <summary>
        /// Server that owns the selection, output by GetServerDoc and possibly replaced by
        /// HandleSnapConnect before the document is fetched from it.
        /// </summary>
        protected IWWeldaVoServer _server;
        protected IWServerMgr _serverMgr;

        public WFileDiscardCmd()
        {
            Name = "weldaVo.iwCommands.WFileDiscardCmd";
            CommandType = IWCommandType.iwAPICommand;

            _oUtil = new Utilities();

            _wCheckedoutDoc = null;
            _serverMgr = WServerMgr.Instance;
        }

        /// <summary>
        /// Repeats OnExecute while the result is still long.MinValue. That happens only when the
        /// web-exception check or the ExecuteFailed handlers answer with retry, and then the whole
        /// command runs again. The result is 0 on success, 1 when GetServerDoc reports a cancel,
        /// and -1 or another nonzero code on failure.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();
            var retVal = long.MinValue;
            while (retVal == long.MinValue)
            {
                // Reset on each attempt; if an exception is thrown before the flag is read, it
                // stays false and the agent gets no notice.
                bool isCalledFromIwlnrl = false;
                try
                {
                    // This throw lands in the general catch, which fires ExecuteFailed and shows
                    // the error box.
                    if (ContextItems == null)
                        throw new InvalidDataException("null ContextItems object");

                    // The flag is read only when the item exists; Convert.ChangeType turns a bool
                    // or a string such as "True" into bool and throws for values it cannot
                    // convert.
                    if (ContextItems.ObjectByName("weldaVo.CalledFromIwlnrl") != null)
                        isCalledFromIwlnrl = (bool)Convert.ChangeType(ContextItems.ObjectByName("weldaVo.CalledFromIwlnrl"), typeof(bool));

                    retVal = OnExecute();

                    if (isCalledFromIwlnrl)
                    {
                        // Only 0 counts as success for the agent; a cancel result of 1 is reported
                        // as an unlock failure with an empty error text.
                        if (retVal == 0L)
                            NotifyUnlockSucceeded(_wCheckedoutDoc);
                        else
                            NotifyUnlockFailure(_wCheckedoutDoc);
                        WAgentCommunicator.SendOfflineListingRequest();
                    }

                    // ExecuteSucceeded fires only on 0; a nonzero result returns without firing
                    // ExecuteFailed and keeps the status OnExecute set.
                    if (retVal == 0L)
                    {
                        object dummy = null;
                        IWEnumCallbackStatusType dummy2 = IWEnumCallbackStatusType.iwCALLBACK_NONE;
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_SUCCEEDED;
                        this.Fire_ExecuteSucceeded(ref dummy, ref dummy2);
                    }
                }
                catch (System.Net.WebException ex)
                {
                    IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwCALLBACK_NONE;
                    // CheckWebException fills statusType. A retry answer leaves retVal at
                    // long.MinValue, so the loop reruns. This path neither changes
                    // CommandExecuteStatus nor fires ExecuteFailed.
                    Utilities.CheckWebException(ex, this, ref statusType, null, true);

                    if (statusType != IWEnumCallbackStatusType.iwCALLBACK_RETRY)
                    {
                        retVal = -1L;
                        if (isCalledFromIwlnrl)
                        {
                            NotifyUnlockFailure(_wCheckedoutDoc, ex.Message);
                            WAgentCommunicator.SendOfflineListingRequest();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Published on every caught failure, including ones a handler then chooses to
                    // retry.
                    WProdCloudLog.PublishException(ExceptionType.Unhandled, ex, nameof(WFileDiscardCmd));

                    CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_FAILED;

                    IWEnumCallbackStatusType dummy2 = IWEnumCallbackStatusType.iwCALLBACK_NONE;
                    object dummy = null;
                    this.Fire_ExecuteFailed(ex, ref dummy, ref dummy2);
                    // A retry answer from the ExecuteFailed handlers skips the dialog and the
                    // failure result, so the loop runs OnExecute again.
                    if (dummy2 != IWEnumCallbackStatusType.iwCALLBACK_RETRY)
                    {
                        // When the context holds a weldaVo.UnitTest item, the modal error box is
                        // skipped.
                        var autoTestObj = ContextItems?.ObjectByName("weldaVo.UnitTest");
                        if (autoTestObj is null)
                        {
                            using (new EnableThemingInScope(true))
                                iwErrorBox.Show(ex, ToString());
                        }

                        retVal = -1L;
                        if (isCalledFromIwlnrl)
                        {
                            NotifyUnlockFailure(_wCheckedoutDoc, ex.Message);
                            WAgentCommunicator.SendOfflineListingRequest();
                        }
                    }
                }
            }
            Log.TraceExit($"{retVal}");
            return retVal;
        }

        /// <summary>
        /// Clears the state of any earlier attempt so a retry starts fresh, then looks up the
        /// document and unlocks it. A GetServerDoc result of 1 sets CANCELED and returns 1. Any
        /// other nonzero result sets INVALID_INPUT and returns that code; for example, no server
        /// gives -1.
        /// </summary>
        protected virtual long OnExecute()
        {
            Log.TraceEnter();
            {
                _wCheckedoutDoc = null;
                _server = null;

                base.Execute();

                long retVal = 0L;

                // Stays IN_PROGRESS on success, because UnlockDocument sets only failure states;
                // Execute then sets SUCCEEDED.
                CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_IN_PROGRESS;
                retVal = GetServerDoc();
                if (retVal != 0L)
                {
                    if (retVal == 1L)
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_CANCELED;
                        Log.Warn("Missing checked out document.");
                        Log.TraceExit("return 1 : reason : Canceled.");
                        return 1L;
                    }

                    CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_INVALID_INPUT;
                    Log.Warn("Missing checked out document.");
                    Log.TraceExit($"return {retVal} : reason : unable to find checked out file.");
                    return retVal;
                }

                retVal = UnlockDocument();

                Log.TraceExit($"{retVal}");
                return retVal;
            }
        }

        /// <summary>
        /// Sends one detail item naming the document as "Description.DocExtension" with its HTTP
        /// link and workspace; with a null document, the activity ends with an empty item list.
        /// </summary>
        protected virtual void NotifyUnlockSucceeded(IWDocument wdoc)
        {
            var items = new List<WIPCActivityResultDetail>();
            if (wdoc != null)
            {
                var i = new WIPCActivityResultDetail()
                {
                    ItemId = wdoc.ID,
                    ItemDescription = $"{wdoc.Description}.{wdoc.DocExtension}",
                    ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wdoc),
                    ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wdoc.workspace_name)
                };
                items.Add(i);
            }

            WAgentCommunicator.ActivityEnd(
                WIPCActivityType.WIPC_ACTIVITY_UNLOCK,
                LocalizableResources.IDS_ACTIVITY_UNLOCK_COMPLETE_SINGLE,
                items.ToArray());
        }

        /// <summary>
        /// Same item layout as the success notice plus the error text; Execute passes the exception
        /// message, or the empty default when OnExecute returned nonzero.
        /// </summary>
        protected virtual void NotifyUnlockFailure(IWDocument wdoc, string errorDescription = "")
        {
            var items = new List<WIPCActivityErrorDetail>();
            if (wdoc != null)
            {
                var e = new WIPCActivityErrorDetail()
                {
                    ItemId = wdoc.ID,
                    ItemDescription = $"{wdoc.Description}.{wdoc.DocExtension}",
                    ItemLink = WDocProfileManager.GetHttpLinkFromWDocument(wdoc),
                    ItemAdditionalInfo = string.Format(LocalizableResources.IDS_ACTIVITY_MATTERDETAIL, wdoc.workspace_name),
                    ErrorDescription = errorDescription
                };
                items.Add(e);
            }

            WAgentCommunicator.ActivityError(
                WIPCActivityType.WIPC_ACTIVITY_UNLOCK,
                LocalizableResources.IDS_ACTIVITY_UNLOCK_FAILED_SINGLE,
                items.ToArray());
        }

        /// <summary>
        /// Returns 0 after setting _wCheckedoutDoc with a local FilePath, when exactly one object
        /// is selected on a server. Returns -1 for no server, a null selection, a count other than
        /// one, or a null document from the server. Otherwise it passes on the nonzero code from
        /// HandleSnapConnect.
        /// </summary>
        protected virtual long GetServerDoc()
        {
            Log.TraceEnter();
            {
                var selectedWObjects = StaticHelper.GetSelectedWObjects(_oUtil, this, out _server);
                if (_server is null)
                {
                    Log.TraceExit($"return : -1, reason : no matched server found");
                    return -1L;
                }

                if (selectedWObjects == null)
                {
                    Log.TraceExit($"return : -1, reason : null selected object");
                    return -1L;
                }

                // A count of zero is rejected here as well as counts above one.
                if (selectedWObjects.Count != 1)
                {
                    Log.TraceExit($"return : -1, reason : more than one selected object, not supported");
                    return -1L;
                }

                // Runs only after the selection passes its checks; because it may replace _server,
                // the document is fetched from whichever server results.
                long lRetVal = StaticHelper.HandleSnapConnect(_oUtil, this, ref _server);
                if (lRetVal != 0L)
                {
                    Log.TraceExit($"return : {lRetVal}");
                    return lRetVal;
                }

				_wCheckedoutDoc = _server.RestAgency.DocumentAgent.GetDocument(selectedWObjects.Item(0));
                if (_wCheckedoutDoc == null)
                {
                    Log.TraceExit($"return : -1, reason : failed to get document info from server");
                    return -1L;
                }

                // Overwrites FilePath with the local path built from Options; UnlockDocument
                // deletes the file at this path.
                _wCheckedoutDoc.FilePath = WDocumentManager.GetDocumentFullPath(_wCheckedoutDoc, Options, false);
                Log.Debug($"checked out doc file path : {_wCheckedoutDoc.FilePath}");

                Log.TraceExit();
                return 0L;
            }
        }

        /// <summary>
        /// The local file must exist (FileExists returns 1) and must not be in use, otherwise the
        /// method returns -1 with FAILED before the server is contacted. The server lock is
        /// released only when this user holds it on this device; otherwise that step is skipped and
        /// removal still returns 0. If the server unlock fails, the local file is left in place.
        /// </summary>
        protected virtual long UnlockDocument()
        {
            Log.TraceEnter();
            {
                var tempFilepath = _wCheckedoutDoc.FilePath;
                if (FileUtil.FileExists(tempFilepath) != 1 || FileUtil.IsInUse(tempFilepath))
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_FAILED;
                    Log.TraceExit("return : -1, reason : cannot remove local file");
                    return -1L;
                }

                //let's check for the server's checkout path
                if (StaticHelper.IsDocumentCheckedOutByMeAtThisDevice(_oUtil, _wCheckedoutDoc))
                {
                    if (!_server.RestAgency.DocumentAgent.UnlockDocument(_wCheckedoutDoc))
                    {
                        CommandExecuteStatus = IWCommandExecuteStatus.iwCOMMAND_EXECUTE_FAILED;
                        Log.TraceExit("return : -1, reason : document unlock server call failed");
                        return -1L;
                    }

                    Log.Debug("sucessfully unlocked document " + _wCheckedoutDoc.ID);
                }

                Log.Debug($"move file to recycle bin - {tempFilepath}");
                // The profile is removed before the file itself, and both steps use the same path.
                WDocProfileManager.RemoveDocumentProfile(tempFilepath);
                StaticHelper.SendFileToRecycleBin(tempFilepath);

                Log.TraceExit();
                return 0L;
            }
        }
    }
}
