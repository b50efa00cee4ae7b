/*
 * Sets up the extension command that requests access; Execute is inherited and, with RouteToNrl
 * false, the base connects to the server but starts no nrl.exe.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public class WCoAuthorRequestAccessCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorRequestAccessCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorRequestAccessCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorrequestaccesscmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorRequestAccessCmd";
        }
    }
}
