using Newtonsoft.Json;

namespace NormeVik.Core.Responses
{
    /// <summary>
    /// Payload of Get-EstimatedTime: the estimated scan duration.
    /// </summary>
    [JsonObject]
    public class EstimatedTimeResponse
    {
        [JsonProperty("hours")]
        public int Hours { get; set; }

        [JsonProperty("minutes")]
        public int Minutes { get; set; }

        [JsonProperty("seconds")]
        public int Seconds { get; set; }

        [JsonProperty("totalMilliseconds")]
        public int TotalMilliseconds { get; set; }
    }
}
