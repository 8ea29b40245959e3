using System;

namespace GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation
{
    public class MachineInformation
    {
        public string Family { get; set; }
        public string SerialNumber { get; set; }
        public string Locale { get; set; }
        public string CountryCode { get; set; }
        public DateTimeOffset FirstRunDate { get; set; }
    }
}
