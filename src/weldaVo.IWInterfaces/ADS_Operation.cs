namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// What to do with the document profile kept in a local file's alternate streams; its name
    /// is the value of the context item weldaVo.ADS.Operation.
    /// </summary>
    public enum ADS_Operation
    {
        /// <summary>
        /// Zero is the default value, so an unset operation does nothing.
        /// </summary>
        None = 0,
        Read,
        Write,
        Delete,
        Backup,
        Restore,
    }
}
