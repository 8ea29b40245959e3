/*
 * JSON reply for Get-Capability; the capability list is written under the property name
 * "CapabilityList".
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Spectrum.Contract;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evritra.VantageService.Utilities.LogUtil;

namespace PelvaTia.PayloadTypes.Spectrum
{
    public class CapabilityResponsePayload : Serialization<CapabilityResponsePayload>
    {
        [JsonProperty("CapabilityList")]
        public CapabilityList List { get; set; }
    }
}
