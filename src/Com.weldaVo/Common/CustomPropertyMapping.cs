/*
 * Defines string constants naming custom properties for last update time and last process.
 */
namespace Com.weldaVo.Common
{
    internal class CustomPropertyMapping
    {
        public const string LAST_PRF_UPDATE_UTCTIME = "LastUpdateUtcTime";
        public const string LAST_PROCESS_NAME = "LastProcess";
    }
}
