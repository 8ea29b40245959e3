/*
 * Two machine-description shapes: MachineInformation carries a serial number, while
 * MachineInformationPut drops it for an integer id and otherwise repeats the same string fields.
 */
namespace VPPComponent
{
    public class MachineInformation
    {        
        public string biosName { get; set; }
        public string biosVersion { get; set; }        
        public string machineTypeModel { get; set; }
        public string modelName { get; set; }
        public string operatingSystemName { get; set; }
        public string operatingSystemVersion { get; set; }
        public string serialNumber { get; set; }
    }

    public class MachineInformationPut
    {
        public string biosName { get; set; }
        public string biosVersion { get; set; }
        /// <summary>
        /// The integer id takes the place that serialNumber has in MachineInformation.
        /// </summary>
        public int id { get; set; }
        public string machineTypeModel { get; set; }
        public string modelName { get; set; }
        public string operatingSystemName { get; set; }
        public string operatingSystemVersion { get; set; }
    }
}
