// Stand-in for the Windows Runtime class Windows.ApplicationModel.Package, which exists only on
// Windows; used by 002_Common's AddinContext through PackageManager.FindPackagesForUser.
namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public PackageId Id { get; set; }

        public PackageStatus Status { get; } = new PackageStatus();
    }
}
