// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.DeviceInformation (Windows only), used by 028_DraneVo.
// Windows' device enumeration is not here, so no device is found.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public EnclosureLocation EnclosureLocation { get; set; }

        public static Task<DeviceInformationCollection> FindAllAsync(DeviceClass deviceClass) =>
            Task.FromResult(new DeviceInformationCollection(new List<DeviceInformation>()));

        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter) =>
            Task.FromResult(new DeviceInformationCollection(new List<DeviceInformation>()));

        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties) =>
            Task.FromResult(new DeviceInformationCollection(new List<DeviceInformation>()));
    }
}
