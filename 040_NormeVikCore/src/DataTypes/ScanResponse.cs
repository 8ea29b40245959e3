using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Scan progress with the results of each group (device) scanned so far.
    /// </summary>
    [JsonObject]
    public class ScanResponse : BaseScanResponse
    {
        [JsonProperty("groupResults")]
        public List<GroupResult> GroupResults { get; set; } = new List<GroupResult>();
    }
}
