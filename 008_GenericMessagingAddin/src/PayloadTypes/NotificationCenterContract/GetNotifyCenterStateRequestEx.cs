using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Get-StateEx payload: only the version ("2").
    /// </summary>
    public class GetNotifyCenterStateRequestEx : Serialization<GetNotifyCenterStateRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
