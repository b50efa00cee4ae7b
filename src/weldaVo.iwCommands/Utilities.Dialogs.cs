using System.Net;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The dialogs' helpers that the browse and properties commands call: a failed server call
    /// with its message, and the native file dialog the browse command shows in place of the web
    /// picker when the options ask for it.
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// A failed server call of the command, as the three-argument form handles it; the
        /// message, when given, goes to the log with it (isSynchronousCommand changes nothing here).
        /// </summary>
        internal static void CheckWebException(WebException exception, IWCommand wCmd, ref IWEnumCallbackStatusType status,
            string message = null, bool isSynchronousCommand = false)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Log.Error(message, exception);
            }
            CheckWebException(exception, wCmd, ref status);
        }

        /// <summary>
        /// The native file dialog over the local document root: the picked files that hold a
        /// profile become the selected documents, under the first action's id; -1 when the
        /// user cancels.
        /// </summary>
        internal static IWFormReturnResults GetObjectsViaNativeBrowseForm(ref IWCommand wCmd, IWWeldaVoServer server,
            IWBaseFormProperties properties, IWContextItems contextItems)
        {
            Log.TraceEnter();
            var results = new WFormReturnResults { SelectedActionID = -1, SelectedServerName = server?.Display_name };
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = properties?.Caption;
                dialog.InitialDirectory = SysWorkFolder.DocumentRoot;
                dialog.Multiselect = properties?.SelectionType == IWEnumSelectionType.iwSelection_MULTIPLE;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var objects = new WObjects();
                    foreach (string fileName in dialog.FileNames)
                    {
                        IWDocument doc = WDocProfileManager.GetWDocumentFromPath(fileName);
                        if (doc != null)
                        {
                            objects.AddItem(doc);
                        }
                    }
                    string action = properties?.Actions?.Count > 0 ? properties.Actions[0] as string : null;
                    int at = action?.LastIndexOf('@') ?? -1;
                    results.SelectedActionID = at >= 0 && int.TryParse(action.Substring(at + 1), out int id) ? id : 0;
                    results.SelectedWObjects = objects.Count > 0 ? objects : null;
                }
            }
            Log.TraceExit(results.SelectedActionID.ToString());
            return results;
        }
    }
}
