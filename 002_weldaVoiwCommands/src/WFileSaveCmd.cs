using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The save command. In this build it carries the context items, options and UI setting of a
    /// save for the steps the Utilities run on its behalf (picking the document a new version
    /// goes to); the save itself is not part of the build yet, so running it fails.
    /// </summary>
    public partial class WFileSaveCmd : WBaseCommand
    {
        public WFileSaveCmd()
        {
            Name = "weldaVo.iwCommands.WFileSaveCmd";
            CommandType = IWCommandType.USER_COMMAND;
        }

        public virtual IWWeldaVoServer weldaVoServer { get; set; }

        public override long Execute()
        {
            base.Execute();
            Log.Error($"{Name}: the save is not part of this build");
            CommandExecuteStatus = IWCommandExecuteStatus.Failed;
            return -1L;
        }
    }
}
