/*
 * Passes a document checked out by this user on this device to the agent, which checks it in after
 * the host process exits. Execute finds the document from the selected object or else from a local
 * path, marks it with ExplicitCheckout = "2", writes and backs up its profile at the file path,
 * then sends the request with the current process ID and name. Returns 0 on success and -1
 * otherwise.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using Util = weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("4E2D99BC-CDF1-4321-A080-6B6A8C5B0D43")]
    [System.Runtime.InteropServices.ProgId("weldaVo.iwCommands.WPostAppExitCheckinCmd")]
    [System.Reflection.DefaultMember("Name")]
    public class WPostAppExitCheckinCmd : WBaseCommand
    {
        public WPostAppExitCheckinCmd()
        {
            Name = "weldaVo.iwCommands.WPostAppExitCheckinCmd";
            CommandType = IWCommandType.iwCommandRegular;

            // Limits the context items this command accepts to the three names listed in
            // InitContextItemsHelper.
            InitContextItemsHelper();
        }

        public override long Execute()
        {
            Util.Log.TraceEnter();
            long ret = -1;

            // The base result is ignored; the checks below decide the outcome.
            base.Execute();

            try
            {
                if (ContextItems == null)
                {
                    Util.Log.TraceExit("return -1 : reason : null contextitems");
                    return ret;
                }

                // The selected object takes priority, and the local path is used only when it is
                // absent.
                var wDoc = ContextItems.ObjectByName("weldaVo.SelectedWObject") as IWDocument;
                if (wDoc == null)
                {
                    string localDocPath = ContextItems.ObjectByName("weldaVo.Local.FileFullName") as string;
                    if (!string.IsNullOrEmpty(localDocPath))
                    {
                        wDoc = Com.weldaVo.iwCommandUtilities.WDocumentManager.GetWObjectFromPath(localDocPath);
                    }
                }

                if (wDoc == null)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusFailed;
                    Util.Log.TraceExit("return -1 : reason : missing document object context item");
                    return ret;
                }

                // A document not checked out by this user on this device is treated as a cancel,
                // not a failure, but still returns -1.
                if(!wDoc.IsDocumentCheckedOutByMeAtThisDevice)
                {
                    CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusCancelled;
                    Util.Log.TraceExit("return -1 : reason : document is not checked out by me at this device");
                    return ret;
                }

                if (wDoc.AdditionalProperties != null)
                {
                    // Removed before adding, so the document carries one ExplicitCheckout value.
                    wDoc.AdditionalProperties.RemoveByName("ExplicitCheckout");
                    wDoc.AdditionalProperties.AddItem("ExplicitCheckout", "2");
                }

                // The profile is written to the file path and backed up before the request is
                // sent.
                Com.weldaVo.iwCommandUtilities.WDocProfileManager.WriteDocumentProfile(wDoc, wDoc.FilePath);
                Com.weldaVo.iwCommandUtilities.WDocProfileManager.BackupDocumentProfile(wDoc.FilePath);
                var thisProcess = IWorkProcess.GetCurrentProcess();
                Util.Log.Debug("non-integrated check in post " + thisProcess.ProcessName + " exit");
                Com.weldaVo.iwCommandUtilities.WAgentCommunicator.SendNonIntegratedRequest(wDoc, thisProcess.Id, thisProcess.ProcessName);

                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusSucceeded;
                ret = 0;
            }
            catch (System.Net.WebException e)
            {
                // Web errors go to CheckWebException without firing ExecuteFailed.
                CheckWebException(e);
                Util.Log.TraceExit();
                return -1;
            }
            catch (Exception e)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwCmdStatusFailed;

                WProdCloudLog.PublishException(ExceptionType.TypeError, e, this.ToString());

                object obj = null;
                IWEnumCallbackStatusType osStatus = IWEnumCallbackStatusType.iwSuccess;
                Fire_ExecuteFailed(e, ref obj, ref osStatus);

                // The error box is skipped when a "weldaVo.UnitTest" item is present.
                if (ContextItems.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (var theming = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(e, this.ToString());
                    }
                }

                ret = -1;
            }
            Util.Log.TraceExit();
            return ret;
        }

        private void InitContextItemsHelper()
        {
            AcceptedContextItems = new System.Collections.ArrayList();
            AcceptedContextItems.Add("ApplicationName");
            AcceptedContextItems.Add("weldaVo.SelectedWObject");
            AcceptedContextItems.Add("weldaVo.Local.FileFullName");
        }
    }
}
