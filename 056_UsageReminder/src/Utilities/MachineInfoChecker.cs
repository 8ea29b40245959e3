using System;
using Evritra.VantageService.Utilities.DeviceInformation;

namespace UsageReminder.Utilities
{
    /// <summary>
    /// The machine facts the reminders target: SMBIOS family and BIOS version, the user's locale
    /// and country, and the time Windows first ran.
    /// </summary>
    public static class MachineInfoChecker
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static string Family => Device.Smbios.Family;

        public static string BiosVersion => Device.Smbios.BiosVersion;

        public static string Locale => Device.Os.CurrentLocale;

        public static string CountryCode => Device.Os.CurrentGeo;

        /// <summary>
        /// True when Windows recorded its install (first run) time, seconds since 1970, and that
        /// time is not in the future.
        /// </summary>
        public static bool IsFirstRunMachineTimeValid()
        {
            if (!long.TryParse(Device.Registry.QueryValue(CurrentVersionKey, "InstallDate"), out long seconds) || seconds <= 0)
            {
                return false;
            }

            return DateTimeOffset.FromUnixTimeSeconds(seconds) <= DateTimeOffset.UtcNow;
        }
    }
}
