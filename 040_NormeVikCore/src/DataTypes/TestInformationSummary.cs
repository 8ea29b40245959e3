using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One test a device offers; GroupID tells the quick group ("1") from the extended one ("2").
    /// </summary>
    [JsonObject]
    public class TestInformationSummary : Serialization<TestInformationSummary>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("groupId")]
        public string GroupID { get; set; }

        [JsonProperty("isAttended")]
        public bool IsAttended { get; set; }
    }
}
