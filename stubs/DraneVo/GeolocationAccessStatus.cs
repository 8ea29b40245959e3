// Stand-in for the Windows Runtime type Windows.Devices.Geolocation.GeolocationAccessStatus (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Geolocation
{
    public enum GeolocationAccessStatus { Unspecified = 0, Allowed = 1, Denied = 2 }
}
