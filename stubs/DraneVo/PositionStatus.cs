// Stand-in for the Windows Runtime type Windows.Devices.Geolocation.PositionStatus (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Geolocation
{
    public enum PositionStatus { Ready = 0, Initializing = 1, NoData = 2, Disabled = 3, NotInitialized = 4, NotAvailable = 5 }
}
