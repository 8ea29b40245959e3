/*
 * Request carrying two optional PowerMode values; with no attribute-level null setting, how nulls
 * are written follows the serializer settings.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.ContractHandlers.Eco;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public sealed class SetPowerModeRequest : Serialization<SetPowerModeRequest>
    {
        [JsonProperty("powerMode")]
        public PowerMode? PowerMode { get; set; }

        [JsonProperty("dispatcherMode")]
        public PowerMode? DispatcherMode { get; set; }
    }
}
