namespace Evritra.Modern.Contracts.BatteryInformation
{
    public enum BatteryChargeStatusType
    {
        NO_ACTIVITY,
        BATTERY_CHARGE,
        BATTERY_DISCHARGE
    }
}
