/*
 * Json.NET shape for a confirmation message tagged with a language code; the bare attribute keeps
 * "Text" as its key.
 */
using Newtonsoft.Json;

namespace UsageReminder.Model
{
    /// <summary>
    /// confirmation message
    /// </summary>
    public class Confirmation
    {
        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty]
        public string Text { get; set; }
    }
}
