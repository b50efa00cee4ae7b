/*
 * Turns one tokenized custom-action message into an inter-process message for the update manager.
 * RouteMessage reads the "param" string from the weldaVo.Command.CustomProperties context item and
 * splits it into name:value pairs. The message token picks the type, and the other pairs become
 * parameters. Each sending route uses the local-machine client when a service named
 * imUpdateManagerService is installed, and the session client otherwise. Both clients target the
 * same pipe name. Any exception raised while parsing or sending becomes a failed status, a failure
 * callback and, outside unit tests, an error box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Route custom-action intelligence link (iwl) messages to the Update Manager,
    /// including auto-update tasks.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true), Guid("78C44FCB-C520-463A-9B35-F062C09B132A"), ProgId("weldaVo.iwCommands.WUpdaterRxCmd"), System.Reflection.DefaultMember("Name")]
    public class WUpdaterRxCmd : WBaseCommand
    {
        /// <summary>
        /// Define update manager message tokens.
        /// </summary>
        private const string TOKEN_MESSAGE = "message"; // command identifier
        private const string TOKEN_INSTALL_UPDATE = "install_update"; // install update and relaunch
        private const string TOKEN_CHECK_UPDATE = "check_update"; // check update for auto-update availability
        private const string TOKEN_CHECK_UPDATE_INTERVAL = "check_update_interval"; // check update for the scheduled checking interval 
        private const string TOKEN_SETTINGS_CHANGED = "settings_changed"; // settings changed, check for new update if necessary
        private const string TOKEN_CANCEL_UPDATE_DOWNLOADING = "cancel_downloading"; // cancel the pending/active update download request
        private const string TOKEN_CANCEL_UPDATE_CHECKING = "cancel_checking"; // cancel the pending/active update checking request
        /// <summary>
        /// update_channel, auto_download and received_message are parameter names looked up in the
        /// parsed dictionary, not values of the message token.
        /// </summary>
        private const string TOKEN_UPDATE_CHANNEL = "update_channel"; // new update channel
        private const string TOKEN_AUTO_DOWNLOAD = "auto_download"; // download update automatically
        private const string TOKEN_ACKNOWLEDGE = "ack"; // received an acknowledgment
        private const string TOKEN_RECEIVED_MESSAGE = "received_message"; // name of the message being acknowledged
        /// <summary>
        /// Compared case-insensitively with the received_message parameter in
        /// RouteAcknowledgeMessage.
        /// </summary>
        private const string TOKEN_UPDATE_AVAILABLE = "update_available"; // name of the message being acknowledged

        /// <summary>
        /// Define message type as an enum.
        /// </summary>
        private enum EMessageType
        {
            /// <summary>
            /// Kept when no message token is present or only unsupported values appear; the routing
            /// switch then does nothing.
            /// </summary>
            Unknown,
            InstallUpdate,
            CheckUpdate,
            CancelDownloading,
            CancelChecking,
            SettingsChanged,
            Acknowledge,
            CheckUpdateInterval
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public WUpdaterRxCmd()
        {
            // Set default name (should match string entry in CommandTable element) 
            Name = "weldaVo.iwCommands.WUpdaterRxCmd";

            // Set supported command types : Http
            CommandType = IWCommandType.iwCmdTpHttp;
        }

        /// <summary>
        /// Returns 0 whenever RouteMessage completes, including for an Unknown message that routed
        /// nothing, and -1 on any exception.
        /// </summary>
        public override long Execute()
        {
            Log.TraceEnter();

            //Log the input parameters
            base.Execute();

            try
            {
                // This command is to send back a message to receptor
                RouteMessage();

                IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwCallBkStatusSuccess;
                Fire_ExecuteSucceeded(ref statusType);
                
                // Set command execute status 
                CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusSucceded;
            }
            catch (Exception ex)
            {
                // Set command execute status 
                CommandExecuteStatus = IWCommandExecuteStatus.iwXStatusFailed;
                WProdCloudLog.PublishException(ExceptionType.Error, ex, this.ToString());

                IWEnumCallbackStatusType statusType = IWEnumCallbackStatusType.iwCallBkStatusSuccess;
                object callbackPtr = null;
                Fire_ExecuteFailed(ex, ref callbackPtr, ref statusType);

                // The null-conditional keeps a missing ContextItems collection from throwing
                // inside the catch.
                if (ContextItems?.ObjectByName("weldaVo.UnitTest") == null)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, ToString(), null, true);
                    }
                }

                Log.TraceExit();
                return -1;
            }

            Log.TraceExit();
            return 0;
        }

        private void RouteMessage()
        {
            // A missing CustomProperties item or a non-context-items value yields null here, and
            // the check below throws; Execute catches that.
            var rawMessage = (ContextItems.ObjectByName("weldaVo.Command.CustomProperties") as IWContextItems)?.ObjectByName("param").ToString();
            if (string.IsNullOrEmpty(rawMessage))
            {
                throw new ArgumentNullException($"missing context item {"weldaVo.Command.CustomProperties"}");
            }
            Log.Debug($"autoupdate request to update manager: {rawMessage}");

            // parse tokenized information
            var dictParams = new Dictionary<string, string>();
            var messageType = EMessageType.Unknown;
            // Example: "message:settings_changed, update_channel:beta, auto_download:yes" gives
            // SettingsChanged with update_channel=beta and auto_download=yes.
            var tokens = rawMessage.Split(new char[] {','});
            foreach (string token in tokens)
            {
                // A token with any other number of colons is skipped, so a value such as "a:b:c"
                // cannot be passed.
                var nameValuePair = token.Split(new char[] {':'});
                if (nameValuePair.Length != 2)
                {
                    Log.Error($"missing ':' in iwl name-value parameter: {token}");
                    continue;
                }
                // Names are trimmed and lowercased. Values are only trimmed, except the message
                // value, which the switch compares in lowercase.
                var name = nameValuePair[0]?.Trim().ToLowerInvariant();
                var value = nameValuePair[1]?.Trim();
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
                {
                    Log.Warn($"ignored empty name or value in iwl parameter: {token}");
                    continue;
                }

                // Each valid message token overwrites the type, so the last one wins. An
                // unsupported value only logs and leaves the earlier type in place. Message tokens
                // are never stored as parameters.
                if (name == TOKEN_MESSAGE)
                {
                    switch (value.ToLowerInvariant())
                    {
                        case TOKEN_INSTALL_UPDATE:
                            messageType = EMessageType.InstallUpdate;
                            break;
                        case TOKEN_CHECK_UPDATE:
                            messageType = EMessageType.CheckUpdate;
                            break;
                        case TOKEN_CANCEL_UPDATE_DOWNLOADING:
                            messageType = EMessageType.CancelDownloading;
                            break;
                        case TOKEN_CANCEL_UPDATE_CHECKING:
                            messageType = EMessageType.CancelChecking;
                            break;
                        case TOKEN_SETTINGS_CHANGED:
                            messageType = EMessageType.SettingsChanged;
                            break;
                        case TOKEN_ACKNOWLEDGE:
                            messageType = EMessageType.Acknowledge;
                            break;
                        case TOKEN_CHECK_UPDATE_INTERVAL:
                            messageType = EMessageType.CheckUpdateInterval;
                            break;
                        default:
                            Log.Error($"un-supported updater message: {value}");
                            break;
                    }
                    continue;
                }

                // escape the underscore '_' character
                while (dictParams.ContainsKey(name))
                {
                    name += "_";
                }
                dictParams[name] = value;
            }

            // The session id travels in the install, manual check, settings and interval messages.
            int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId; // e.g., 0 for service, 1 or other for regular users
            switch (messageType)
            {
                case EMessageType.InstallUpdate:
                    RouteInstallUpdateMessage(dictParams, sessionId);
                    break;

                case EMessageType.CheckUpdate:
                    RouteCheckUpdateMessage(dictParams, sessionId);
                    break;

                case EMessageType.CancelDownloading:
                    RouteCancelDownloadingMessage(dictParams);
                    break;

                case EMessageType.CancelChecking:
                    RouteCancelCheckingMessage(dictParams);
                    break;

                case EMessageType.SettingsChanged:
                    RouteSettingsChangedMessage(dictParams, sessionId);
                    break;

                case EMessageType.CheckUpdateInterval:
                    RouteCheckUpdateIntervalMessage(dictParams, sessionId);
                    break;
                // Received acknowledgment
                case EMessageType.Acknowledge:
                    RouteAcknowledgeMessage(dictParams);
                    break;
            }
        }

        /// <summary>
        /// Enumerates all services on every call and compares the name exactly, including case.
        /// </summary>
        private bool IsUpdateManagerServiceInstalled()
        {
            return System.ServiceProcess.ServiceController.GetServices().Any(s => s.ServiceName == "imUpdateManagerService");
        }

        private void RouteInstallUpdateMessage(Dictionary<string, string> msgParams, int sessionId)
        {
            // Without an update_channel parameter the channel is sent as an empty string.
            var updateChannel = msgParams.ContainsKey(TOKEN_UPDATE_CHANNEL) ? msgParams[TOKEN_UPDATE_CHANNEL] : "";
            var installMessage = new WIPCInstallUpdateMessage
            {
                ChannelId = updateChannel,
                SessionId = sessionId
            };
            // Only the client type differs between the branches; the pipe name is the same.
            if (IsUpdateManagerServiceInstalled())
            {
                // send the message to ptch service pipe
                WIPCLocalMachineClient<WIPCInstallUpdateMessage>.Send("weldaVo Work Update Manager service pipe", installMessage);
            }
            else
            {
                // send the message to patcher app pipe
                WIPCClient<WIPCInstallUpdateMessage>.Send("weldaVo Work Update Manager service pipe", installMessage);
            }
            Log.Debug("A WIPCInstallUpdateMessage has been sent.");
        }

        private void RouteCheckUpdateMessage(Dictionary<string, string> msgParams, int sessionId)
        {
            // Carries only the session id; no parameters are read from the message.
            var checkMessage = new WIPCCheckForUpdateManualMessage
            {
                SessionId = sessionId
            };
            if (IsUpdateManagerServiceInstalled())
            {
                // send the message to ptch service pipe
                WIPCLocalMachineClient<WIPCCheckForUpdateManualMessage>.Send("weldaVo Work Update Manager service pipe", checkMessage);
            }
            else
            {
                // send the message to patcher app pipe
                WIPCClient<WIPCCheckForUpdateManualMessage>.Send("weldaVo Work Update Manager service pipe", checkMessage);
            }
            Log.Debug("A WIPCInstallUpdateManualMessage has been sent.");
        }

        private void RouteCancelDownloadingMessage(Dictionary<string, string> msgParams)
        {
        }

        private void RouteCancelCheckingMessage(Dictionary<string, string> msgParams)
        {
        }

        private void RouteSettingsChangedMessage(Dictionary<string, string> msgParams, int sessionId)
        {
            var updateChannel = msgParams.ContainsKey(TOKEN_UPDATE_CHANNEL) ? msgParams[TOKEN_UPDATE_CHANNEL] : "";
            // After lowercasing, "true", "y", "yes" and "1" mean true; any other value, or a
            // missing parameter, means false.
            var autoDownload = (msgParams.ContainsKey(TOKEN_AUTO_DOWNLOAD) ? msgParams[TOKEN_AUTO_DOWNLOAD].ToLowerInvariant() : "") switch
            {
                "true" or "y" or "yes" or "1" => true,
                _ => false
            };
            var changedMessage = new WIPCUpdateManagerSettingsChangedMessage
            {
                UpdateChannelId = updateChannel,
                AutoDownloadUpdate = autoDownload,
                SessionId = sessionId
            };
            if (IsUpdateManagerServiceInstalled())
            {
                // send the message to ptch service pipe
                WIPCLocalMachineClient<WIPCUpdateManagerSettingsChangedMessage>.Send("weldaVo Work Update Manager service pipe", changedMessage);
            }
            else
            {
                // send the message to patcher app pipe
                WIPCClient<WIPCUpdateManagerSettingsChangedMessage>.Send("weldaVo Work Update Manager service pipe", changedMessage);
            }
            Log.Debug($"RouteSettingsChangedMessage, update_channel: {updateChannel}, auto_download: {autoDownload}");
        }

        /// <summary>
        /// The computed availability only goes to the debug log; nothing is sent.
        /// </summary>
        private void RouteAcknowledgeMessage(Dictionary<string, string> msgParams)
        {
            var messageName = msgParams.ContainsKey(TOKEN_RECEIVED_MESSAGE) ? msgParams[TOKEN_RECEIVED_MESSAGE] : "";
            // determine if highlight 'update' ribbon UI
            var isUpdateAvailable = string.Compare(messageName, TOKEN_UPDATE_AVAILABLE, StringComparison.OrdinalIgnoreCase) == 0;
            Log.Debug($"RouteAcknowledgeMessage, message name: {messageName}, is_update_available: {isUpdateAvailable}");
        }

        private void RouteCheckUpdateIntervalMessage(Dictionary<string, string> msgParams, int sessionId)
        {
            var checkMessage = new WIPCCheckForUpdateMessage()
            {
                SessionId = sessionId
            };
            // Sent only when the service is installed; otherwise nothing is sent, but the debug
            // line is still written.
            if (IsUpdateManagerServiceInstalled())
            {
                // send the message to ptch service pipe
                WIPCLocalMachineClient<WIPCCheckForUpdateMessage>.Send("weldaVo Work Update Manager service pipe", checkMessage);
            }
            Log.Debug("A WIPCCheckForUpdateMessage has been sent.");
        }
    }
}
