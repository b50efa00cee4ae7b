namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// What a command's Execute returns.
    /// </summary>
    public enum IWExecuteStatus
    {
        IW_EXECUTE_STATUS_SUCCESS = 0,
        IW_EXECUTE_STATUS_FAILURE = -1,
        IW_EXECUTE_STATUS_USER_CANCELLED = 1,
    }
}
