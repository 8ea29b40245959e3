using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Enable-SystemStateEx payload: only the version ("2").
    /// </summary>
    public class EnableSystemStateRequestEx : Serialization<EnableSystemStateRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
