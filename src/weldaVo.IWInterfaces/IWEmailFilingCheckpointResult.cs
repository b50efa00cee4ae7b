using System.Xml.Serialization;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Interface for the email filing checkpoint result.
    /// </summary>
    public interface IWEmailFilingCheckpointResult : IWFeatureCheckpointResult
    {
        /// <summary>
        /// The number of successfully filed emails.
        /// </summary>
        int FiledEmailCount { get; }

        /// <summary>
        /// The total number of filing requests.
        /// </summary>
        int FilingRequestCount { get; }
    }
}
