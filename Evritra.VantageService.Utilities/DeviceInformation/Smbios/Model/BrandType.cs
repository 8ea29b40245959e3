namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model
{
    /// <summary>
    /// The product brand a machine is sold under.
    /// </summary>
    public enum BrandType
    {
        None,
        Evritra,
        EVRITRA = Evritra,
        Think,
        Idea,
        GYCN,
        MotoMobility,
        YOGAHome
    }
}
