using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    /// <summary>
    /// The machine this service runs on.
    /// </summary>
    public static class Device
    {
        public static RegistryHelper Registry { get; } = new RegistryHelper();

        public static ISmbInfo Smbios { get; } = new SmbInfo(Registry);

        public static IWindowsInfo Os { get; } = new WindowsInfo(Registry);

        public static DeviceTag Tag { get; } = new DeviceTag();

        public static ProcessorInfo Processor { get; } = new ProcessorInfo();
    }
}
