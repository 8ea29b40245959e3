/*
 * Asks for the states of the listed AdaptiveMode values, with includePowerMode saying whether
 * power mode should be included; a V2 type of the same name takes scenarios instead.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes
{
    public sealed class GetStatesRequest : Serialization<GetStatesRequest>
    {
        [JsonProperty("modes")]
        public IEnumerable<AdaptiveMode> Modes { get; set; }

        [JsonProperty("includePowerMode")]
        public bool IncludePowerMode { get; set; }
    }
}
