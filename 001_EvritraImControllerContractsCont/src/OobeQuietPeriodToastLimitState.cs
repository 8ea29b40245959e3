using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// Payload of Get- and Set-OobeQuietPeriodToastLimitState: the request names the app (and,
    /// for Set, the wanted state); the Get answer adds whether the app is supported.
    /// </summary>
    [XmlRoot(ElementName = "OobeQuietPeriodToastLimitState", Namespace = null)]
    public sealed class OobeQuietPeriodToastLimitState : Serialization<OobeQuietPeriodToastLimitState>
    {
        [XmlAttribute("appId")]
        [JsonProperty("appId")]
        public string AppId { get; set; }
        [XmlAttribute("enabled")]
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
        [XmlAttribute("isSupported")]
        [JsonProperty("isSupported")]
        public bool IsSupported { get; set; }
    }
}
