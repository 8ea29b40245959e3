/*
 * Maps each SmartModesFeature to an on/off bool under "configuration", the same inner shape that
 * ModeStates uses for each mode.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes.V2
{
    public class ScenarioConfiguration : Serialization<ScenarioConfiguration>
    {
        [JsonProperty(PropertyName = "configuration")]
        public Dictionary<SmartModesFeature, bool> Configuration { get; set; }
    }
}
