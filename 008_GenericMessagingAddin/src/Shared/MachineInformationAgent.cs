using System;
using Evritra.VantageService.Utilities.DeviceInformation;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation;

namespace GenericMessagingAddin.Shared
{
    /// <summary>
    /// Reads what the messages are matched against from the machine (SMBIOS, Windows' own first
    /// run date, the user's locale and region).
    /// </summary>
    public class MachineInformationAgent : IMachineInformationAgent
    {
        private static readonly Lazy<MachineInformationAgent> Instance = new Lazy<MachineInformationAgent>(() => new MachineInformationAgent());

        private MachineInformationAgent()
        {
        }

        public static MachineInformationAgent GetInstance()
        {
            return Instance.Value;
        }

        public MachineInformation GetSystemInformation()
        {
            return new MachineInformation
            {
                Family = Device.Smbios.Family,
                SerialNumber = Device.Smbios.EvritraSerialNumber,
                Locale = Device.Os.CurrentLocale,
                CountryCode = Device.Os.CurrentGeo,
                FirstRunDate = new DateTimeOffset(Device.Os.FirstRunDate)
            };
        }
    }
}
