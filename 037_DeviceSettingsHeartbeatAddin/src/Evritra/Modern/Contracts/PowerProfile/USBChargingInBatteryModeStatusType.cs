
namespace Evritra.Modern.Contracts.PowerProfile
{
    public enum USBChargingInBatteryModeStatusType
    {
        NotSupported,
        ChargingInBatteryModeEnabled,
        ChargingInBatteryModeDisabled
    }
}
