/*
 * Carries one module's progress and current loop count within a scan. Its GroupResults hold
 * GroupResultAggregator items, and each of those holds TestResultAggregator items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NormeVik.LdeApi.Mapper.Models
{
    [JsonObject]
    public sealed class ScanResponseAggregator
    {
        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        [JsonProperty("currentLoop")]
        public int CurrentLoop { get; set; }

        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }

        [JsonProperty("groupResults")]
        public List<GroupResultAggregator> GroupResults { get; set; }
    }
}
