namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The activity an entry of a document's history records; the number is the entry's
    /// activity_code. The names of one activity share its value.
    /// </summary>
    public enum IWDocumentHistoryType
    {
        // opened to read
        IW_VIEW = 1,
        iwActionView = 1,
        // printed
        DOC_HISTORY_PRINT = 2,
        iwPrintDocument = 2,
        // sent by mail
        iwDHEmail = 3,
        // answered by mail
        IW_HISTORY_REPLY = 4,
        // put into a mail in Outlook
        IW_DHA_OUTLOOK = 5,
        // attached or linked to a mail
        iDocumentHistoryType_ATTACHED_LINKED = 6,
    }
}
