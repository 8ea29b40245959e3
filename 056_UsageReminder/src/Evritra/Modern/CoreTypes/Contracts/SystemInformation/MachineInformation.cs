using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Contracts.SystemInformation
{
    /// <summary>
    /// The machine facts kept in the shared MachineInformation.xml.
    /// </summary>
    [XmlRoot("MachineInformation")]
    public class MachineInformation
    {
        public string SerialNumber { get; set; }

        public string CountryCode { get; set; }

        public string Locale { get; set; }
    }
}
