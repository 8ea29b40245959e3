/*
 * Version-detection kinds with fixed values 0 through 4.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum DetectVersionType
    {
        File = 0,
        Inf = 1,
        Registry = 2,
        ServiceName = 3,
        Service = 4
    }
}
