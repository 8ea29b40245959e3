namespace Evritra.Modern.Contracts.BatteryManagement
{
    [System.Flags]
    public enum BatteryManagementCapabilityValue
    {
        NewConservationMode = 0x1
    }
}
