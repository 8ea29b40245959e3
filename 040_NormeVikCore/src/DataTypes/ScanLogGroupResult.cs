using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class ScanLogGroupResult : BaseGroupResult
    {
        [JsonProperty("testResultList")]
        public List<ScanLogTestResult> TestResults { get; set; } = new List<ScanLogTestResult>();
    }
}
