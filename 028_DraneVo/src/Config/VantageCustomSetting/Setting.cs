/*
 * One Setting element: a key, a Default value, and zero or more If filters tried in file order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DraneVo.Config.VantageCustomSetting
{
    [XmlRoot(ElementName = "Setting")]
    public class Setting
    {
        [XmlElement(ElementName = "Default")]
        public string DefaultValue { get; set; }

        [XmlElement(ElementName = "If")]
        public List<Filter> Filters { get; set; }

        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }
    }
}
