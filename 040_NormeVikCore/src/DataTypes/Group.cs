using System.Collections.Generic;
using NormeVik.Core.Enums;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One device of a module: its identity, what is known about it, and the tests and tools it
    /// offers.
    /// </summary>
    [JsonObject]
    public class Group : Serialization<Group>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("udi")]
        public string Udi { get; set; }

        [JsonProperty("metaInformation")]
        public List<InfoSummary> MetaInformation { get; set; } = new List<InfoSummary>();

        [JsonProperty("testList")]
        public List<TestInformationSummary> Tests { get; set; } = new List<TestInformationSummary>();

        [JsonProperty("toolList")]
        public List<ToolInformationSummary> Tools { get; set; } = new List<ToolInformationSummary>();

        /// <summary>
        /// Figures worked out after the scan, such as battery health, keyed by kind.
        /// </summary>
        [JsonProperty("complementaryInformation")]
        public Dictionary<ComplementaryInformationKeys, Dictionary<ComplementaryInformationEntryKeys, string>> ComplementaryInformation { get; set; }
            = new Dictionary<ComplementaryInformationKeys, Dictionary<ComplementaryInformationEntryKeys, string>>();
    }
}
