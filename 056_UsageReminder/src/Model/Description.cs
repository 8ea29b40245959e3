/*
 * Same language-tagged text shape as Confirmation, with "lang" and "Text" keys.
 */
using Newtonsoft.Json;

namespace UsageReminder.Model
{
    public sealed class Description
    {
        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty]
        public string Text { get; set; }
    }
}
