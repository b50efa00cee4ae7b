namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Enumeration of query type when calling automation.Query.
    /// </summary>
    public enum EnumAutomationTaskPaneQuery
    {
        /// <summary>
        /// Zero is the default value, so an unset query reads as Unknown.
        /// </summary>
        Unknown = 0,
        IsLinkStateUpdatingInProgress,
    }
}
