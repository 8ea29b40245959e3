/*
 * Sends new category settings for one app. It has the same appId attribute and CategoryList of
 * Category elements as the get response, but each item carries only an id and a setting value.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// Messaging preference data structure utilized to set the global message preference service.
    /// </summary>
    [XmlRoot(ElementName = "MessagingPreferenceSetRequest", Namespace = null)]
    public sealed class MessagingPreferenceSetRequest : Serialization<MessagingPreferenceSetRequest>
    {
        [XmlAttribute("appId")]
        [JsonProperty("appId")]
        public string AppId { get; set; }

        [XmlArray("CategoryList", ElementName = "CategoryList")]
        [XmlArrayItem(ElementName = "Category")]
        [JsonProperty("categoryList")]
        public CategorySetPreference[] CategoryList { get; set; }
    }
}
