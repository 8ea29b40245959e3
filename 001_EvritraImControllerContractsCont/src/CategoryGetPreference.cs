using System.Xml.Serialization;

using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// Messaging preference data structure as returned from the message routing service
    /// </summary>
    public sealed class CategoryGetPreference : Serialization<CategoryGetPreference>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CategoryGetPreference() { }

        /// <summary>
        /// This is the category id. 
        /// </summary>
        [XmlAttribute("id")]
        [JsonProperty("id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// This is the current enumerated setting value. This specifies one of three states.
        /// </summary>
        [XmlAttribute("settingValue")]
        [JsonProperty("settingValue")]
        public Preference Value { get; set; }

        /// <summary>
        /// Whether the category is managed by policy.
        /// </summary>
        [XmlAttribute("isPolicyManaged")]
        [JsonProperty("isPolicyManaged")]
        public bool IsManaged { get; set; }

        /// <summary>
        /// The display name of the category.
        /// </summary>
        [XmlAttribute("displayName")]
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The display description of the category.
        /// </summary>
        [XmlAttribute("displayDescription")]
        [JsonProperty("displayDescription")]
        public string DisplayDescription { get; set; }
    }
}
