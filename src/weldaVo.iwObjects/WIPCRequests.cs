using System.Runtime.Serialization;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Asks the agent to check a document in once the program that has it open (not integrated
    /// with the client) exits.
    /// </summary>
    [DataContract]
    public class WIPCNonIntegratedRequest : WIPCMessage
    {
        [DataMember(Name = "document_id")]
        public string DocumentId { get; set; }

        [DataMember(Name = "file_path")]
        public string FilePath { get; set; }

        [DataMember(Name = "process_id")]
        public int ProcessId { get; set; }

        [DataMember(Name = "process_name")]
        public string ProcessName { get; set; }
    }

    /// <summary>
    /// Asks the agent to delete a file in the background, after the delay the caller gives.
    /// </summary>
    [DataContract]
    public class WIPCBackgroundPurgeRequest : WIPCMessage
    {
        [DataMember(Name = "file_path")]
        public string FilePath { get; set; }

        [DataMember(Name = "delay")]
        public int Delay { get; set; }
    }

    /// <summary>
    /// A message to the Update Manager; SessionId tells it which session sent the request.
    /// </summary>
    [DataContract]
    public class WIPCUpdateManagerMessage : WIPCMessage
    {
        [DataMember(Name = "session_id")]
        public int SessionId { get; set; }
    }

    /// <summary>
    /// Install the update of the channel (empty: the current one) and relaunch.
    /// </summary>
    [DataContract]
    public class WIPCInstallUpdateMessage : WIPCUpdateManagerMessage
    {
        [DataMember(Name = "channel_id")]
        public string ChannelId { get; set; }
    }

    /// <summary>
    /// Check for an update now, as the scheduled check does.
    /// </summary>
    [DataContract]
    public class WIPCCheckForUpdateMessage : WIPCUpdateManagerMessage
    {
    }

    /// <summary>
    /// Check for an update now, because the user asked.
    /// </summary>
    [DataContract]
    public class WIPCCheckForUpdateManualMessage : WIPCUpdateManagerMessage
    {
    }

    /// <summary>
    /// The update settings changed: the channel and whether updates download by themselves.
    /// </summary>
    [DataContract]
    public class WIPCUpdateManagerSettingsChangedMessage : WIPCUpdateManagerMessage
    {
        [DataMember(Name = "update_channel_id")]
        public string UpdateChannelId { get; set; }

        [DataMember(Name = "auto_download_update")]
        public bool AutoDownloadUpdate { get; set; }
    }
}
