/*
 * Reports auto mode under "auto" and the current scenario as a plain int, not as a SmartScenario
 * value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public sealed class SmartScenarioStatus : Serialization<SmartScenarioStatus>
    {
        [JsonProperty("auto")]
        public bool AutoMode { get; set; }

        [JsonProperty("scenario")]
        public int Scenario { get; set; }
    }
}
