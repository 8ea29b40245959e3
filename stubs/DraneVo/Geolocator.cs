// Stand-in for the Windows Runtime type Windows.Devices.Geolocation.Geolocator (Windows only), used by 028_DraneVo.
// No location service exists here: access is unspecified and the status never changes.
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Geolocation
{
    public sealed class Geolocator
    {
        public event TypedEventHandler<Geolocator, StatusChangedEventArgs> StatusChanged;

        public static Task<GeolocationAccessStatus> RequestAccessAsync() => Task.FromResult(GeolocationAccessStatus.Unspecified);
    }
}
