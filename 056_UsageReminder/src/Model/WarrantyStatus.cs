/*
 * XmlSerializer classes for the warranty XML: root "wiOutputForm" holds one "warrantyInfo", which
 * holds "serviceInfo", "machineInfo" and an "upmaList" of "upma" items. The lower-case property
 * names mirror the element names. Dates such as warstart stay strings and are not parsed here.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UsageReminder.Model
{
    [XmlRoot("wiOutputForm")]
    public class WarrantyStatus
    {
        [XmlElement("warrantyInfo", typeof(WarrantyInformation))]
        public WarrantyInformation warrantyInfo { get; set; }
    }

    [XmlRoot("warrantyInfo")]
    public class WarrantyInformation
    {
        [XmlElement("serviceInfo", typeof(ServiceInformation))]
        public ServiceInformation serviceInfo { get; set; }

        [XmlElement("machineInfo", typeof(MachineInformation))]
        public MachineInformation machineInfo { get; set; }

        /// <summary>
        /// XmlArray plus XmlArrayItem expect a wrapper "upmaList" element around repeated "upma"
        /// children, not bare "upma" siblings.
        /// </summary>
        [XmlArray("upmaList")]
        [XmlArrayItem("upma", typeof(ExtendedServiceAdditionInformation))]
        public List<ExtendedServiceAdditionInformation> upmaList { get; set; }
    }

    [XmlRoot("serviceInfo")]
    public class ServiceInformation
    {
        [XmlElement("sdf")]
        public string sdf { get; set; }

        [XmlElement("warstart")]
        public string warstart { get; set; }

        [XmlElement("wed")]
        public string wed { get; set; }
    }
    [XmlRoot("machineInfo")]

    public class MachineInformation
    {
        [XmlElement("serial")]
        public string serial { get; set; }

        [XmlElement("model")]
        public string model { get; set; }

        [XmlElement("type")]
        public string type { get; set; }

        [XmlElement("locale")]
        public string locale { get; set; }
    }
}
