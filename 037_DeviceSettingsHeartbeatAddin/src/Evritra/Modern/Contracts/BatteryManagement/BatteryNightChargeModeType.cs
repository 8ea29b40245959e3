
namespace Evritra.Modern.Contracts.BatteryManagement
{
    public enum BatteryNightChargeModeType
    {
        NotSupported,
        On,
        Off
    }
}
