/*
 * Holds one test inside a diagnostic: its name, result, duration, start and finish times, and
 * messages.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class LogHistoryTest
    {
        /// <summary>
        /// Duration is a string that the mapper copies unchanged; it is never parsed into a time
        /// span.
        /// </summary>
        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("finish_time")]
        public DateTime FinishTime { get; set; }

        [JsonProperty("finish_time_epoch")]
        public int FinishTimeEpoch { get; set; }

        [JsonProperty("messages")]
        public List<LogHistoryMessage> Messages { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("start_time")]
        public DateTime StartTime { get; set; }

        [JsonProperty("start_time_epoch")]
        public int StartTimeEpoch { get; set; }
    }
}
