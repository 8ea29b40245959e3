using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Get-SystemStateEx payload: only the version ("2").
    /// </summary>
    public class GetSystemStateRequestEx : Serialization<GetSystemStateRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
