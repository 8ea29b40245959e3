using Newtonsoft.Json;

namespace GenericMessagingAddin.Model
{
    /// <summary>The signed part of a CMS digest and who it is from and for.</summary>
    public class CmsDigestEnvelope
    {
        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        [JsonProperty("audience")]
        public string Audience { get; set; }

        [JsonProperty("metadata")]
        public CmsDigestMetadata Metadata { get; set; }
    }
}
