namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// The result of a feature checkpoint; each feature's result adds its own counts.
    /// </summary>
    public interface IWFeatureCheckpointResult
    {
    }
}
