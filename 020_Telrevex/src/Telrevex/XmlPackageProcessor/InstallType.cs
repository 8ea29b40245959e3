namespace Telrevex.XmlPackageProcessor
{
    public enum InstallType
    {
        inf = 0,
        shell = 1,
        cmd = 2
    }
}
