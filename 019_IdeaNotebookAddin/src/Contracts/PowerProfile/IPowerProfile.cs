namespace Evritra.Modern.Contracts.PowerProfile
{
    public interface IPowerProfile
    {
        CapabilityResponse GetCapability();
        PowerProfileResponse GetPowerPlan();
        void SetPowerPlan(PowerProfileRequest request);
        PowerProfileResponse GetUSBChargingMode();
        PowerProfileResponse SetUSBChargingMode(PowerProfileRequest request);
    }
}
