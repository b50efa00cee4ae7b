/*
 * Turns a virtual local document into an offline one. After base.Execute succeeds, it looks up the
 * document profile for the path in weldaVo.Local.FileFullName and asks the document to go offline.
 * It then points the document at the path computed from the server options, rewrites the profile
 * under the original path and returns the document as weldaVo.SelectedWObject.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Command to make a virtual local document available offline.
    /// </summary>
    [Guid("113AA346-52C8-4E62-A614-B2465C8375F2")]
    [ProgId("weldaVo.iwCommands.WMakeAsPortableFileCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [System.Reflection.DefaultMember("Name")]
    public class WMakeAsPortableFileCmd : WBaseCommand
    {
        public WMakeAsPortableFileCmd()
        {
            Name = "weldaVo.iwCommands.WMakeAsPortableFileCmd";
            CommandType = IWCommandType.WApplicationCommand;
            ContextItems = null;
        }

        public override long Execute()
        {
            Log.TraceEnter();
            long ret = base.Execute();
            if (ret == 0)
            {
                // ret falls back to -1, so a missing path, a missing or non-virtual document, or a
                // failed MakeOffline all end with OtherApplicationError.
                ret = -1;
                string fullPathName = ContextItems.ObjectByName(@"weldaVo.Local.FileFullName") as string;
                if (!string.IsNullOrEmpty(fullPathName))
                {                    
                    var wDocument = Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetWDocumentFromPath(fullPathName);
                    if (wDocument != null && wDocument.IsVirtual)
                    {
                        var options = WServerMgr.Instance.Options;
                        if (wDocument.MakeOffline())
                        {
                            string newFullPathName = Com.weldaVo.iwCommandUtilities.WDocumentManager.GetDocumentFullPath(wDocument, options, false, false);
                            wDocument.FilePath = newFullPathName;
                            // Written under fullPathName, the path the document was found by, not
                            // the new FilePath.
                            Com.weldaVo.iwCommandUtilities.WDocProfileManager.WriteDocumentProfile(wDocument, fullPathName);
                            ContextItems.Add("weldaVo.SelectedWObject", wDocument);
                            ret = 0;
                        }
                    }
                }
            }

            // A non-zero result from base.Execute also reaches here and is returned unchanged.
            CommandExecuteStatus = ret == 0 ? IWCommandExecuteStatus.ExecutionSuccess : IWCommandExecuteStatus.OtherApplicationError;
            Log.TraceExit();
            return ret;
        }
    }
}
