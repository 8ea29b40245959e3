using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Model
{
    /// <summary>
    /// The claims of a CMS digest token once decoded: the messages it delivers.
    /// </summary>
    public class CmsDigestPayload : Serialization<CmsDigestPayload>
    {
        [JsonProperty("messages")]
        public Message[] Messages { get; set; }
    }
}
