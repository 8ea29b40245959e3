/*
 * Reports whether certain app packages are registered, by listing packages through PackageManager
 * and comparing each family name with the constants in PluginConstants.Get. The general check
 * accepts either of the two family names. The other two methods each test one name. Every call
 * creates a new PackageManager and lists the packages again; nothing is cached.
 */
using Windows.Management.Deployment;

namespace RenveVel
{
    static class VantageInstallationChecker
    {
        public static bool IsVantageInstalled() {
            // The scan stops at the first matching package, so the cost depends on where that
            // package appears in the list.
            var packages = (new PackageManager()).FindPackagesForUser(string.Empty);
            foreach(var package in packages)
            {
                // The null-conditionals let a package or Id that is null fail the comparison
                // instead of throwing.
                if (package?.Id?.FamilyName == PluginConstants.Get.VantageFamilyName)
                {
                    return true;
                }
                if (package?.Id?.FamilyName == PluginConstants.Get.VantageLeFamilyName)
                {
                    return true;
                }
            }
            return false;
        }
        
        public static bool IsConsumerVantageInstalled()
        {
            var packages = (new PackageManager()).FindPackagesForUser(string.Empty);
            foreach(var package in packages)
            {
                if (package?.Id?.FamilyName == PluginConstants.Get.VantageFamilyName)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsLEVantageInstalled()
        {
            var packages = (new PackageManager()).FindPackagesForUser(string.Empty);
            foreach(var package in packages)
            {
                if (package?.Id?.FamilyName == PluginConstants.Get.VantageLeFamilyName)
                {
                    return true;
                }
            }
            return false;
        }        
    }
}
