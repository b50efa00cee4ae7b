/*
 * Sets up the extension command that unlocks a document; Execute is inherited and, with RouteToNrl
 * false, the base connects but starts no nrl.exe.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IManExt = WeldaVoWork.Extension.CoAuthor;

namespace weldaVo.iwCommands
{
    public class WCoAuthorUnlockCmd : WCoauthoringBaseCmd
    {
        public WCoAuthorUnlockCmd()
        {
            Name = "weldaVo.iwCommands.WCoAuthorUnlockCmd";
            ClassicICommandProgID = "imanextcoauthor.coauthorunlockcmd";
            RouteToNrl = false;
            ClassicICommandFullName = "WeldaVoWork.Extension.CoAuthor.CoAuthorUnlockCmd";
        }
    }
}
