using System;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    public partial class Utilities
    {
        /// <summary>
        /// Reads the profile of the document version the object names from its server, which is
        /// connected first when needed. wDoc is null when there is no connected server or the
        /// server does not give the document; the caller tells the user.
        /// </summary>
        internal static void GetSelectedVersion(IWCommand wCmd, IWObject docObj, out IWDocument wDoc)
        {
            Log.TraceEnter(docObj?.ID);
            wDoc = null;
            if (wCmd == null)
            {
                throw new ArgumentNullException("wCmd");
            }
            if (docObj == null)
            {
                throw new ArgumentNullException("docObj");
            }
            IWWeldaVoServer server = WServerMgr.Instance.Connect2DocServerByWObject(docObj, wCmd.ContextItems);
            if (server == null || !server.Connected)
            {
                Log.TraceExit("return : null, reason : no connection.");
                return;
            }
            wDoc = server.RestAgency.DocumentAgent.GetDocument(docObj);
            Log.TraceExit(wDoc?.ID);
        }

        /// <summary>
        /// Tells the user that the document could not be had from the server, with the reason
        /// the server's document agent gave when there is one. Only logged when the context items
        /// carry weldaVo.UnitTest.
        /// </summary>
        internal static void Prompt(IWCommand wCmd, IWDocument wDoc, IWWeldaVoServer server)
        {
            string name = wDoc != null ? WDocumentManager.GetFormattedFileName(wDoc, wCmd?.Options, IWEnumCaptionFormatType.numPLUSname) : string.Empty;
            string message = string.Format(LocalizableResources.E_GET_DOCUMENT, name);
            string reason = (server?.RestAgency.DocumentAgent as IWRestAgentStatus)?.LastRequestError;
            if (server == null || !server.Connected)
            {
                reason = string.Format("server {0} is not connected", server?.Display_name ?? wDoc?.ServerName);
            }
            if (!string.IsNullOrEmpty(reason))
            {
                message += Environment.NewLine + reason;
            }
            Log.Warn(message);
            if (wCmd?.ContextItems?.ObjectByName("weldaVo.UnitTest") == null)
            {
                using (new EnableThemingInScope(true))
                {
                    iwMessageBox.Show(message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
