// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.DeviceInformationCollection (Windows only), used by 028_DraneVo.
// 
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        public DeviceInformationCollection(IList<DeviceInformation> devices) : base(devices) { }
    }
}
