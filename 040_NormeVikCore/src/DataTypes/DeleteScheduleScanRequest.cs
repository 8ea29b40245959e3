using NormeVik.Core.Enums;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of Delete-ScheduleScan: the task to remove.
    /// </summary>
    [JsonObject]
    public class DeleteScheduleScanRequest : Serialization<DeleteScheduleScanRequest>
    {
        [JsonProperty("scheduleType")]
        public ScheduleType ScheduleType { get; set; }
    }
}
