using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Scan summary with the header of the machine and versions the scan ran on.
    /// </summary>
    [JsonObject]
    public class ScanLogSummary : BaseScanSummary
    {
        [JsonProperty("summaryHeader")]
        public ScanLogSummaryHeader SummaryHeader { get; set; }
    }
}
