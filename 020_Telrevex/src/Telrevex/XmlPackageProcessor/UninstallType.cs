/*
 * Uninstall methods with fixed values: inf 0, arp 1, cmd 2.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum UninstallType
    {
        inf = 0,
        arp = 1,
        cmd = 2
    }
}
