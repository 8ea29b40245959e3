namespace Evritra.Modern.Contracts.BatteryManagement
{
    public enum BatteryChargeModeType
    {
        CONSERVATION = 1,
        Conservation = CONSERVATION
    }
}
