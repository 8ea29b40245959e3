/*
 * Describes a message to queue for one app, as XML or JSON: its id, the requesting component, a
 * file location and a list of key and value substitutions. The scalar values are attributes of the
 * root element, and the substitutions are child elements.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    [XmlRoot(ElementName = "MessageQueueRequest", Namespace = null)]
    public sealed class MessageQueueRequest : Serialization<MessageQueueRequest>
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
        /// <summary>
        /// Each item is written as a Substitution element inside one Resources wrapper, with key
        /// and value as attributes. When the array is null, the XML serializer writes no wrapper at
        /// all.
        /// </summary>
        [XmlArray("Resources", ElementName = "Resources")]
        [XmlArrayItem(ElementName = "Substitution")]
        [JsonProperty("resources")]
        public Substitution[] Resources { get; set; }
    }

    public sealed class Substitution : Serialization<Substitution>
    {
        [XmlAttribute("key")]
        [JsonProperty("key")]
        public string Key { get; set; }
        [XmlAttribute("value")]
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
