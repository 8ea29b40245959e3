// Stand-in for the Windows Runtime class Windows.ApplicationModel.Package, which exists only on
// Windows; used by 002_Common's AddinContext through PackageManager.FindPackagesForUser, and by
// 028_DraneVo (Package.Current: here the running program, versioned by its entry assembly).
using System.Reflection;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = FromEntryAssembly();

        private static Package FromEntryAssembly()
        {
            var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            var v = name.Version;
            return new Package
            {
                Id = new PackageId
                {
                    FamilyName = name.Name,
                    Version = new PackageVersion { Major = (ushort)v.Major, Minor = (ushort)v.Minor, Build = (ushort)v.Build, Revision = (ushort)v.Revision }
                }
            };
        }

        public PackageId Id { get; set; }

        public PackageStatus Status { get; } = new PackageStatus();
    }
}
