/*
 * Holds the top-level result of a scan run: its final code, start date, overall progress and one
 * ScanResponseAggregator per response.
 */
using NormeVik.Core.DataTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NormeVik.LdeApi.Mapper.Models
{
    [JsonObject]
    public sealed class DoScanResponseAggregator
    {
        [JsonProperty("finalResultCode")]
        public string FinalResultCode { get; set; }

        /// <summary>
        /// This property is excluded from JSON, so it exists only in memory and is still false
        /// right after deserialization.
        /// </summary>
        [JsonIgnore]
        public bool TestExecutionStarted { get; set; } = false;

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        [JsonProperty("responses")]
        public List<ScanResponseAggregator> Responses { get; set; }
    }
}
