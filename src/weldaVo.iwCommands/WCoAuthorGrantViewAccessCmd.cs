/*
 * Sets up the extension command that grants view access; Execute is inherited and, with RouteToNrl
 * false, the base connects to the server but starts no nrl.exe.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public class WCoAuthorGrantViewAccessCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorGrantViewAccessCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorGrantViewAccessCmd";
            ClassicICommandProgID = "imanextcoauthor.grantviewaccesscmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.GrantViewAccessCmd";
        }
    }
}
