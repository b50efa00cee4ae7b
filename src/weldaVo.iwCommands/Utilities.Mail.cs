using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The mail commands' helper: the smart document tag (the senders' properties) of a mailed file.
    /// </summary>
    public partial class Utilities
    {
        /// <summary>
        /// Removes the logged-in user's properties from the file through WRemoveSmartDocumentTagCmd,
        /// which stays as silent as the command asking; 0 when done.
        /// </summary>
        internal static long RemoveSmartDocumentTag(IWCommand wCmd, string filePath)
        {
            var contextItems = new WContextItems { { "weldaVo.Local.FileFullName", filePath } };
            if (wCmd?.ContextItems?.ObjectByName("weldaVo.UnitTest") is object unitTest)
                contextItems.Add("weldaVo.UnitTest", unitTest);
            IWCommand removeCmd = new WRemoveSmartDocumentTagCmd { ContextItems = contextItems, IsUIVisible = wCmd?.IsUIVisible ?? true };
            return removeCmd.Execute();
        }
    }
}
