using System;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class GetScheduleScanResponse : Serialization<GetScheduleScanResponse>
    {
        [JsonProperty("nextRunTime")]
        public DateTime NextRunTime { get; set; }

        [JsonProperty("information")]
        public ScheduleScanInformation Information { get; set; }
    }
}
