namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Data for an email renaming request.
    /// </summary>
    public interface IWEmailRenameData
    {
        /// <summary>
        /// The email ID.
        /// </summary>
        string ID { get; set; }

        /// <summary>
        /// The email's default name.
        /// </summary>
        string InitialValue { get; set; }

        /// <summary>
        /// The email's current name.
        /// </summary>
        string CurrentValue { get; set; }
    }
}
