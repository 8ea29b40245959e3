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
    }
}
