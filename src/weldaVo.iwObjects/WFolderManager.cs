using System;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Builds folders from what the dialogs answer.
    /// </summary>
    public static class WFolderManager
    {
        /// <summary>
        /// The folder a dialog's answer chose as location ({"output_data":{"loc":{...}}}), and the
        /// workspace that location belongs to: the location itself when it is a workspace, else
        /// the folder's workspace. Null (and ws null) when the answer has no location or is not
        /// JSON; a workspace location gives no folder.
        /// </summary>
        public static IWFolder GetWFolderFromOutputDataJson(string jsonProfile, string serverName, out IWWorkspace ws)
        {
            ws = null;
            if (string.IsNullOrEmpty(jsonProfile))
                return null;
            JToken location;
            try
            {
                location = JToken.Parse(jsonProfile).SelectToken("output_data.loc");
            }
            catch (JsonException ex)
            {
                Log.Warn($"Not valid json: {jsonProfile}, {ex.Message}");
                return null;
            }
            if (location == null || location.Type != JTokenType.Object)
                return null;

            IWFolder folder = WDocProfileManager.CreateFolderObjectFromJToken(location);
            if (folder != null)
            {
                folder.ServerName = serverName;
                ws = folder.Workspace;
                if (folder is WFolder wFolder)
                    wFolder.Workspace = ws;
            }
            else
            {
                ws = WDocProfileManager.CreateWorkspaceObjectFromJToken(location);
            }
            if (ws != null)
                ws.ServerName = serverName;
            return folder;
        }
    }
}
