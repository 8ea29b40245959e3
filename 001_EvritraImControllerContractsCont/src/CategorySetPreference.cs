using System.Xml.Serialization;

using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// This object is utilized to set a message category to one of three states.
    /// </summary>
    public sealed class CategorySetPreference : Serialization<CategorySetPreference>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CategorySetPreference() { }

        /// <summary>
        /// This is the category id. 
        /// </summary>
        [XmlAttribute("id")]
        [JsonProperty("id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// This is the enumerated setting value. This specifies one of three states.
        /// </summary>
        [XmlAttribute("settingValue")]
        [JsonProperty("settingValue")]
        public Preference Value { get; set; }
    }
}
