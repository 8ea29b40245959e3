using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.JsonObjects
{
    /// <summary>
    /// One module of a V3 items-to-scan request with the tests asked for in it.
    /// </summary>
    [JsonObject]
    public class ModuleItemsToScan
    {
        [JsonProperty("module")]
        public string Module { get; set; }

        [JsonProperty("tests")]
        public List<TestItemsToScan> Tests { get; set; }
    }
}
