using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One test to run: Id is the test id listed by Get-ItemsToScan, GroupId the id of the device
    /// (group) it runs on.
    /// </summary>
    [JsonObject]
    public class TestRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }
    }
}
