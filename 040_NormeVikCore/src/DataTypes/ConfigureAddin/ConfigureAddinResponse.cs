/*
 * JSON reply to add-in configuration. The result is written as a camel-case string, such as
 * success or alreadyConfigured.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using NormeVik.Core.Enums;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.ConfigureAddin
{
    [JsonObject]
    public class ConfigureAddinResponse : Serialization<ConfigureAddinResponse>
    {
        [JsonProperty("result")]
        public ConfigureAddinResult Result { get; set; }
    }
}
