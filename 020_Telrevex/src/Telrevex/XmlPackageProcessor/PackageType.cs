namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// The Pakcage type. The value could not be changed, important!!!
    /// </summary>
    public enum PackageType
    {
        UpdateClient = 0,
        Application = 1,
        Driver = 2,
        Bios = 3,
        FirmWare = 4,
        APPLICATION = Application,
        DRIVER = Driver,
        BIOS = Bios,
        FIRMWARE = FirmWare,
        Firmware = FirmWare,
        DockFirmware = 5
    }
}
