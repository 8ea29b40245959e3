/*
 * Describes one If element of the settings file: each attribute is a condition on one device
 * property, and the element text is the value used when all conditions hold. Absent attributes
 * deserialize as null and place no condition. VantageCustomConfig also fills the same class with
 * the machine's own properties. FilterProcessor compares a parsed If against that instance field
 * by field.
 */
using System;
using System.Xml.Serialization;

namespace DraneVo.Config.VantageCustomSetting
{
    [XmlRoot(ElementName = "If")]
    public class Filter
    {
        /// <summary>
        /// An attribute value may start with an operator name such as neq, in or match, optionally
        /// wrapping its operand in parentheses; plain text means a case-insensitive equality test.
        /// </summary>
        [XmlAttribute(AttributeName = "manufacturer")]
        public string Manufacturer { get; set; }

        [XmlAttribute(AttributeName = "biosVersion")]
        public string BiosVersion { get; set; }

        [XmlAttribute(AttributeName = "biosDate")]
        public string BiosDate { get; set; }

        [XmlAttribute(AttributeName = "ecVersion")]
        public string EcVersion { get; set; }

        [XmlAttribute(AttributeName = "family")]
        public string Family { get; set; }

        [XmlAttribute(AttributeName = "sku")]
        public string Sku { get; set; }

        [XmlAttribute(AttributeName = "enclosureType")]
        public string EnclosureType { get; set; }

        [XmlAttribute(AttributeName = "mtm")]
        public string Mtm { get; set; }

        [XmlAttribute(AttributeName = "mt")]
        public string Mt { get; set; }

        [XmlAttribute(AttributeName = "brand")]
        public string Brand { get; set; }

        [XmlAttribute(AttributeName = "subBrand")]
        public string SubBrand { get; set; }

        [XmlAttribute(AttributeName = "serialNumber")]
        public string SerialNumber { get; set; }

        [XmlAttribute(AttributeName = "osName")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "osVersion")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "bitness")]
        public string Bitness { get; set; }

        [XmlAttribute(AttributeName = "geo")]
        public string Geo { get; set; }

        [XmlAttribute(AttributeName = "locale")]
        public string Locale { get; set; }

        [XmlAttribute(AttributeName = "isSMode")]
        public string IsSMode { get; set; }

        /// <summary>
        /// is arm cpu architecture [true/false]
        /// </summary>
        [XmlAttribute(AttributeName = "isArm")]
        public string IsArm { get; set; }

        /// <summary>
        /// Returned trimmed by Process when the filter matches; a null Value makes the filter count
        /// as unmatched.
        /// </summary>
        [XmlText()]
        public string Value { get; set; }

        /// <summary>
        /// Processes Filter, compares attributes values from Filter  with device info
        ///  if compared values are equal, returns  <see cref="Value"/>, otherwise returns  null
        /// </summary>
        /// <returns>returns  <see cref="Value"/> if compared values are equal, otherwise returns  null</returns>
        public string Process()
        {
            return FilterProcessor.Process(this);
        }
    }
}
