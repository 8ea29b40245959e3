namespace Evritra.Modern.Contracts.BatteryManagement
{
    public enum BatteryNightChargeModeType
    {
        OFF,
        Enable
    }
}
