/*
 * Install methods; spelling variants such as inf, Inf and INF are separate values, 0, 5 and 6.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum InstallType
    {
        inf = 0,
        shell = 1,
        cmd = 2,
        CMD = 3,
        Shell = 4,
        Inf = 5,
        INF = 6,
        INF_BY_COMPATIBLE_ID = 7,
        DIRECT_INF = 8
    }
}
