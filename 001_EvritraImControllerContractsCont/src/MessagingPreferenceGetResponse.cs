/*
 * Wraps one app's preferences for return: a single AppPreference child element holding the app id
 * and a CategoryList of Category elements, each a CategoryGetPreference with its own attributes.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// Messaging preference data structure as returned from the message routing service
    /// </summary>
    [XmlRoot(ElementName = "MessagingPreferenceGetResponse", Namespace = null)]
    public sealed class MessagingPreferenceGetResponse : Serialization<MessagingPreferenceGetResponse>
    {
        [XmlElement(ElementName = "AppPreference")]
        [JsonProperty("appPreference")]
        public ApplicationPreference AppPreference { get; set; }
    }

    /// <summary>
    /// This root name applies only when the type is serialized on its own. Nested in the response,
    /// the element is named AppPreference instead.
    /// </summary>
    [XmlRoot(ElementName = "ApplicationPreference", Namespace = null)]
    public sealed class ApplicationPreference : Serialization<ApplicationPreference>
    {
        [XmlAttribute("appId")]
        [JsonProperty("appId")]
        public string AppId { get; set; }
        [XmlArray("CategoryList", ElementName = "CategoryList")]
        [XmlArrayItem(ElementName = "Category")]
        [JsonProperty("categoryList")]
        public CategoryGetPreference[] CategoryList { get; set; }
    }
}
