/*
 * JSON shape with two string-to-string maps under the keys "approach" and "leave". Both are
 * created empty in the constructor, so a new instance never holds null maps.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Model.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class HPDDistanceDefiniation : Serialization<HPDDistanceDefiniation> {
        [JsonProperty(PropertyName = "approach")]
        public Dictionary<string,string> approach { get; set; }

        [JsonProperty(PropertyName = "leave")]
        public Dictionary<string, string> leave { get; set; }

        public HPDDistanceDefiniation()
        {
            approach = new Dictionary<string, string>();
            leave = new Dictionary<string, string>();
        }
    }


}
