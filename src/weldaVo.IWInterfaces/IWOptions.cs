namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The client options; WOptionsManager reads them.
    /// </summary>
    public interface IWOptions
    {
    }
}
