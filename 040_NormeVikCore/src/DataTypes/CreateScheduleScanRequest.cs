using NormeVik.Core.Enums;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of Create-ScheduleScan: which task and how often; the week and month forms add when.
    /// </summary>
    [JsonObject]
    public class CreateScheduleScanRequest : Serialization<CreateScheduleScanRequest>
    {
        [JsonProperty("scheduleType")]
        public ScheduleType ScheduleType { get; set; }

        [JsonProperty("intervalFrequency")]
        public ScheduleScanIntervalFrequency IntervalFrequency { get; set; }
    }
}
