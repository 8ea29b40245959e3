/*
 * One timestamped message recorded by a test, with its text content and a type string.
 */
using Newtonsoft.Json;
using System;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class LogHistoryMessage
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
