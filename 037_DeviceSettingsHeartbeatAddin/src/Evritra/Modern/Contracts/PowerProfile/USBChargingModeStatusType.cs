
namespace Evritra.Modern.Contracts.PowerProfile
{
    public enum USBChargingModeStatusType
    {
        NotSupported,
        AlwaysOnEnabled,
        AlwaysOnDisabled
    }
}
