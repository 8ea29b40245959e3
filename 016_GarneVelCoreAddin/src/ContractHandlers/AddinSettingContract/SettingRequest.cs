using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.AddinSettingContract
{
    /// <summary>
    /// Payload of the GarneVel.AddinSetting commands: the table (usually the calling add-in's
    /// name), and the key and value where the command uses them.
    /// </summary>
    public class SettingRequest : Serialization<SettingRequest>
    {
        [JsonProperty("table")] public string Table { get; set; }

        [JsonProperty("key")] public string Key { get; set; }

        [JsonProperty("value")] public string Value { get; set; }
    }
}
