/*
 * Holds one pass of a run: battery charge and result strings, start and finish times in both
 * DateTime and integer epoch form, and the modules checked in that pass.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class LogHistoryIteration
    {
        [JsonProperty("battery_charge")]
        public string BatteryCharge { get; set; }

        [JsonProperty("final_result_code")]
        public string FinalResultCode { get; set; }

        [JsonProperty("finish_time")]
        public DateTime FinishTime { get; set; }

        [JsonProperty("finish_time_epoch")]
        public int FinishTimeEpoch { get; set; }

        /// <summary>
        /// Must be present for mapping, because LogHistoryMapper calls ConvertAll on it directly.
        /// </summary>
        [JsonProperty("modules")]
        public List<LogHistoryModule> Modules { get; set; }

        [JsonProperty("overall_status")]
        public string OverallStatus { get; set; }

        [JsonProperty("start_time")]
        public DateTime StartTime { get; set; }

        [JsonProperty("start_time_epoch")]
        public int StartTimeEpoch { get; set; }
    }
}
