/*
 * Pairs a scenario with its configuration; because ScenarioConfiguration has its own key, the JSON
 * nests twice: {"scenario":...,"configuration":{"configuration":{...}}}.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class SetConfigurationRequest : Serialization<SetConfigurationRequest>
    {
        [JsonProperty("scenario")]
        public SmartScenario Scenario { get; set; }

        [JsonProperty("configuration")]
        public ScenarioConfiguration Configuration { get; set; }
    }
}
