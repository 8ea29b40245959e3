namespace Telrevex.XmlPackageProcessor
{
    public enum ManualInstallType
    {
        cmd = 0,
        shell = 1
    }
}
