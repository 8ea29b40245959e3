using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Model
{
    /// <summary>
    /// A CMS digest file as it is stored in Msgs\Digest: the signed token that carries the
    /// messages, and the issuer and audience it must be checked against.
    /// </summary>
    public class CmsMessageDigest : Serialization<CmsMessageDigest>
    {
        [JsonProperty("payload")]
        public CmsDigestEnvelope Payload { get; set; }
    }
}
