using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.RegEventContract
{
    /// <summary>
    /// Payload of SubscribeRegChange / UnSubscribeRegChange: the key (HKLM\..., HKCU\...), the
    /// value name (empty: the whole key and its subtree) and the registry view.
    /// </summary>
    public class RegSubscribeRequest : Serialization<RegSubscribeRequest>
    {
        [JsonProperty("keyPath")] public string KeyPath { get; set; }

        [JsonProperty("valueName")] public string ValueName { get; set; }

        [JsonProperty("is32BitView")] public bool Is32BitView { get; set; }
    }
}
