using System;
using System.Net;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// What helpers may ask of any command: to handle an exception as the command does it and
    /// to tell its host that it failed. A command that cannot do so just gets the failure logged
    /// and its status set.
    /// </summary>
    public static class WCommandExtensions
    {
        public static void CheckWebException(this IWCommand command, WebException exception)
        {
            if (command is IWCmdException handler)
            {
                handler.CheckWebException(exception);
                return;
            }
            Log.PublishException(ExceptionType.Cmd, exception, command?.Name);
            if (command != null)
                command.CommandExecuteStatus = IWCommandExecuteStatus.Failed;
        }

        public static void CheckCommonException(this IWCommand command, Exception exception, string source = null, bool showErrorBox = false)
        {
            if (command is IWCmdException handler)
            {
                handler.CheckCommonException(exception, source, showErrorBox);
                return;
            }
            Log.PublishException(ExceptionType.Cmd, exception, source ?? command?.Name);
            if (command != null)
                command.CommandExecuteStatus = IWCommandExecuteStatus.Failed;
        }

        /// <summary>
        /// Raises the command's OnCancel event.
        /// </summary>
        public static void Fire_OnCancel(this IWCommand command)
        {
            if (command is WBaseCommand baseCommand)
                baseCommand.Fire_OnCancel();
        }

        /// <summary>
        /// Raises the command's ExecuteFailed event.
        /// </summary>
        public static void Fire_ExecuteFailed(this IWCommand command, Exception exception, ref object context, ref IWEnumCallbackStatusType status)
        {
            if (command is WBaseCommand baseCommand)
                baseCommand.Fire_ExecuteFailed(exception, ref context, ref status);
            else
                Log.PublishException(ExceptionType.Cmd, exception, command?.Name);
        }
    }
}
