using weldaVo.iwObjects;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The REST calls a server offers, grouped by the objects they work on.
    /// </summary>
    public interface IWRestAgency
    {
        /// <summary>
        /// The calls on documents.
        /// </summary>
        IWDocumentAgent DocumentAgent { get; }
    }

    /// <summary>
    /// The REST calls on documents. A call that fails returns null (or an empty id) and leaves
    /// the reason in the agent's IWRestAgentStatus.
    /// </summary>
    public interface IWDocumentAgent
    {
        /// <summary>
        /// The profile of the document version with the object's id, or null.
        /// </summary>
        IWDocument GetDocument(IWObject wObject);

        /// <summary>
        /// The profile alone of the document version with the object's id, or null.
        /// </summary>
        IWDocument GetDocumentProfile(IWObject wObject);

        /// <summary>
        /// Adds the entry to the history of the document version; true when the server kept it.
        /// </summary>
        bool UpdateDocumentHistory(IWDocument wDoc, WDocumentHistory history);

        /// <summary>
        /// The history of the document version, oldest entry first, or null.
        /// </summary>
        WDocumentHistory[] GetDocumentHistory(IWDocument wDoc);

        /// <summary>
        /// The documents of the library that match the query (field names and values), sorted by
        /// number and version; null when the search failed, with noAccess true when the server
        /// refused it.
        /// </summary>
        IWDocument[] GetDocuments(string database, WRestQuery query, out bool noAccess);

        /// <summary>
        /// Reserves a new document number in the library and returns its id.
        /// </summary>
        string GetVirtualDocument(string database);

        /// <summary>
        /// Reserves a new version of the document and returns its id.
        /// </summary>
        string GetVirtualVersion(IWDocument wDoc);

        /// <summary>
        /// Saves the content of the document version to the file; false when the server does
        /// not give it. The operation is what the content is fetched for.
        /// </summary>
        bool DownloadDocument(IWDocument wDoc, string filePath, IWEnumAttemptFileOperation op);

        /// <summary>
        /// Checks the document version out to the file on this machine: the profile as it is
        /// then, or null (the server refuses while another user holds the checkout).
        /// </summary>
        IWDocument LockDocument(IWDocument wDoc, string checkoutPath);

        /// <summary>
        /// Checks the file in over the document version (its content replaced, its profile
        /// changes taken): the version, checked out still when keepCheckedOut, or null.
        /// </summary>
        IWDocument CheckinDocument(IWDocument wDoc, string filePath, bool keepCheckedOut);

        /// <summary>
        /// Files the file as a new document in the folder with the virtual document's profile
        /// (the history entry takes the comments): the new document, checked out to this machine
        /// when lockIt, or null.
        /// </summary>
        IWDocument CreateNewDocument(IWFolder folder, IWDocument virtualDoc, string filePath, string comments, bool lockIt);

        /// <summary>
        /// Adds the file as the next version of the original document with the new version's
        /// profile: the new version, checked out to this machine when lockIt, or null.
        /// </summary>
        IWDocument CreateNewVersion(IWDocument original, IWDocument newVersion, string filePath, string comments, bool lockIt);

        /// <summary>
        /// Checks the document version out with the checkout's path, comment and due date: the
        /// profile as it is then, or null.
        /// </summary>
        IWDocument CheckoutDocument(IWDocument wDoc, WCheckoutInfo checkoutInfo);

        /// <summary>
        /// Links the fixed-format (PDF) document to the document it was made from; true when the
        /// server kept the link.
        /// </summary>
        bool RelateFixedFormatDocument(IWDocument sourceDocument, IWDocument fixedFormatDocument);

        /// <summary>
        /// Reads the checkout of the document version (who, where, when) into the document;
        /// false when the server does not give the version.
        /// </summary>
        bool UpdateDocumentCheckoutInfo(IWDocument wDoc);

        /// <summary>
        /// The id of the latest version of the object's document, or empty.
        /// </summary>
        string GetLatestVersionId(IWObject wObject);

        /// <summary>
        /// The checkout of the document version with the object's id (empty fields when it is
        /// not checked out), or null.
        /// </summary>
        WCheckoutInfo GetDocumentCheckoutInfo(IWObject wObject);

        /// <summary>
        /// Releases the document version's checkout; true when the server released it.
        /// </summary>
        bool UnlockDocument(IWDocument wDoc);
    }

    /// <summary>
    /// How an agent's last REST call ended.
    /// </summary>
    public interface IWRestAgentStatus
    {
        /// <summary>
        /// The error message of the last call, empty when it succeeded.
        /// </summary>
        string LastRequestError { get; }

        /// <summary>
        /// The HTTP status of the last call; -1 when the server did not answer.
        /// </summary>
        int LastReturnCode { get; }

        /// <summary>
        /// The exception of the last call, null when it succeeded.
        /// </summary>
        System.Exception LastRequestException { get; }
    }

    /// <summary>
    /// The user logged in to a server.
    /// </summary>
    public interface IWUser
    {
        string id { get; }

        string full_name { get; }

        string email { get; }
    }
}
