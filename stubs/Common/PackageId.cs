// Stand-in for the Windows Runtime class Windows.ApplicationModel.PackageId, which exists only on
// Windows; used by 002_Common's AddinContext to match a package's family name.
namespace Windows.ApplicationModel
{
    public sealed class PackageId
    {
        public string FamilyName { get; set; }

        public PackageVersion Version { get; set; }
    }
}
