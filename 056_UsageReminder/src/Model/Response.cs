using Newtonsoft.Json;

namespace UsageReminder.Model
{
    /// <summary>
    /// Response json format
    /// </summary>
    /// <example>
    /// <code>
    /// <![CDATA[
    /// {
    ///     "Response": {
    ///         "type":"",
    ///         "percentage":"",
    ///         "errorcode":"",
    ///         "errordesc":"",
    ///         "payload":""
    ///     }
    /// }
    /// ]]>
    /// </code>
    /// </example>
    /// <seealso cref="IM Contracts Detailed Design"/>
    [JsonObject("response")]
    public class Response : Serialization<Response>
    {
        [JsonProperty("type")]
        public ResponseType Type { get; set; }

        /// <summary>
        /// will be deprecated
        /// only being used for SUPlugin in the time being
        /// new contracts needed in the future if backend required to handle
        /// </summary>
        [System.Obsolete("Percentage is deprecated, Only for SUPlugin in the time being.")]
        [JsonProperty("percentage")]
        public int Percentage { get; set; }

        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errordesc")]
        public string ErrorDesc { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
