/*
 * Models a schedule reply: ScheduleResponse holds a status string and a list of ScheduleItem name
 * and value strings under "scheduleList". A missing list leaves ScheduleList null, and items that
 * repeat a name are kept as separate entries.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Contracts.SystemOptimization.SystemUpdate
{
    [JsonObject]
    public sealed class ScheduleItem : Serialization<ScheduleItem>
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    [JsonObject]
    public sealed class ScheduleResponse : Serialization<ScheduleResponse>
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("scheduleList")]
        public IList<ScheduleItem> ScheduleList { get; set; }
    }
}
