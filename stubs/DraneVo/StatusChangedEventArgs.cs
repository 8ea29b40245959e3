// Stand-in for the Windows Runtime type Windows.Devices.Geolocation.StatusChangedEventArgs (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Geolocation
{
    public sealed class StatusChangedEventArgs
    {
        public PositionStatus Status { get; set; }
    }
}
