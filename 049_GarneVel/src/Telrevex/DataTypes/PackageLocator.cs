using System;
using System.Linq;
using Microsoft.Win32;

namespace Telrevex.DataTypes
{
    /// <summary>
    /// Finds the installed app packages of a package family in the current user's app repository
    /// (one registry key per package, named Name_Version_Architecture_ResourceId_PublisherId).
    /// </summary>
    public class PackageLocator
    {
        public const string PackagesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

        public bool IsUWPInstalled(string familyName)
        {
            return GetInstalledPackagesByFmailyName(familyName) != null;
        }

        /// <summary>
        /// The newest installed package of the family, or null when none is installed.
        /// </summary>
        public PackageInformation GetInstalledPackagesByFmailyName(string familyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PackagesKey))
            {
                if (key == null || string.IsNullOrEmpty(familyName))
                {
                    return null;
                }
                return key.GetSubKeyNames().Select(Parse)
                    .Where(p => p != null && string.Equals(p.FamilyName, familyName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.AppVersion).FirstOrDefault();
            }
        }

        private static PackageInformation Parse(string fullName)
        {
            string[] parts = fullName.Split('_');
            if (parts.Length != 5 || !Version.TryParse(parts[1], out Version version))
            {
                return null;
            }
            return new PackageInformation { FullName = fullName, FamilyName = parts[0] + "_" + parts[4], AppVersion = version };
        }
    }
}
