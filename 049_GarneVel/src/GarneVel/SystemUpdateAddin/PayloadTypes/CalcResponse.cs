using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// Payload of the device filter's answer to calc HypothesisGroups.
    /// </summary>
    public class CalcResponse : Serialization<CalcResponse>
    {
        [JsonProperty("result")]
        public HypothesisGroups Result { get; set; }
    }
}
