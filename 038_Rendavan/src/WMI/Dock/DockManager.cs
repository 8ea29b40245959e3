/*
 * Record of a dock firmware update, keyed by InstanceID; every field is a string, so CreateClass
 * maps each one to a WMI string property.
 */
using System;

namespace Rendavan.WMI.Dock
{
    [Serializable]
    public class DockManager
    {
        [Key]
        public string InstanceID { get; set; }
        public string DockId { get; set; }
        public string ErrorCode { get; set; }
        public string FWUpdateDate { get; set; }
        public string MACAddress { get; set; }
        public string MachineType { get; set; }
        public string NewVersion { get; set; }
        public string OldVersion { get; set; }
        public string SerialNumber { get; set; }
        public string UpdateStatus { get; set; }
    }
}
