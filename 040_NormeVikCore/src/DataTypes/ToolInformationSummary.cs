using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// A tool a device offers (bad-sector recovery, thermal tool), with its parameters.
    /// </summary>
    [JsonObject]
    public class ToolInformationSummary
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("parameters")]
        public List<ToolParameter> Parameters { get; set; } = new List<ToolParameter>();
    }
}
