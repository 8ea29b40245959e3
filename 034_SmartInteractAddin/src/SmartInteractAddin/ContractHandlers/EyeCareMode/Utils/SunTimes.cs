using System;
using System.Threading.Tasks;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// Sunrise and sunset for the eye-care schedule. The position comes from the system location service;
    /// until it has a fix both coordinates are 360.
    /// </summary>
    public sealed class SunTimes
    {
        private static readonly Lazy<SunTimes> _instance = new Lazy<SunTimes>(() => new SunTimes());
        private const double NoFix = 360;
        private readonly object _lock = new object();
        private bool _locating;

        private SunTimes()
        {
            MLatitude = NoFix;
            MLongitude = NoFix;
        }

        public static SunTimes Instance => _instance.Value;

        public double MLatitude { get; private set; }

        public double MLongitude { get; private set; }

        /// <summary>
        /// Asks the location service for a position in the background and returns the latitude known now.
        /// </summary>
        public double GetLatitude()
        {
            lock (_lock)
            {
                if (!_locating)
                {
                    _locating = true;
                    Task.Run(() =>
                    {
                        try
                        {
                            Locate();
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Logger.Info("SunTimes: no location: " + ex.Message);
                        }
                        finally
                        {
                            lock (_lock) _locating = false;
                        }
                    });
                }
                return MLatitude;
            }
        }

        private void Locate()
        {
            using (var watcher = new System.Device.Location.GeoCoordinateWatcher())
            {
                if (watcher.TryStart(false, TimeSpan.FromSeconds(10)) && !watcher.Position.Location.IsUnknown)
                {
                    MLongitude = watcher.Position.Location.Longitude;
                    MLatitude = watcher.Position.Location.Latitude;
                }
            }
        }

        /// <summary>
        /// Local sunrise and sunset on the day of date at the given position (NOAA sunrise equation).
        /// isSunrise/isSunset are false where the sun does not rise or set that day (polar day or night).
        /// </summary>
        public bool CalculateSunRiseSetTimes(double lat, double lng, DateTime date, ref DateTime riseTime, ref DateTime setTime, ref bool isSunrise, ref bool isSunset)
        {
            if (lat < -90 || lat > 90 || lng < -180 || lng > 180)
            {
                isSunrise = false;
                isSunset = false;
                return false;
            }

            DateTime day = date.Date;
            double n = day.DayOfYear;
            double gamma = 2 * Math.PI / 365 * (n - 1);
            double eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma)
                - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
            double decl = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma)
                - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma)
                - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
            double latRad = lat * Math.PI / 180;
            double cosHa = Math.Cos(90.833 * Math.PI / 180) / (Math.Cos(latRad) * Math.Cos(decl)) - Math.Tan(latRad) * Math.Tan(decl);
            if (cosHa > 1 || cosHa < -1)
            {
                isSunrise = false;
                isSunset = false;
                return false;
            }

            double ha = Math.Acos(cosHa) * 180 / Math.PI;
            double riseUtcMinutes = 720 - 4 * (lng + ha) - eqTime;
            double setUtcMinutes = 720 - 4 * (lng - ha) - eqTime;
            DateTime dayUtc = DateTime.SpecifyKind(day, DateTimeKind.Utc);
            riseTime = dayUtc.AddMinutes(riseUtcMinutes).ToLocalTime();
            setTime = dayUtc.AddMinutes(setUtcMinutes).ToLocalTime();
            isSunrise = true;
            isSunset = true;
            return true;
        }
    }
}
