/*
 * Request body holding a single "enable" flag, which is always written because a bool cannot be
 * null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public sealed class EnableModeRequest : Serialization<EnableModeRequest>
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }
}
