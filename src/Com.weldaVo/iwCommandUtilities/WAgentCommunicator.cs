using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Tells the Work agent, the user's own program beside the client, what the commands do: the
    /// activities it lists, and the requests it carries out later. The messages go over the pipe
    /// that the value AgentPipeName under HKCU\Software\weldaVo\Work\10.0\Client names
    /// ("weldaVo Work Agent pipe" when unset). An agent that is not running only costs a line in
    /// the log: no call throws.
    /// </summary>
    public static class WAgentCommunicator
    {
        public const string SettingsKey = @"Software\weldaVo\Work\10.0\Client\";
        public const string AgentPipeNameValue = "AgentPipeName";
        public const string DefaultAgentPipeName = "weldaVo Work Agent pipe";

        public static string AgentPipeName => RegistryHandler.GetStringValue(SettingsKey, AgentPipeNameValue, DefaultAgentPipeName);

        public static void ActivityBegin(WIPCActivityType activityType, string message)
        {
            Send(new WIPCActivityBegin { ActivityType = activityType, Message = message });
        }

        /// <summary>
        /// The activity ended; results may be null (a cancelled activity).
        /// </summary>
        public static void ActivityEnd(WIPCActivityType activityType, string message, WIPCActivityResultDetail[] results)
        {
            Send(new WIPCActivityEnd { ActivityType = activityType, Message = message, Results = results });
        }

        public static void ActivityError(WIPCActivityType activityType, string message, WIPCActivityErrorDetail[] errors)
        {
            Send(new WIPCActivityError { ActivityType = activityType, Message = message, Errors = errors });
        }

        /// <summary>
        /// Asks the agent to list the offline files again (an empty listing).
        /// </summary>
        public static void SendOfflineListingRequest()
        {
            Send(new WIPCOfflineListingEmpty());
        }

        /// <summary>
        /// Asks the agent to check the document in once the process of that id and name exits.
        /// </summary>
        public static void SendNonIntegratedRequest(IWDocument wDoc, int processId, string processName)
        {
            Send(new WIPCNonIntegratedRequest { DocumentId = wDoc.ID, FilePath = wDoc.FilePath, ProcessId = processId, ProcessName = processName });
        }

        /// <summary>
        /// Asks the agent to delete the file after the delay.
        /// </summary>
        public static void SendBackgroundPurgeRequest(string filePath, int delay)
        {
            Send(new WIPCBackgroundPurgeRequest { FilePath = filePath, Delay = delay });
        }

        internal static void Send<T>(T message) where T : WIPCMessage
        {
            try
            {
                WIPCClient<T>.Send(AgentPipeName, message);
            }
            catch (Exception ex)
            {
                Log.Warn($"the agent did not get {message.TypeFullName}: {ex.GetType().Name}: {ex.Message}");
            }
        }
    }
}
