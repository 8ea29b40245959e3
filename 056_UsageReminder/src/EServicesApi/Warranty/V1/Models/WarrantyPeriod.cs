using System;
using Newtonsoft.Json;

namespace UsageReminder.EServicesApi.Warranty.V1.Models
{
    /// <summary>
    /// One warranty period; Type is "Base" for the warranty the machine came with, anything else
    /// (e.g. "Extended") for one bought later.
    /// </summary>
    public class WarrantyPeriod
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("start")]
        public DateTime Start { get; set; }

        [JsonProperty("end")]
        public DateTime End { get; set; }
    }
}
