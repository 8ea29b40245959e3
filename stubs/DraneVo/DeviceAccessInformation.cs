// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.DeviceAccessInformation (Windows only), used by 028_DraneVo.
// No device access policy exists here: access never changes.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceAccessInformation
    {
        public DeviceAccessStatus CurrentStatus => DeviceAccessStatus.Allowed;

        public event TypedEventHandler<DeviceAccessInformation, DeviceAccessChangedEventArgs> AccessChanged;

        public static DeviceAccessInformation CreateFromDeviceClass(DeviceClass deviceClass) => new DeviceAccessInformation();
    }
}
