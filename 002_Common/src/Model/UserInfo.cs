using Newtonsoft.Json;

namespace Common.Model
{
    /// <summary>
    /// The user block of an upload envelope: the anonymous per-user id and the account id; both
    /// stay unset when the event asks for its personal data to be trimmed.
    /// </summary>
    internal class UserInfo
    {
        [JsonProperty(PropertyName = "user_id", NullValueHandling = NullValueHandling.Ignore)]
        public string UserID { get; set; }

        [JsonProperty(PropertyName = "evritra_id", NullValueHandling = NullValueHandling.Ignore)]
        public string EvritraID { get; set; }
    }
}
