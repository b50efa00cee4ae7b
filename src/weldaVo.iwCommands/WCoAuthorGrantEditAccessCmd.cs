/*
 * Sets up the extension command that grants edit access; Execute is inherited and, with RouteToNrl
 * false, the base connects to the server but starts no nrl.exe.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public class WCoAuthorGrantEditAccessCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorGrantEditAccessCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorGrantEditAccessCmd";
            ClassicICommandProgID = "imanextcoauthor.granteditaccesscmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.GrantEditAccessCmd";
        }
    }
}
