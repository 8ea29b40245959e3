using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of GetScanLog: the summary of one stored scan and the results of each module.
    /// </summary>
    [JsonObject]
    public class ScanLog : Serialization<ScanLog>
    {
        [JsonProperty("scanSummary")]
        public ScanLogSummary scanSummary { get; set; }

        [JsonProperty("modulesResults")]
        public List<ScanLogStorableCategory> modulesResults { get; set; } = new List<ScanLogStorableCategory>();
    }
}
