// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.DeviceAccessStatus (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Enumeration
{
    public enum DeviceAccessStatus { Unspecified = 0, Allowed = 1, DeniedByUser = 2, DeniedBySystem = 3 }
}
