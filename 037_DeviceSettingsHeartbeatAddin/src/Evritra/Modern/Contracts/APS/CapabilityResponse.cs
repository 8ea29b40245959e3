/*
 * Gives XML and JSON shapes for the capability query result, a list of key/value Capability items
 * wrapped in a CapabilityList element, and a CommonResponse that carries an error code as a string
 * attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.Modern.Contracts.Battery.Common;

using Newtonsoft.Json;


namespace Evritra.Modern.Contracts.APS
{
    public class CapabilityResponse
    {
        [JsonProperty("CapabilityList")]
        [XmlArray("CapabilityList")]
        [XmlArrayItem("Capability", typeof(Capability))]
        public List<Capability> CapabilityList { get; set; }

        public CapabilityResponse()
        {
            CapabilityList = new List<Capability>();
        }

    }
        
    public class Capability
    {
        [JsonProperty("key")]
        [XmlAttribute("key")]
        public string Key { get; set; }
        [JsonProperty("value")]
        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// Defaults give an empty key and the value "False".
        /// </summary>
        public Capability()
        {
            Key = string.Empty;
            Value = false.ToString();
        }
    }

    public class CommonResponse
    {
        [JsonProperty("ErrorCode")]
        [XmlAttribute("ErrorCode")]
        public string Value { get; set; }
    }
}
