/*
 * Reports move progress as a percentage plus total, succeeded and failed counts, each starting at
 * zero. It matches the deletion progress payload field for field.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class MoveFilesProgress:Serialization<MoveFilesProgress>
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
