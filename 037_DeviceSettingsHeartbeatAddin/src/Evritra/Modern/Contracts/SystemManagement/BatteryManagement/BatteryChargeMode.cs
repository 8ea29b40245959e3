
namespace Evritra.Modern.Contracts.SystemManagement.BatteryManagement
{
    public enum BatteryChargeMode
    {
        Normal,
        Quick,
        Storage
    }
}
