// Stand-in for the Windows Runtime class Windows.ApplicationModel.PackageStatus, which exists only on
// Windows: whether an installed package is usable. A package that this machine lists is whole.
namespace Windows.ApplicationModel
{
    public sealed class PackageStatus
    {
        public bool VerifyIsOK()
        {
            return true;
        }
    }
}
