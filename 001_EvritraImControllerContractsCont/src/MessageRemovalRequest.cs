/*
 * Describes a request to remove a message, with a type string alongside the id, app and requesting
 * component, all as XML attributes or JSON fields.
 */
using System;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// The root element is named MessageQueueRequest, so in XML only the type handed to the
    /// deserializer tells a removal apart from a queue request.
    /// </summary>
    [XmlRoot(ElementName = "MessageQueueRequest", Namespace = null)]
    public sealed class MessageRemovalRequest : Serialization<MessageRemovalRequest>
    {
        [XmlAttribute("id")]
        [JsonProperty("id")]
        public string Id { get; set; }
        [XmlAttribute("type")]
        [JsonProperty("type")]
        public string Type { get; set; }
        [XmlAttribute("associatedApp")]
        [JsonProperty("associatedApp")]
        public string AssociatedApp { get; set; }
        [XmlAttribute("requestingComponent")]
        [JsonProperty("requestingComponent")]
        public string RequestingComponent { get; set; }
    }
}
