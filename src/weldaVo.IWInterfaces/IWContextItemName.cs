namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The names of context items that several commands read or return.
    /// </summary>
    public static class IWContextItemName
    {
        public const string iwAuditTrailType = "weldaVo.AuditTrailType";
        public const string iwCalledFromIwlnrl = "weldaVo.CalledFromIwlnrl";
        /// <summary>
        /// The smart tags of a mailed PDF: an element holding one "properties" element a sender.
        /// </summary>
        public const string iwMailedDocumentXmlProperties = "weldaVo.MailedDocumentXmlProperties";
        public const string iwSelectedWObject = "weldaVo.SelectedWObject";
        public const string iwSelectedWObjects = "weldaVo.SelectedWObjects";
        public const string iwUnitTest = "weldaVo.UnitTest";
    }

    /// <summary>
    /// What the synchronous commands' Execute returns.
    /// </summary>
    public enum IWError
    {
        SUCCESS = 0,
        WERROR = -1,
    }
}
