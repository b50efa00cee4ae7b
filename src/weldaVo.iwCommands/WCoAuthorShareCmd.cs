/*
 * Sets up the extension command that shares a document; Execute is inherited and, with RouteToNrl
 * false, the base connects but starts no nrl.exe.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public class WCoAuthorShareCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorShareCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorShareCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorsharecmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorShareCmd";
        }
    }
}
