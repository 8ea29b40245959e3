using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// Trigger-Message payload: the fields of MessageQueueRequest plus canPopupAtSameTime, which
    /// asks for the toast to be shown at once beside others.
    /// </summary>
    [XmlRoot(ElementName = "TriggerMessageQueueRequest", Namespace = null)]
    public sealed class TriggerMessageQueueRequest : Serialization<TriggerMessageQueueRequest>
    {
        [XmlAttribute("id")]
        [JsonProperty("id")]
        public string Id { get; set; }
        [XmlAttribute("associatedApp")]
        [JsonProperty("associatedApp")]
        public string AssociatedApp { get; set; }
        [XmlAttribute("requestingComponent")]
        [JsonProperty("requestingComponent")]
        public string RequestingComponent { get; set; }
        [XmlAttribute("fileLocation")]
        [JsonProperty("fileLocation")]
        public string FileLocation { get; set; }
        [XmlArray("Resources", ElementName = "Resources")]
        [XmlArrayItem(ElementName = "Substitution")]
        [JsonProperty("resources")]
        public Substitution[] Resources { get; set; }
        [XmlAttribute("canPopupAtSameTime")]
        [JsonProperty("canPopupAtSameTime")]
        public bool CanPopupAtSameTime { get; set; }
    }
}
