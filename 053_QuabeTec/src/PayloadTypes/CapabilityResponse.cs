using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.PayloadTypes
{
    public class CapabilityResponse: Serialization<CapabilityResponse>
    {
        public CapabilityResponse()
        {
            // Defaults mean "unavailable"; -1 marks a mode that was never set.
            IsAvailable = false;
            SupportMode = -1;
        }

        /// <summary>
        /// if capability supported, always be true.
        /// </summary>
        [JsonProperty(PropertyName = "IsAvailable")]
        public bool IsAvailable { get; set; }
        /// <summary>
        /// capability mode supported, always be 0.
        /// </summary>
        [JsonProperty(PropertyName = "SupportMode")]
        public int SupportMode { get; set; }
        /// <summary>
        /// Addin version
        /// </summary>
        [JsonProperty(PropertyName = "AddinVersion")]
        public string AddinVersion { get; set; }
        /// <summary>
        /// if AMO entry.
        /// </summary>
        [JsonProperty(PropertyName = "IsAMO")]
        public bool IsAMO { get; set; }
    }
}
