/*
 * JSON shape for earlier results. It holds a flag for whether any exist, a scan summary, and a
 * per-module list that starts empty rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class PreviousResults
    {
        [JsonProperty("hasPreviousResults")]
        public bool hasPreviousResults { get; set; }

        [JsonProperty("scanSummary")]
        public ScanSummary scanSummary { get; set; }

        [JsonProperty("modulesResults")]
        public List<StorableCategory> modulesResults { get; set; } = new List<StorableCategory>();
    }
}
