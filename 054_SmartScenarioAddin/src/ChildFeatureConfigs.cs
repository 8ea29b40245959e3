using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartScenarioAddin
{
    /// <summary>
    /// One setting of a feature in the dispatcher configuration: the registry value (Path, Key)
    /// that another add-in keeps, the plugin commands that set each of its values, and the
    /// raw-to-saved value pairs (K to V) it is compared by.
    /// </summary>
    public class ChildFeatureConfigs
    {
        [XmlAttribute("Path")]
        public string Path { get; set; }

        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlElement("SetValueMap")]
        public List<SetValueMap> SetValueMaps { get; set; } = new List<SetValueMap>();

        [XmlElement("KVPair")]
        public List<KVPair> ValueMapping { get; set; } = new List<KVPair>();
    }
}
