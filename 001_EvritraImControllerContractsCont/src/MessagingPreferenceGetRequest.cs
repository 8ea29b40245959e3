/*
 * Asks for the messaging preferences of one app in a given language. Both values are XML
 * attributes or JSON fields, and the XML serializer leaves out either one when it is null.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    [XmlRoot(ElementName = "MessagingPreferenceGetRequest", Namespace = null)]
    public sealed class MessagingPreferenceGetRequest : Serialization<MessagingPreferenceGetRequest>
    {
        [XmlAttribute("appId")]
        [JsonProperty("appId")]
        public string AppId { get; set; }
        [XmlAttribute("lang")]
        [JsonProperty("lang")]
        public string Lang { get; set; }
    }
}
