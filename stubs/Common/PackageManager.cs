// Stand-in for the Windows Runtime class Windows.Management.Deployment.PackageManager, which exists
// only on Windows; used by the parts to see whether a companion app package is installed for a user.
// It lists the packages that the host's device filter reads (DefaultFilterData): the subkeys of the
// user's package repository in HKCU, each named by a package's full name
// (name_version_architecture_resource_publisherId) and holding it, in its own letter case, in its
// value PackageID (Mono's registry gives subkey names in lower case). This machine keeps one user
// hive, so any user security id reads the current user's.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        private const string PackagesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            var packages = new List<Package>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PackagesKey))
            {
                foreach (string name in key?.GetSubKeyNames() ?? new string[0])
                {
                    string fullName;
                    using (RegistryKey package = key.OpenSubKey(name))
                    {
                        fullName = package?.GetValue("PackageID") as string ?? name;
                    }
                    string[] parts = fullName.Split('_');
                    if (parts.Length != 5 || !Version.TryParse(parts[1], out Version v))
                    {
                        continue;
                    }
                    packages.Add(new Package
                    {
                        Id = new PackageId
                        {
                            FamilyName = parts[0] + "_" + parts[4],
                            Version = new PackageVersion { Major = (ushort)v.Major, Minor = (ushort)v.Minor, Build = (ushort)v.Build, Revision = (ushort)v.Revision }
                        }
                    });
                }
            }
            return packages;
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return FindPackagesForUser(userSecurityId).Where(p => string.Equals(p.Id.FamilyName, packageFamilyName, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
