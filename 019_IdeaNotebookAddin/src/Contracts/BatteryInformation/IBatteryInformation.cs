namespace Evritra.Modern.Contracts.BatteryInformation
{
    public interface IBatteryInformation
    {
        CapabilityResponse GetCapability();
        BatteryInformationResponse GetBatteryInformation();
    }
}
