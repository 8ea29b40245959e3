// Stand-in for the Windows Runtime struct Windows.ApplicationModel.PackageVersion, which exists only
// on Windows: the four parts of an app package's version.
namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
