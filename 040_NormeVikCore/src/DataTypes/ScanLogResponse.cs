using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class ScanLogResponse : BaseScanResponse
    {
        [JsonProperty("groupResults")]
        public List<ScanLogGroupResult> GroupResults { get; set; } = new List<ScanLogGroupResult>();
    }
}
