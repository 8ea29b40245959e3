using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// The tests of one module that a scan is asked to run.
    /// </summary>
    [JsonObject]
    public class ScanRequest
    {
        [JsonProperty("tests")]
        public List<TestRequest> Tests { get; set; } = new List<TestRequest>();
    }
}
