using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    /// <summary>
    /// What the firmware (SMBIOS) tells of the machine.
    /// </summary>
    public interface ISmbInfo
    {
        string Mtm { get; }

        string Family { get; }

        BrandType Brand { get; }

        string SubBrand { get; }

        string EvritraSerialNumber { get; }

        string EvritraDeviceId { get; }

        EnclosureType EvritraEnclosureType { get; }

        string BiosVersion { get; }

        string Manufacturer { get; }

        string Mt { get; }

        string BiosDate { get; }

        string EcVersion { get; }

        string Sku { get; }
    }
}
