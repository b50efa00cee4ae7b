namespace weldaVo.iwCommands
{
    /// <summary>
    /// What the Outlook commands share: the prefix of the context items that carry the add-in's
    /// settings (as weldaVo.EMM.InsertLinkAsAttachmentOnly), and the port that links to documents
    /// name (0: the server's own address).
    /// </summary>
    public static class WBaseCommon
    {
        public const string Lib_Emm_Config = "weldaVo.EMM";
        public const int WorkURLServer_Port = 0;
    }

    /// <summary>
    /// How WInsertDocumentCmd puts documents into an Outlook item; the number is what the user's
    /// choice comes back as (weldaVo.SelectedCommand) and what is kept in HKCU (InsertDocCmd).
    /// </summary>
    public enum OutlookInsertionOptions
    {
        InsertAsCopy = 0,
        InsertAsLink = 1,
        InsertAsLinkAndCopy = 2,
    }
}
