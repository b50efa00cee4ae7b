namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// The co-authoring worklist: the user's co-authored documents. While Execute runs, it raises
    /// an event for each action the user takes on one of them.
    /// </summary>
    public interface IfCoAuthorWorklistCmd : IfIWorkManagedCommand
    {
        event WDocumentNotificationHandler CoauthorOpen;

        event WDocumentNotificationHandler CoauthorShare;

        event WDocumentNotificationHandler CoauthorStop;

        event WDocumentNotificationHandler CoauthorSync;

        event WDocumentNotificationHandler CoauthorUnlock;

        event WFileCompareNotificationHandler RevisionCompare;
    }

    /// <summary>
    /// The co-authoring history of the document given as "CoAuthoringDocument". While Execute
    /// runs, it raises an event for each action the user takes in it.
    /// </summary>
    public interface IfCoAuthorHistoryCmd : IfIWorkManagedCommand
    {
        event WDocumentNotificationHandler CoauthorOpen;

        event WDocumentNotificationHandler CoauthorShare;

        event WDocumentNotificationHandler CoauthorStop;

        event WDocumentNotificationHandler CoauthorSync;

        event WDocumentNotificationHandler CoauthorUnlock;

        event WFileCompareNotificationHandler RevisionCompare;
    }

    /// <summary>
    /// Finishes co-authoring the document given as "CoAuthoringDocument": the extension raises
    /// CheckinAsNewDocument with the co-authored file, and the client uploads it.
    /// </summary>
    public interface IfCoAuthorCheckinCmd : IfIWorkManagedCommand
    {
        event WCheckinAsNewDocumentNotificationHandler CheckinAsNewDocument;
    }

    /// <summary>
    /// The extension's connection to Microsoft Graph for Outlook items. Execute is called first.
    /// </summary>
    public interface IOutlookGraphConnector
    {
        /// <summary>
        /// Signs in to Graph.
        /// </summary>
        void ConnectEx();

        /// <summary>
        /// The Graph id of the mail with the MAPI entry id in the mailbox.
        /// </summary>
        string GetGraphID(string mailboxID, string mapiEntryID);

        /// <summary>
        /// The Graph access token of the signed-in user.
        /// </summary>
        string GetAuthToken();
    }
}
