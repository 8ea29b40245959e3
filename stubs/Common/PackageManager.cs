// Stand-in for the Windows Runtime class Windows.Management.Deployment.PackageManager, which exists
// only on Windows; used by 002_Common's AddinContext to see whether a companion app package is
// installed for a user. No Windows app packages can be installed on this machine, so a user's
// package list is empty.
using System.Collections.Generic;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return new List<Package>();
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return new List<Package>();
        }
    }
}
