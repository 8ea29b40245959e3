/*
 * Manual install kinds; shell (1) and Shell (3) are distinct values.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum ManualInstallType
    {
        cmd = 0,
        shell = 1,
        WindowsCommand = 2,
        Shell = 3
    }
}
