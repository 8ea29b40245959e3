/*
 * Device kinds with fixed values from 0 to 2.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum DeviceType
    {
		SMAPI = 0,
        SMBIOS = 1,
        WWAN = 2
    }
}
