/*
 * Same shape as the V1 GetStatesRequest, but lists SmartScenario values under "scenarios"; the
 * namespace decides which of the two a caller gets.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes.V2
{
    public sealed class GetStatesRequest : Serialization<GetStatesRequest>
    {
        [JsonProperty("scenarios")]
        public IEnumerable<SmartScenario> Scenarios { get; set; }

        [JsonProperty("includePowerMode")]
        public bool IncludePowerMode { get; set; }
    }
}
