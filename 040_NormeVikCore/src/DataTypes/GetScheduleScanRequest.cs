using NormeVik.Core.Enums;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of Get-ScheduleScan: the task whose next run is asked for.
    /// </summary>
    [JsonObject]
    public class GetScheduleScanRequest : Serialization<GetScheduleScanRequest>
    {
        [JsonProperty("scheduleType")]
        public ScheduleType ScheduleType { get; set; }
    }
}
