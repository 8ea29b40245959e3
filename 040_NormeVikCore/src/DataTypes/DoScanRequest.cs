using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of Do-Scan (and of Get-EstimatedTime): the tests to run, one entry per module.
    /// </summary>
    [JsonObject]
    public class DoScanRequest : Serialization<DoScanRequest>
    {
        [JsonProperty("requests")]
        public List<ScanRequest> Requests { get; set; } = new List<ScanRequest>();
    }
}
