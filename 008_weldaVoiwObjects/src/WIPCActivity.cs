using System.Runtime.Serialization;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The kinds of activity that the client reports to the agent.
    /// </summary>
    public enum WIPCActivityType
    {
        OfflineListing,
        Print,
        iwActivityWebDownload,
        SaveCloseDocument,
        SaveCloseAllDocuments,
        DownloadDocuments,
        eWActivityTypeStableUnlock,
    }

    /// <summary>
    /// A message about an activity, sent to another process as JSON. TypeFullName tells the
    /// receiver which class to read it as.
    /// </summary>
    [DataContract]
    public class WIPCActivity
    {
        [DataMember(Name = "type_full_name")]
        public string TypeFullName { get; set; }

        [DataMember(Name = "activity_type")]
        public WIPCActivityType ActivityType { get; set; }
    }

    /// <summary>
    /// A file that is kept offline.
    /// </summary>
    [DataContract]
    public class WIPCOfflineFile
    {
        [DataMember(Name = "path")]
        public string Path { get; set; }
    }
}
