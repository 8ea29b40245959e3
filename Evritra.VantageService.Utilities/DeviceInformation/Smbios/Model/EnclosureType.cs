namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model
{
    /// <summary>
    /// The kind of case a machine is built in, from its SMBIOS chassis type.
    /// </summary>
    public enum EnclosureType
    {
        Unknown,
        Desktop,
        Laptop,
        Tablet
    }
}
