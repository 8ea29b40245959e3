/*
 * One key/value pair, the unit of every setting list here. In XML the key is the key attribute and
 * the value is the element text; in JSON the names are key and value.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    [XmlRoot(ElementName = "Setting")]
    public sealed class Setting
    {
        /// <summary>
        /// Both start as empty strings, so a Setting built with only Key set has an empty Value,
        /// not null.
        /// </summary>
        public Setting()
        {
            Key = string.Empty;
            Value = string.Empty;
        }

        [JsonProperty("key")]
        [XmlAttribute("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        [XmlText]
        public string Value { get; set; }
    }
}
