/*
 * Holds one diagnostic result inside a module: its display name, result strings, UDI flag and
 * value, start time, free-form properties and resources, and the tests it ran.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class LogHistoryDiagnostic
    {
        [JsonProperty("device_result")]
        public string DeviceResult { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("has_udi")]
        public bool HasUdi { get; set; }

        /// <summary>
        /// A flat name-to-value map. LogHistoryMapper turns each entry into a key/value object and
        /// needs the map to be present.
        /// </summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Each list element is its own string map and stays a separate group after mapping.
        /// </summary>
        [JsonProperty("resources")]
        public List<Dictionary<string, string>> Resources { get; set; }

        [JsonProperty("result_code")]
        public string ResultCode { get; set; }

        [JsonProperty("start_time")]
        public DateTime StartTime { get; set; }

        [JsonProperty("start_time_epoch")]
        public int StartTimeEpoch { get; set; }

        [JsonProperty("tests")]
        public List<LogHistoryTest> Tests { get; set; }

        [JsonProperty("udi")]
        public string Udi { get; set; }
    }
}
