namespace RenveVel.Services
{
    /// <summary>
    /// The four location switches; two states are equal when all four flags are.
    /// </summary>
    public class LocationServiceState
    {
        public bool LocationService { get; set; }

        public bool AppsAccessLocation { get; set; }

        public bool DesktopAppsAccessLocation { get; set; }

        public bool VantageAppsAccessLocation { get; set; }

        public override bool Equals(object obj)
        {
            return obj is LocationServiceState other
                && LocationService == other.LocationService
                && AppsAccessLocation == other.AppsAccessLocation
                && DesktopAppsAccessLocation == other.DesktopAppsAccessLocation
                && VantageAppsAccessLocation == other.VantageAppsAccessLocation;
        }

        public override int GetHashCode()
        {
            return (LocationService ? 1 : 0) | (AppsAccessLocation ? 2 : 0) | (DesktopAppsAccessLocation ? 4 : 0) | (VantageAppsAccessLocation ? 8 : 0);
        }

        public override string ToString()
        {
            return $"[{LocationService},{AppsAccessLocation},{DesktopAppsAccessLocation},{VantageAppsAccessLocation}]";
        }
    }
}
