/*
 * Defines the types XmlSerializer maps to a DispatcherConfigs document: a DefaultOn list of MTCode
 * strings and repeated Feature elements. Each Feature has a Name, an SEPlugin flag and its
 * ChildFeatureConfigs entries. Lookups find the feature or child entry for a given path and key.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using SmartScenarioAddin;

using System.Linq;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Addin;
using System;
using SmartScenarioAddin.PayloadTypes;
using Newtonsoft.Json;

namespace SmartScenarioAddin
{
    [XmlRoot("DispatcherConfigs")]
    public class DispatcherConfigs
    {
        [XmlArray("DefaultOn"), XmlArrayItem("MTCode")]
        public List<string> DefaultOnMTCodes { get; set; }

        [XmlElement("Feature")]
        public List<FeatureConfig> Features { get; set; } = new List<FeatureConfig>();

        /// <summary>
        /// Scans features in document order and returns the first whose child list holds an entry
        /// with this key and the same path ignoring case, or null if none does. For example, path
        /// "hkcu\a" matches "HKCU\A", but key "Mode" does not match "mode".
        /// </summary>
        public FeatureConfig GetFeatureConfigByInfo(string path,string key)
        {
            FeatureConfig f=null;
            foreach(var feature in Features)
            {
                var match = feature.ChildFeatureList.FirstOrDefault(p => p.Path.ToUpper() == path.ToUpper() && p.Key == key);
                if (match != null)
                {
                    f = feature;
                    break;
                }
            }
            return f;
        }
    }

    public class FeatureConfig
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("SEPlugin")]
        public bool SEPlugin { get; set; }

        [XmlElement("ChildFeatureConfigs")]
        public List<ChildFeatureConfigs> ChildFeatureList { get; set; }

        public ChildFeatureConfigs GetChildFeatureConfigs(string path, string key)
        {
            // Uses the same matching rule as above, but within one feature, and returns the child
            // entry itself.
            return ChildFeatureList.FirstOrDefault(p => p.Path.ToUpper() == path.ToUpper() && p.Key == key);
        }
    }

    public class SetValueMap
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlElement("SetCommond")]
        public string SetCommond { get; set; }

        [XmlElement("SetParams")]
        public string SetParams { get; set; }

        [XmlAttribute("VValue")]
        public string VValue { get; set; }

    }

    public class KVPair
    {
        [XmlAttribute("K")]
        public string K { get; set; }

        [XmlAttribute("V")]
        public string V { get; set; }

    }



}
