using System;

namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// An action the extension asks the client to take on a document.
    /// </summary>
    public delegate void WDocumentNotificationHandler(object sender, WDocumentNotificationArgs e);

    /// <summary>
    /// Two revisions of a co-authored document the extension asks the client to compare.
    /// </summary>
    public delegate void WFileCompareNotificationHandler(object sender, WFileCompareNotificationArgs e);

    /// <summary>
    /// The extension asks the client to upload the co-authored file as a new document.
    /// </summary>
    public delegate void WCheckinAsNewDocumentNotificationHandler(object sender, WCheckinAsNewDocumentNotificationArgs e);

    /// <summary>
    /// The document an action is for.
    /// </summary>
    public class WDocumentNotificationArgs : EventArgs
    {
        public WDocumentNotificationArgs(IfIWorkDocument document)
        {
            Document = document;
        }

        public IfIWorkDocument Document { get; }
    }

    /// <summary>
    /// The local files of the two revisions to compare, the earlier one first.
    /// </summary>
    public class WFileCompareNotificationArgs : EventArgs
    {
        public WFileCompareNotificationArgs(string originalFileName, string revisedFileName)
        {
            OriginalFileName = originalFileName;
            RevisedFileName = revisedFileName;
        }

        public string OriginalFileName { get; }

        public string RevisedFileName { get; }
    }

    /// <summary>
    /// The co-authored document, the local file to upload in its place and whether the original
    /// stays checked out; the client answers with the new document (null when none was made).
    /// </summary>
    public class WCheckinAsNewDocumentNotificationArgs : WDocumentNotificationArgs
    {
        public WCheckinAsNewDocumentNotificationArgs(IfIWorkDocument document, string checkinFileName, bool keepCheckedout)
            : base(document)
        {
            CheckinFileName = checkinFileName;
            KeepCheckedout = keepCheckedout;
        }

        public string CheckinFileName { get; }

        public bool KeepCheckedout { get; }

        public IfIWorkDocument NewDocument { get; set; }
    }
}
