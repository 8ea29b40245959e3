using Newtonsoft.Json;

namespace GenericMessagingAddin.Model
{
    /// <summary>Holds the signed token (a JWT) of a CMS digest.</summary>
    public class CmsDigestMetadata
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
