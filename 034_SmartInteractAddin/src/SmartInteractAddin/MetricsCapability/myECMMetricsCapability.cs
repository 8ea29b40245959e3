/*
 * Capability-metrics shapes. The list serializes to JSON under "CapabilityList"; each item is
 * "key"/"value" in JSON, or an XML Capability element with a key attribute and the value as its
 * text.
 */
using System.Collections.Generic;
using System.Xml;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace SmartInteractAddin.MetricsCapability
{
    [XmlRoot(ElementName = "Capability")]
    public sealed class Capability
    {
        /// <summary>
        /// Both strings start empty, so an item never given values serializes empty strings, not
        /// nulls.
        /// </summary>
        public Capability()
        {
            Key = string.Empty;
            Value = string.Empty;
        }

        [JsonProperty("key"), XmlAttribute("key")]
        public string Key { get; set; }

        [JsonProperty("value"), XmlText]
        public string Value { get; set; }
    }

    public class MetricsCapabilityList : Serialization<MetricsCapabilityList>
    {
        [JsonProperty("CapabilityList")]
        public List<SmartInteractAddin.MetricsCapability.Capability> CapabilityList { get; set; } = new List<SmartInteractAddin.MetricsCapability.Capability>();
    }
}
