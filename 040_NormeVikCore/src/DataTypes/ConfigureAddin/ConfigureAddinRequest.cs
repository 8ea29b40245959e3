/*
 * JSON request that configures the add-in with a frontend version, a segment and a theme string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using NormeVik.Core.Enums;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.ConfigureAddin
{
    public class ConfigureAddinRequest : Serialization<ConfigureAddinRequest>
    {
        [JsonProperty("frontendVersion")]
        public string FrontendVersion { get; set; }

        /// <summary>
        /// When segment is missing from the input, it stays SegmentType.Any, the enum's zero value.
        /// </summary>
        [JsonProperty("segment")]
        public SegmentType Segment { get; set; }

        [JsonProperty("theme")]
        public string Theme { get; set; }
    }
}
