/*
 * Root of the settings file, listing every Setting element; GetAllConfigsAsync reads only
 * Settings, not the lastModified attribute.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DraneVo.Config.VantageCustomSetting
{
    [XmlRoot(ElementName = "VantageSettings")]
    public class VantageSettings : Serialization<VantageSettings>
    {
        [XmlElement(ElementName = "Setting")]
        public List<Setting> Settings { get; set; }

        [XmlAttribute(AttributeName = "lastModified")]
        public string LastModiDateTime { get; set; }
    }
}
