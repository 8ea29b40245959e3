/*
 * Pair of string maps, one labelled approach and one labelled leave, kept in the original JSON key
 * casing.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class HPDDistanceDefiniation : Serialization<HPDDistanceDefiniation>
    {
        public HPDDistanceDefiniation()
        {
            // Both maps start empty, so a payload missing either key still gives a usable
            // dictionary.
            approach = new Dictionary<string, string>();
            leave = new Dictionary<string, string>();
        }

        [JsonProperty("approach")]
        public Dictionary<string, string> approach { get; set; }

        [JsonProperty("leave")]
        public Dictionary<string, string> leave { get; set; }
    }
}
