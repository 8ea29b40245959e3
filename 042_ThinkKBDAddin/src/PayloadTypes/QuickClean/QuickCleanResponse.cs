using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes.QuickClean
{
    /// <summary>
    /// The payload of every Quick Clean command; each command fills only its own field.
    /// </summary>
    public class QuickCleanResponse
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSupport { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsLocked { get; set; }

        /// <summary>Seconds left of the lock, 0 when unlocked.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TimeRemaining { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Result { get; set; }
    }
}
