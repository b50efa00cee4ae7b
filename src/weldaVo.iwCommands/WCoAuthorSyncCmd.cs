/*
 * Sets up the extension command that syncs a document; Execute is inherited and, with RouteToNrl
 * false, the base connects but starts no nrl.exe.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public class WCoAuthorSyncCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorSyncCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorSyncCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorsynccmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorSyncCmd";
        }
    }
}
