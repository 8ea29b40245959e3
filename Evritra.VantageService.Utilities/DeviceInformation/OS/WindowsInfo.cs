using System;
using System.Globalization;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    /// <summary>
    /// The operating system's name and version, and the user's language and region.
    /// </summary>
    public class WindowsInfo : IWindowsInfo
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private readonly IRegistryQuery _registry;

        public WindowsInfo(IRegistryQuery registry)
        {
            _registry = registry;
        }

        public string CurrentLocale => CultureInfo.CurrentUICulture.Name;

        public string CurrentGeo => RegionInfo.CurrentRegion.TwoLetterISORegionName;

        public string OsName => _registry.QueryValue(CurrentVersionKey, "ProductName") ?? Environment.OSVersion.Platform.ToString();

        public string OsFullVersion => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Windows in S mode runs store apps only, which the code-integrity policy tells.
        /// </summary>
        public bool IsSMode => _registry.QueryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\CI\Policy", "SkuPolicyRequired") == "1";

        /// <summary>
        /// "win11" from build 22000 on, else "win10".
        /// </summary>
        /// <summary>
        /// "64" or "32", the bitness of the operating system.
        /// </summary>
        /// <summary>
        /// When Windows was installed (the end of its setup), from its InstallDate seconds since
        /// 1970; DateTime.MinValue where it is not recorded.
        /// </summary>
        public DateTime FirstRunDate =>
            long.TryParse(_registry.QueryValue(CurrentVersionKey, "InstallDate"), out long seconds)
                ? DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime
                : DateTime.MinValue;

        public string OsBitness => Environment.Is64BitOperatingSystem ? "64" : "32";

        public string OsSku => Environment.OSVersion.Version.Build >= 22000 ? "win11" : "win10";
    }
}
