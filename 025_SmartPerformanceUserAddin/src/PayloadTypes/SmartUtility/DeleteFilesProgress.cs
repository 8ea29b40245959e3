/*
 * Reports deletion progress as a percentage plus total, succeeded and failed counts. Every field
 * starts at zero, so an unset snapshot serializes as all zeros.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class DeleteFilesProgress:Serialization<DeleteFilesProgress>
    {
        [JsonProperty("percentage")]
        public int Percentage { get; set; } = 0;

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; } = 0;

        [JsonProperty("successCount")]
        public int SuccessCount { get; set; } = 0;

        [JsonProperty("failCount")]
        public int FailCount { get; set; } = 0;
    }
}
