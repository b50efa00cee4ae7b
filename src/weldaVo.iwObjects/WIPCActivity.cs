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
        // an unlock (WUnlockCmd and WFileDiscardCmd name it each their way)
        eWActivityTypeStableUnlock,
        WIPC_ACTIVITY_UNLOCK = eWActivityTypeStableUnlock,
    }

    /// <summary>
    /// A message about an activity, sent to another process as JSON. TypeFullName tells the
    /// receiver which class to read it as.
    /// </summary>
    [DataContract]
    public class WIPCActivity : WIPCMessage
    {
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

    /// <summary>
    /// An activity has started (ActivityBegin): the text the agent shows for it.
    /// </summary>
    [DataContract]
    public class WIPCActivityBegin : WIPCActivity
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// How far an activity has come: Count of Total items done (WActivityCounter).
    /// </summary>
    [DataContract]
    public class WIPCActivityProgress : WIPCActivity
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "total")]
        public int Total { get; set; }
    }

    /// <summary>
    /// An activity has ended (ActivityEnd): its text and the items it completed, which may be null.
    /// </summary>
    [DataContract]
    public class WIPCActivityEnd : WIPCActivity
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "results")]
        public WIPCActivityResultDetail[] Results { get; set; }
    }

    /// <summary>
    /// An activity has failed for some items (ActivityError): its text and those items.
    /// </summary>
    [DataContract]
    public class WIPCActivityError : WIPCActivity
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "errors")]
        public WIPCActivityErrorDetail[] Errors { get; set; }
    }

    /// <summary>
    /// One item an activity completed: the document id, its "name.ext", the link the agent opens
    /// it by, and a line such as its workspace.
    /// </summary>
    [DataContract]
    public class WIPCActivityResultDetail
    {
        [DataMember(Name = "item_id")]
        public string ItemId { get; set; }

        [DataMember(Name = "item_description")]
        public string ItemDescription { get; set; }

        [DataMember(Name = "item_link")]
        public string ItemLink { get; set; }

        [DataMember(Name = "item_additional_info")]
        public string ItemAdditionalInfo { get; set; }
    }

    /// <summary>
    /// One item an activity failed on, with the reason (empty when none is known).
    /// </summary>
    [DataContract]
    public class WIPCActivityErrorDetail : WIPCActivityResultDetail
    {
        [DataMember(Name = "error_description")]
        public string ErrorDescription { get; set; }
    }
}
