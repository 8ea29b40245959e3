namespace Evritra.Modern.Contracts.Power
{
    public interface IPower
    {
        CapabilityResponse GetCapability();
        PowerSettingsResponse GetAllPowerSettings();
        PowerSettingsResponse GetITSMode(PowerSettingsRequest request);
        PowerSettingsResponse SetITSMode(PowerSettingsRequest request);
        PowerSettingsResponse SetITSAutoTransition(PowerSettingsRequest request);
    }
}
