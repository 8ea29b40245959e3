/*
 * Holds a JSON reply whose data, success and errors fields map by name, with success kept as text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VPPWrapper
{
    public class FetchOtpResponse
    {
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("success")]
        public string Success { get; set; }

        [JsonProperty("errors")]
        public List<string> Errors { get; set; }
    }
}
