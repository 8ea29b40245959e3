using Newtonsoft.Json;

namespace UsageReminder.Model
{
    /// <summary>
    /// Request json format
    /// </summary>
    /// <example>
    /// <code>
    /// <![CDATA[
    /// {
    ///     "Request": {
    ///         "version": "1.1.0.3", 
    ///         "contract": "AreYouToSeeGPlus", 
    ///         "command": "Invoke", 
    ///         "payload": "{}"
    ///     }
    /// }
    /// ]]>
    /// </code>
    /// </example>
    /// <seealso cref="IM Contracts Detailed Design"/>
    [JsonObject("request")]
    public class Request : Serialization<Request>
    {
        [JsonProperty("contract")]
        public string Contract { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
