using System;
using GarneVel.CoreAddin.PayloadTypes.DeviceInfo;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.DeviceInfo.Contract;

namespace GarneVel.CoreAddin.ContractHandlers.DeviceInfo.CommandHandlers
{
    /// <summary>
    /// Gathers the device's BIOS (SMBIOS), processor and Windows facts into one MachineInfo.
    /// </summary>
    public static class MachineInfoCommand
    {
        private const string BiosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
        private const string CpuKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0";

        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var smbios = Device.Smbios;
            var machineInfo = new PayloadTypes.DeviceInfo.MachineInfo
            {
                DeviceId = smbios.EvritraDeviceId,
                IsGaming = (smbios.Family ?? string.Empty).IndexOf("Legion", StringComparison.OrdinalIgnoreCase) >= 0,
                Bios = new PayloadTypes.DeviceInfo.BiosInfo
                {
                    Manufacturer = smbios.Manufacturer,
                    BiosVersion = smbios.BiosVersion,
                    BiosDate = Device.Registry.QueryValue(BiosKey, "BIOSReleaseDate"),
                    Family = smbios.Family,
                    Sku = Device.Registry.QueryValue(BiosKey, "SystemSKU"),
                    EnclosureType = smbios.EvritraEnclosureType.ToString(),
                    Mtm = smbios.Mtm,
                    Mt = smbios.Mt,
                    Brand = smbios.Brand.ToString(),
                    SubBrand = smbios.SubBrand,
                    SerialNumber = smbios.EvritraSerialNumber,
                },
                Cpu = new CpuInfo
                {
                    Name = Device.Registry.QueryValue(CpuKey, "ProcessorNameString")?.Trim(),
                    Vendor = Device.Registry.QueryValue(CpuKey, "VendorIdentifier"),
                    AddressWidth = Environment.Is64BitOperatingSystem ? "64" : "32",
                },
                Os = new OperatingSystemInfo
                {
                    Sku = Device.Os.OsSku,
                    Name = Device.Os.OsName,
                    Version = Device.Os.OsFullVersion,
                    Bitness = Environment.Is64BitOperatingSystem ? "64" : "32",
                    Geo = Device.Os.CurrentGeo,
                    Locale = Device.Os.CurrentLocale,
                    IsSmode = Device.Os.IsSMode,
                },
                DeviceSpec = new DeviceSpecInfo
                {
                    DeviceName = Environment.MachineName,
                    DeviceId = smbios.EvritraDeviceId,
                    ProductId = smbios.Mtm,
                },
            };
            return new Response { ErrorCode = 0, Payload = machineInfo.ToJson() };
        }
    }
}
