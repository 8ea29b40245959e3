// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.DeviceAccessChangedEventArgs (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Enumeration
{
    public sealed class DeviceAccessChangedEventArgs
    {
        public DeviceAccessStatus Status { get; set; }
    }
}
