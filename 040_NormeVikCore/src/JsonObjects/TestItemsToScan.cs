using Newtonsoft.Json;

namespace NormeVik.Core.JsonObjects
{
    /// <summary>
    /// One test asked for in a V3 items-to-scan request.
    /// </summary>
    [JsonObject]
    public class TestItemsToScan
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
