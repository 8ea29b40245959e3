using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// Dismiss-Message payload: the toastDialogId that Trigger-Message returned.
    /// </summary>
    [XmlRoot(ElementName = "DismissMessageRequest", Namespace = null)]
    public sealed class DismissMessageRequest : Serialization<DismissMessageRequest>
    {
        [XmlAttribute("toastDialogId")]
        [JsonProperty("toastDialogId")]
        public string ToastDialogId { get; set; }
    }
}
