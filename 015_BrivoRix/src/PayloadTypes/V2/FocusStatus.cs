/*
 * Reports whether focus is running as a single "running" flag, which is always written.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class FocusStatus : Serialization<FocusStatus>
    {
        [JsonProperty("running")]
        public bool Running { get; set; }
    }
}
