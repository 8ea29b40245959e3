/*
 * Wire shape for a response whose `result` field can hold any JSON value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartInteractAddin.PayloadTypes.Hypothesis
{
    /// <summary>
    /// Newtonsoft turns an object-valued `result` into a JToken, and a scalar into a primitive such
    /// as long, string or bool.
    /// </summary>
    public class DevFilterResponse : Serialization<DevFilterResponse>
    {
        [JsonProperty("result")]
        public object Result { get; set; }
    }
}
