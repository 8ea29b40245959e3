/*
 * JSON payload carrying a log Message and its Type, both strings under matching property names.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.PayloadTypes
{
    public class WidgetLogPayload: Serialization<WidgetLogPayload>
    {
        [JsonProperty(PropertyName = "Message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "Type")]
        public string Type { get; set; }
    }
}
